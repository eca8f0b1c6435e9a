/*
 * Holds one update entry: a version number, with a URL and a branch that may be null.
 */
namespace Tools.ProductUpdate
{
    /// <summary>
    /// Defines the <see cref="ComponentUpdate" />
    /// </summary>
    internal class ComponentUpdate
    {
        private ZENSATIA.Common.ZENSATIAVersion _version = new(0, 0, 0, 0);
        private string? _url;
        private string? _branch;

        public ComponentUpdate()
        {
        }

        public ZENSATIA.Common.ZENSATIAVersion Version
        {
            get => _version;
            set => _version = value;
        }

        public string? URL
        {
            get => _url;
            set => _url = value;
        }

        public string? Branch
        {
            get => _branch;
            set => _branch = value;
        }
    }
}
