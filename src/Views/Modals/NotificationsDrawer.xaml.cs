/*
 * Shows the notification list as a drawer that is reloaded from NotificationService whenever it
 * opens or after any action on it. Approve and reject clicks go to the host through events that
 * carry the clicked item, while mark-all-read is handled here directly. A click on the backdrop
 * grid hides the drawer and raises CloseRequested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class NotificationsDrawer : UserControl
    {
        public event Action<NotificationItem> ApproveRequested;
        public event Action<NotificationItem> RejectRequested;
        public event Action CloseRequested;

        public NotificationsDrawer()
        {
            InitializeComponent();
        }

        public void RefreshList()
        {
            // Clearing first forces the list to rebind even when the service returns the same
            // collection object.
            NotificationsList.ItemsSource = null;
            NotificationsList.ItemsSource = NotificationService.GetNotifications();
        }

        public void Toggle()
        {
            // Hiding through Toggle does not raise CloseRequested; only the backdrop click does.
            if (this.Visibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else
            {
                RefreshList();
                this.Visibility = Visibility.Visible;
            }
        }

        private void PopupNotificationsDrawer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose routed source is the backdrop grid itself close the drawer; clicks
            // on its content report another source.
            if (e.Source == PopupNotificationsGrid)
            {
                this.Visibility = Visibility.Collapsed;
                CloseRequested?.Invoke();
            }
        }

        private void BtnMarkAllRead_Click(object sender, RoutedEventArgs e)
        {
            NotificationService.MarkAllAsRead();
            RefreshList();
        }

        private void BtnApproveNotifItem_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button inherits its notification as DataContext; the host handler runs
            // before the refresh, so the list shows its result.
            if (sender is Button btn && btn.DataContext is NotificationItem notif)
            {
                ApproveRequested?.Invoke(notif);
                RefreshList();
            }
        }

        private void BtnRejectNotifItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is NotificationItem notif)
            {
                RejectRequested?.Invoke(notif);
                RefreshList();
            }
        }
    }
}
