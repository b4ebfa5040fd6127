/*
 * Drives one overlay that shows either an alert box or a confirm box. Each Show method fills its
 * box's title, message, icon, icon background and button label, collapses the other box and makes
 * the whole control visible. ShowConfirm stores a callback that only the OK handler runs.
 * HideModal collapses everything and drops that callback, so cancel and backdrop closes never run
 * it. A click on the backdrop closes the alert box but leaves the confirm box open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Alert (ogohlantirish) va tasdiqlash (confirm) pop-oynalari boshqaruvchisi
    /// </summary>
    public partial class AlertConfirmModal : UserControl
    {
        /// <summary>
        /// Callback from the latest ShowConfirm. HideModal sets it to null, so it lives only until
        /// the overlay is next hidden.
        /// </summary>
        private Action _onConfirmAction;

        public AlertConfirmModal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ogohlantirish alert pop-oynasini ko'rsatish
        /// </summary>
        public void ShowAlert(string title, string message, string icon = "⚠\uFE0F", string iconBg = "#FEF2F2", string buttonText = "Tushundim")
        {
            TxtAlertTitle.Text = title ?? "Ogohlantirish";
            TxtAlertMessage.Text = message ?? "";
            TxtAlertIcon.Text = icon ?? "⚠\uFE0F";
            
            try
            {
                // ColorConverter throws on a string it cannot parse, such as "blue-ish". The catch
                // then applies the default background, so a bad iconBg still shows a box.
                BorderAlertIcon.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(iconBg ?? "#FEF2F2"));
            }
            catch
            {
                BorderAlertIcon.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEF2F2"));
            }

            BtnCloseAlertModal.Content = buttonText ?? "Tushundim";
            
            // Collapsing the confirm box lets an alert shown while a confirm is open take its
            // place instead of stacking on it.
            BorderConfirmBox.Visibility = Visibility.Collapsed;
            BorderAlertBox.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Tasdiqlash (confirm) pop-oynasini ko'rsatish
        /// </summary>
        public void ShowConfirm(string title, string message, Action onConfirm, string icon = "❓", string iconBg = "#FEF3C7", string confirmText = "Ha, Bajarish")
        {
            _onConfirmAction = onConfirm;
            TxtConfirmTitle.Text = title ?? "Tasdiqlash";
            TxtConfirmMessage.Text = message ?? "";
            TxtConfirmIcon.Text = icon ?? "❓";
            
            try
            {
                BorderConfirmIcon.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(iconBg ?? "#FEF3C7"));
            }
            catch
            {
                BorderConfirmIcon.Background = new System.Windows.Media.SolidColorBrush(
                    (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FEF3C7"));
            }

            // A null confirmText gives "Tasdiqlash", while omitting the argument gives the default
            // "Ha, Bajarish".
            BtnOkConfirmModal.Content = confirmText ?? "Tasdiqlash";

            BorderAlertBox.Visibility = Visibility.Collapsed;
            BorderConfirmBox.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Pop-oynani yopish
        /// </summary>
        public void HideModal()
        {
            // The inner boxes are collapsed too, so the next Show call starts with only its own
            // box visible.
            Visibility = Visibility.Collapsed;
            BorderAlertBox.Visibility = Visibility.Collapsed;
            BorderConfirmBox.Visibility = Visibility.Collapsed;
            _onConfirmAction = null;
        }

        private void BtnCloseAlertModal_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnCancelConfirmModal_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnOkConfirmModal_Click(object sender, RoutedEventArgs e)
        {
            // The callback is copied before HideModal clears the field. It runs after hiding, so
            // if it calls ShowAlert or ShowConfirm, the new box stays open.
            var action = _onConfirmAction;
            HideModal();
            action?.Invoke();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The click counts as a backdrop click when it landed on the sender itself or when its
            // original source is any Grid.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                // Only the alert box closes this way. The confirm box needs its OK or cancel
                // button.
                if (BorderAlertBox.Visibility == Visibility.Visible)
                {
                    HideModal();
                }
            }
        }
    }
}
