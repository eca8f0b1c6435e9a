/*
 * Lazily creates one shared AppSettings on the first read of Instance and returns it afterwards.
 */
namespace Configurator
{
    internal sealed class ViewModelLocator
    {
        private static AppSettings _appSettings;
        public static AppSettings Instance
        {
            get
            {
                return _appSettings ?? (_appSettings = new AppSettings());
            }
        }
    }
}
