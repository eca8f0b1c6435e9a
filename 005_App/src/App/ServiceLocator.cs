/*
 * Creates one instance each of a navigation, dialog and message service and a messenger hub when
 * the class is first used. It hands those same instances to every caller for the rest of the
 * process.
 */
namespace App
{
    internal static class ServiceLocator
    {
        private static readonly NavigationService navigationService = new NavigationService();

        private static readonly DialogService dialogService = new DialogService();

        private static readonly MessageService messageService = new MessageService();

        private static readonly MessengerHub messenger = new MessengerHub();

        public static NavigationService GetNavigationService()
        {
            return navigationService;
        }

        public static DialogService GetDialogService()
        {
            return dialogService;
        }

        public static MessageService GetMessageService()
        {
            return messageService;
        }

        /// <summary>
        /// Unlike the other three, the messenger is exposed as a property, but it is still the
        /// single shared instance.
        /// </summary>
        public static MessengerHub Messenger => messenger;
    }
}
