/*
 * Lets a WPF PasswordBox take part in data binding through attached properties, because its
 * Password property cannot be bound directly. Setting BindPassword to true hooks the box's
 * PasswordChanged event, so each edit is copied into the bindable BoundPassword. A change to
 * BoundPassword from the binding source is written back into Password. The private
 * UpdatingPassword flag is raised while the box's own text is being copied out, so that the change
 * callback does not write the same text straight back into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace ICON_BIM_Desktop.Common
{
    public static class BindablePasswordBox
    {
        #region Attached Properties

        /// <summary>
        /// Carries the password text for binding and defaults to empty. Its change callback acts
        /// only on boxes that have BindPassword set.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(BindablePasswordBox),
            new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// Turning this on or off attaches or detaches HandlePasswordChanged through
        /// OnBindPasswordChanged.
        /// </summary>
        public static readonly DependencyProperty BindPassword =
            DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(BindablePasswordBox),
            new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Reentrancy guard that is true only while HandlePasswordChanged is copying Password into
        /// BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(BindablePasswordBox),
            new PropertyMetadata(false));

        #endregion Attached Properties

        #region Event Handlers

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // The handler is removed while Password is assigned, so the assignment cannot raise
            // PasswordChanged and loop back into BoundPassword. It is re-added below.
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string)e.NewValue;

            // Skipped when the change came from the box itself, so the box is not reassigned the
            // text it has just reported.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            var wasBound = (bool)(e.OldValue);
            var needToBind = (bool)(e.NewValue);

            // Detaching before attaching means the handler is never subscribed twice to the same
            // box.
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // Raising the flag before SetBoundPassword makes OnBoundPasswordChanged leave Password
            // alone. The flag is cleared straight afterwards.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        #endregion Event Handlers

        #region

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }

        #endregion
    }
}
