/*
 * Creates one instance of each of twelve models when the class is first used and hands that same
 * instance to every caller for the rest of the process. Every view that asks for a model therefore
 * shares its state with every other view that asks for it. Some models are exposed as properties
 * and others as Get methods, but both kinds return the cached field and never create a new object.
 */
namespace App.Shell {
   internal static class ViewModelLocator {
      /// <summary>
      /// Static readonly initializers run once, on the type's first use, so these objects are never
      /// replaced or recreated.
      /// </summary>
      private readonly static DashboardModel dashboard = new DashboardModel();
      private readonly static LoginModel login = new LoginModel();
      private readonly static ReportsModel reports = new ReportsModel();
      private readonly static SettingsModel settings = new SettingsModel();
      private readonly static ProfileModel profile = new ProfileModel();
      private readonly static HelpModel help = new HelpModel();
      private readonly static OrdersModel orders = new OrdersModel();
      private readonly static InvoicesModel invoices = new InvoicesModel();
      private readonly static AccountModel account = new AccountModel();
      private readonly static MessagesModel messages = new MessagesModel();
      private readonly static NotificationsModel notifications = new NotificationsModel();
      private readonly static SearchModel search = new SearchModel();

      /// <summary>
      /// Property form, which binding paths in markup can reach; the Get methods return shared
      /// instances in the same way.
      /// </summary>
      public static DashboardModel Dashboard {
         get { return dashboard; }
      }

      public static LoginModel GetLogin() {
         return login;
      }

      public static ReportsModel Reports {
         get { return reports; }
      }

      public static SettingsModel Settings {
         get { return settings; }
      }

      public static ProfileModel GetProfile() {
         return profile;
      }

      public static HelpModel GetHelp() {
         return help;
      }

      public static OrdersModel GetOrders() {
         return orders;
      }

      public static InvoicesModel GetInvoices() {
         return invoices;
      }

      public static AccountModel GetAccount() {
         return account;
      }

      public static MessagesModel GetMessages() {
         return messages;
      }

      public static NotificationsModel GetNotifications() {
         return notifications;
      }

      public static SearchModel Search {
         get { return search; }
      }
   }
}
