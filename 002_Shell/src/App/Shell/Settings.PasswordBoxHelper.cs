/*
 * Lets a WPF PasswordBox take part in data binding by mirroring its Password into the attached
 * BoundPassword property and back. Setting BindPassword to true subscribes HandlePasswordChanged,
 * which copies what the user types into BoundPassword. When BoundPassword is changed from outside,
 * OnBoundPasswordChanged writes it into the box. The private UpdatingPassword flag marks the
 * copies that come from the box, so they are not written back into it.
 */
using System.Windows;
using System.Windows.Controls;


namespace App.Shell {
   internal static class PasswordBoxHelper {
      /// <summary>
      /// Attached string property that a binding targets; it defaults to an empty string, and its
      /// change callback pushes the value into the box.
      /// </summary>
      public readonly static DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));
      /// <summary>
      /// Attached switch that turns on the sync; it only has an effect on PasswordBox targets.
      /// </summary>
      public readonly static DependencyProperty BindPasswordProperty = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false, OnBindPasswordChanged));
      private readonly static DependencyProperty UpdatingPasswordProperty = DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

      /// <summary>
      /// Runs only when the target is a PasswordBox with BindPassword set. The handler is detached
      /// while Password is assigned, so the assignment does not raise a PasswordChanged that would
      /// copy the value straight back. Removing first and then adding leaves exactly one
      /// subscription, because removing a handler that is not attached does nothing.
      /// </summary>
      private static void OnBoundPasswordChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
         PasswordBox passwordBox;
         if (!((passwordBox = target as PasswordBox) == null || !GetBindPassword(passwordBox))) {
            passwordBox.PasswordChanged -= HandlePasswordChanged;
            string newPassword = (string)e.NewValue;
            // The flag is true when this change came from HandlePasswordChanged, so the box
            // already holds this value.
            if (!GetUpdatingPassword(passwordBox)) {
               passwordBox.Password = newPassword;
            }
            passwordBox.PasswordChanged += HandlePasswordChanged;
         }
      }

      private static void OnBindPasswordChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
         PasswordBox passwordBox;
         if ((passwordBox = target as PasswordBox) != null) {
            // Detaching on the old value and attaching on the new one keeps at most one
            // subscription when the flag is toggled.
            bool wasBound = (bool)e.OldValue, isBound = (bool)e.NewValue;
            if (wasBound) {
               passwordBox.PasswordChanged -= HandlePasswordChanged;
            }
            if (isBound) {
               passwordBox.PasswordChanged += HandlePasswordChanged;
            }
         }
      }

      private static void HandlePasswordChanged(object sender, RoutedEventArgs e) {
         PasswordBox passwordBox = sender as PasswordBox;
         // The flag brackets the write so the BoundPassword callback knows the text came from the
         // box.
         SetUpdatingPassword(passwordBox, true);
         SetBoundPassword(passwordBox, passwordBox.Password);
         SetUpdatingPassword(passwordBox, false);
      }

      public static void SetBindPassword(DependencyObject target, bool value) {
         target.SetValue(BindPasswordProperty, value);
      }

      public static bool GetBindPassword(DependencyObject target) {
         return (bool)target.GetValue(BindPasswordProperty);
      }

      public static string GetBoundPassword(DependencyObject target) {
         return (string)target.GetValue(BoundPasswordProperty);
      }

      public static void SetBoundPassword(DependencyObject target, string value) {
         target.SetValue(BoundPasswordProperty, value);
      }

      private static bool GetUpdatingPassword(DependencyObject target) {
         return (bool)target.GetValue(UpdatingPasswordProperty);
      }

      private static void SetUpdatingPassword(DependencyObject target, bool value) {
         target.SetValue(UpdatingPasswordProperty, value);
      }
   }
}
