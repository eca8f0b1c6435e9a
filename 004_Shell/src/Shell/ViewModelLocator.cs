/*
 * Hands out one shared instance of each of three converters. Each getter creates its converter on
 * first access, and later calls return that same cached object.
 */
namespace Shell {
    
    internal static class ViewModelLocator {
        private static IceStatusIconConverter connection;

        private static IceBusyConverter settings;

        private static BoolToImageConverter device;

        public static IceStatusIconConverter Connection {
            get {
                // The fields start null, so nothing is built until a property is first read.
                if ((connection == null)) {
                    connection = new IceStatusIconConverter();
                }
                return connection;
            }
        }

        public static IceBusyConverter Settings {
            get {
                if ((settings == null)) {
                    settings = new IceBusyConverter();
                }
                return settings;
            }
        }

        public static BoolToImageConverter Device {
            get {
                if ((device == null)) {
                    device = new BoolToImageConverter();
                }
                return device;
            }
        }
    }
}
