/*
 * Holds one instance of each of four service providers, created when the static class is first
 * initialized, and hands out that same shared instance on every access. Two are returned through
 * methods and two through properties.
 */
namespace App.AudioDevices
{
    internal static class SharedServices
    {
        /// <summary>
        /// Static readonly fields are assigned once, so every caller in the process shares the same
        /// four instances and any state they hold.
        /// </summary>
        private static readonly PrimaryServiceProvider _primaryService = new PrimaryServiceProvider();
        private static readonly SecondaryServiceProvider _secondaryService = new SecondaryServiceProvider();
        private static readonly TertiaryServiceProvider _tertiaryService = new TertiaryServiceProvider();
        private static readonly QuaternaryServiceProvider _quaternaryService = new QuaternaryServiceProvider();

        public static PrimaryServiceProvider GetPrimaryService()
        {
            return _primaryService;
        }

        public static SecondaryServiceProvider SecondaryService
        {
            get
            {
                return _secondaryService;
            }
        }

        public static TertiaryServiceProvider GetTertiaryService()
        {
            return _tertiaryService;
        }

        public static QuaternaryServiceProvider QuaternaryService
        {
            get
            {
                return _quaternaryService;
            }
        }
    }
}
