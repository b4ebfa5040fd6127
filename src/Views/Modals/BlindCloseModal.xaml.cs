/*
 * Collects a blind cash count and an optional note for closing a shift, then reports them to the
 * host through CloseShiftSubmitted. Open clears both inputs and shows the control. Quick-amount
 * buttons add their Tag value to the typed amount. Submit, cancel and an overlay click all go
 * through HideModal, which collapses the control and raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlteDex.Views.Modals
{
    public partial class BlindCloseModal : UserControl
    {
        public event Action<decimal, string> CloseShiftSubmitted;
        public event Action Closed;

        public BlindCloseModal()
        {
            InitializeComponent();
        }

        public void Open()
        {
            TxtBlindCashAmount.Text = "";
            TxtBlindCloseNotes.Text = "";
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            if (Closed != null) Closed();
        }

        /// <summary>
        /// Adds the button's Tag to the current amount after stripping spaces, commas and dots from
        /// the text, so text "50,000" plus Tag "10000" gives 60000, which is shown again with
        /// thousands grouping; text that does not parse counts as 0.
        /// </summary>
        private void BtnQuickBlindCash_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null || btn.Tag == null) return;

            decimal amount = 0;
            if (decimal.TryParse(btn.Tag.ToString(), out amount))
            {
                decimal currentVal = 0;
                string cleanStr = (TxtBlindCashAmount.Text ?? "").Replace(" ", "").Replace(",", "").Replace(".", "");
                decimal.TryParse(cleanStr, out currentVal);

                currentVal += amount;
                TxtBlindCashAmount.Text = string.Format("{0:N0}", currentVal);
            }
        }

        private void BtnCancelBlindClose_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnSubmitBlindClose_Click(object sender, RoutedEventArgs e)
        {
            decimal counted = 0;
            string cleanAmount = (TxtBlindCashAmount.Text ?? "").Replace(" ", "").Replace(",", "").Replace(".", "");

            if (!decimal.TryParse(cleanAmount, out counted))
            {
                counted = 0;
            }

            string notes = (TxtBlindCloseNotes.Text ?? "").Trim();
            // The modal hides first, so listeners see Closed before CloseShiftSubmitted; an amount
            // that does not parse is submitted as 0.
            HideModal();

            if (CloseShiftSubmitted != null)
            {
                CloseShiftSubmitted(counted, notes);
            }
        }

        /// <summary>
        /// Closing here raises only Closed, never CloseShiftSubmitted.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Close modal when mouse is down on outer overlays
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
