/*
 * Lets a PasswordBox's Password take part in data binding through the attached BoundPassword
 * property, which only has an effect where BindPassword is true. Changes flow both ways: a new
 * BoundPassword value is written into the box, and the box's PasswordChanged event writes the
 * typed text back into BoundPassword. The private UpdatingPassword flag marks writes that come
 * from the box. The handler is detached while the box is being updated, so the two directions do
 * not keep feeding each other.
 */
using System.Windows;
using System.Windows.Controls;

namespace wellevia.Services
{
    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(PasswordBoxAssistant),
            new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// HandlePasswordChanged sets this to true only while it pushes the box's text into
        /// BoundPassword.
        /// </summary>
        private static readonly DependencyProperty m_UpdatingPassword =
           DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxAssistant), new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            if (box != null)
            {
                // Detaching first means setting box.Password below does not raise
                // HandlePasswordChanged and loop back into BoundPassword.
                box.PasswordChanged -= HandlePasswordChanged;
            }

            string newPassword = (string)e.NewValue;

            // When the change came from the box itself, the box already holds this text, so it is
            // not written again.
            if (!GetUpdatingPassword(box) && box != null)
            {
                box.Password = newPassword;
            }

            if (box != null)
            {
                // The handler is attached again because it was removed above.
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            if (dp is not PasswordBox box)
            {
                return;
            }

            bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;

            // Only a change between the old and new value adds or removes the subscription, so the
            // box keeps a single handler.
            if (oldValue)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (newValue)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            if (box == null)
            {
                return;
            }

            // Writing BoundPassword re-enters OnBoundPasswordChanged, which sees the flag and does
            // not write back into the box.
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        /// <summary>
        /// These Get and Set pairs follow the attached-property naming that XAML needs in order to
        /// set BindPassword and BoundPassword.
        /// </summary>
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
            return (bool)dp.GetValue(m_UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(m_UpdatingPassword, value);
        }
    }
}
