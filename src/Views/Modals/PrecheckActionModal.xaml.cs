/*
 * Offers the actions for a table whose pre-check is already printed. Open shows the table's
 * number, zone and total, and three buttons hand that table to the owner through
 * CheckoutRequested, UnlockRequested or RequestUnlockRequested. Each action copies the table and
 * hides the modal, which clears the field and raises Closed, and only then raises its event. As a
 * result, Closed always precedes the action event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class PrecheckActionModal : UserControl
    {
        public event Action<RestaurantTable> CheckoutRequested;
        public event Action<RestaurantTable> UnlockRequested;
        public event Action<RestaurantTable> RequestUnlockRequested;
        public event Action Closed;

        private RestaurantTable _currentTable = null;

        public PrecheckActionModal()
        {
            InitializeComponent();
        }

        public void Open(RestaurantTable table)
        {
            _currentTable = table;
            // A null table leaves the modal hidden.
            if (_currentTable == null) return;

            TxtPrecheckModalTitle.Text = string.Format("{0} ({1}) — Pre-Chek Chiqarilgan", _currentTable.Number, _currentTable.Zone);
            TxtPrecheckModalTotal.Text = string.Format("{0:N0} so'm", _currentTable.TotalAmount);

            Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            Visibility = Visibility.Collapsed;
            _currentTable = null;
            Closed?.Invoke();
        }

        private void BtnPrecheckGoCheckout_Click(object sender, RoutedEventArgs e)
        {
            // The table is copied because HideModal sets the field to null.
            var t = _currentTable;
            HideModal();
            if (t != null)
            {
                CheckoutRequested?.Invoke(t);
            }
        }

        private void BtnPrecheckUnlockOrder_Click(object sender, RoutedEventArgs e)
        {
            var t = _currentTable;
            HideModal();
            if (t != null)
            {
                UnlockRequested?.Invoke(t);
            }
        }

        private void BtnPrecheckRequestUnlock_Click(object sender, RoutedEventArgs e)
        {
            var t = _currentTable;
            HideModal();
            if (t != null)
            {
                RequestUnlockRequested?.Invoke(t);
            }
        }

        private void BtnPrecheckCancel_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source is the sender or a Grid close the modal, so
            // presses on buttons or text elements leave it open.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
