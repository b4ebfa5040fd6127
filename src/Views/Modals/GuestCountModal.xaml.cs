/*
 * Lets staff set how many guests sit at a table and hands the choice back to the host. Open stores
 * the table and seeds the count from it, falling back to 2 when the table is null or has no
 * guests. The minus, plus and preset buttons change the count, and the confirm and reservation
 * handlers pass the stored table on through their events. Every exit goes through HideModal, which
 * clears the stored table and raises Closed, so the table must be read before hiding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class GuestCountModal : UserControl
    {
        private RestaurantTable _currentTable;
        private int _currentGuestCount = 2;

        public event Action<RestaurantTable, int> GuestCountConfirmed;
        public event Action<RestaurantTable> ReservationRequested;
        public event Action Closed;

        public GuestCountModal()
        {
            InitializeComponent();
        }

        public void Open(RestaurantTable table)
        {
            _currentTable = table;
            _currentGuestCount = (table != null && table.GuestCount > 0) ? table.GuestCount : 2;
            TxtGuestModalTableTitle.Text = string.Format("👥 {0} ({1}) — Mehmonlar Soni", (table != null ? table.Number : "Stol"), (table != null ? table.Zone : ""));
            TxtGuestCurrentCount.Text = _currentGuestCount.ToString();
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            _currentTable = null;
            if (Closed != null) Closed();
        }

        private void BtnGuestMinus_Click(object sender, RoutedEventArgs e)
        {
            // The count never drops below 1; the plus button has no upper limit.
            if (_currentGuestCount > 1)
            {
                _currentGuestCount--;
                TxtGuestCurrentCount.Text = _currentGuestCount.ToString();
            }
        }

        private void BtnGuestPlus_Click(object sender, RoutedEventArgs e)
        {
            _currentGuestCount++;
            TxtGuestCurrentCount.Text = _currentGuestCount.ToString();
        }

        private void BtnGuestPreset_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null || btn.Tag == null) return;
            int count;
            if (int.TryParse(btn.Tag.ToString(), out count))
            {
                // A preset skips the counter and confirms at once, so Tag "4" sends 4; a
                // non-numeric Tag does nothing.
                _currentGuestCount = count;
                ConfirmAndClose();
            }
        }

        private void BtnConfirmGuestCount_Click(object sender, RoutedEventArgs e)
        {
            ConfirmAndClose();
        }

        private void ConfirmAndClose()
        {
            // State is copied into locals because HideModal nulls _currentTable. Closed then fires
            // before GuestCountConfirmed, and no confirmation is raised without a table.
            RestaurantTable table = _currentTable;
            int count = _currentGuestCount;
            HideModal();
            if (table != null && GuestCountConfirmed != null)
            {
                GuestCountConfirmed(table, count);
            }
        }

        private void BtnOpenReservationFromGuestModal_Click(object sender, RoutedEventArgs e)
        {
            RestaurantTable table = _currentTable;
            HideModal();
            if (table != null && ReservationRequested != null)
            {
                ReservationRequested(table);
            }
        }

        private void BtnCancelGuestCount_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        /// <summary>
        /// An outer click cancels without raising GuestCountConfirmed or ReservationRequested.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
