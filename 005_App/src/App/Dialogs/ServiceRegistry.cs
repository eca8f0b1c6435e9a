/*
 * Holds a single shared instance of a provider and of eleven visibility converters. Each is
 * created once when the class is initialized and handed out unchanged through static properties or
 * getter methods. Every access returns the same object, so any state one of these objects keeps is
 * seen by all callers.
 */
namespace App.Dialogs
{
#pragma warning disable 1591
    internal static class ServiceRegistry
    {
        /// <summary>
        /// Static readonly fields, so each is assigned once during type initialization and cannot
        /// be replaced afterwards.
        /// </summary>
        private static readonly PrimaryProvider m_instPrimaryProvider = new PrimaryProvider();
        private static readonly ObjectToVisibilityConverter m_instObjectToVisibilityConverter = new ObjectToVisibilityConverter();
        private static readonly ValueToVisibilityConverter m_instValueToVisibilityConverter = new ValueToVisibilityConverter();
        private static readonly BoolToVisibilityConverter2 m_instBoolToVisibilityConverter2 = new BoolToVisibilityConverter2();
        private static readonly VisibilityConverter m_instVisibilityConverter = new VisibilityConverter();
        private static readonly BoolToVisibilityConverter m_instBoolToVisibilityConverter = new BoolToVisibilityConverter();
        private static readonly EnumVisibilityConverter m_instEnumVisibilityConverter = new EnumVisibilityConverter();
        private static readonly AllTrueToVisibilityConverter m_instAllTrueToVisibilityConverter = new AllTrueToVisibilityConverter();
        private static readonly InverseAllTrueToVisibilityConverter m_instInverseAllTrueToVisibilityConverter = new InverseAllTrueToVisibilityConverter();
        private static readonly MultiBoolToVisibilityConverter m_instMultiBoolToVisibilityConverter = new MultiBoolToVisibilityConverter();
        private static readonly AnyTrueToVisibilityConverter m_instAnyTrueToVisibilityConverter = new AnyTrueToVisibilityConverter();
        private static readonly OverflowVisibilityConverter m_instOverflowVisibilityConverter = new OverflowVisibilityConverter();

        /// <summary>
        /// The property accessors and the Get methods behave the same way: each returns its stored
        /// field and creates nothing.
        /// </summary>
        public static PrimaryProvider PrimaryService
        {
            get { return m_instPrimaryProvider; }
        }

        /// <summary>
        /// A method form of the same pattern; repeated calls return the identical converter
        /// instance.
        /// </summary>
        public static ObjectToVisibilityConverter GetSecondaryService()
        {
            return m_instObjectToVisibilityConverter;
        }

        public static ValueToVisibilityConverter TertiaryService
        {
            get { return m_instValueToVisibilityConverter; }
        }

        public static BoolToVisibilityConverter2 GetQuaternaryService()
        {
            return m_instBoolToVisibilityConverter2;
        }

        public static VisibilityConverter GetQuinaryService()
        {
            return m_instVisibilityConverter;
        }

        public static BoolToVisibilityConverter GetSenaryService()
        {
            return m_instBoolToVisibilityConverter;
        }

        public static EnumVisibilityConverter GetSeptenaryService()
        {
            return m_instEnumVisibilityConverter;
        }

        public static AllTrueToVisibilityConverter GetOctonaryService()
        {
            return m_instAllTrueToVisibilityConverter;
        }

        public static InverseAllTrueToVisibilityConverter GetNonaryService()
        {
            return m_instInverseAllTrueToVisibilityConverter;
        }

        public static MultiBoolToVisibilityConverter GetDenaryService()
        {
            return m_instMultiBoolToVisibilityConverter;
        }

        public static AnyTrueToVisibilityConverter GetUndenaryService()
        {
            return m_instAnyTrueToVisibilityConverter;
        }

        /// <summary>
        /// The last of the twelve shared objects, returned as the same instance on every read.
        /// </summary>
        public static OverflowVisibilityConverter DuodenaryService
        {
            get { return m_instOverflowVisibilityConverter; }
        }
    }
}
