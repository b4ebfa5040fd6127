/*
 * Runs a discount dialog over an order subtotal. Open seeds the subtotal, reason and authorizer,
 * and the quick-percent buttons and the amount box keep the preview line current. Apply raises
 * DiscountApplied with the parsed amount after CheckoutCalculator.SanitizeDiscount, the last
 * reason button pressed and the authorizer. Every exit goes through HideModal, which raises
 * Closed, so on apply or reset Closed fires before the result event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Services;

namespace AlteDex.Views.Modals
{
    public partial class DiscountModal : UserControl
    {
        /// <summary>
        /// Arguments are amount, reason and authorizer, in that order.
        /// </summary>
        public event Action<decimal, string, string> DiscountApplied;
        public event Action DiscountReset;
        public event Action Closed;

        private decimal _subtotal = 0;
        private string _authorizer = "";
        private string _selectedReason = "Menejer roziligi";

        public DiscountModal()
        {
            InitializeComponent();
        }

        public void Open(decimal subtotal, decimal currentDiscount, string initialReason, string authorizer)
        {
            _subtotal = subtotal;
            _authorizer = authorizer ?? "Admin";
            _selectedReason = initialReason ?? "Menejer roziligi";

            TxtDiscountSubtotalInfo.Text = string.Format("Joriy taomlar summasi: {0:N0} so'm", _subtotal);
            // This assignment fires TextChanged, and the next line then overwrites that preview
            // with the unsanitized currentDiscount; a zero discount leaves the box empty.
            TxtDiscountCustomAmount.Text = currentDiscount > 0 ? currentDiscount.ToString("0") : "";
            TxtDiscountPreviewAmount.Text = string.Format("-{0:N0} so'm", currentDiscount);

            Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void BtnCloseDiscount_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnQuickDiscountPercent_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn) || btn.Tag == null) return;

            if (int.TryParse(btn.Tag.ToString(), out int percent))
            {
                decimal calculated = CheckoutCalculator.CalculatePercentageDiscount(_subtotal, percent);
                // This fires TextChanged first, so the preview is written after it to keep the
                // percent suffix; a non-numeric Tag changes nothing.
                TxtDiscountCustomAmount.Text = calculated.ToString("0");
                TxtDiscountPreviewAmount.Text = string.Format("-{0:N0} so'm ({1}%)", calculated, percent);
            }
        }

        private void TxtDiscountCustomAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire during InitializeComponent, before the named elements are
            // assigned.
            if (TxtDiscountCustomAmount == null || TxtDiscountPreviewAmount == null) return;

            // Spaces and commas are removed before parsing, so '15 000' and '15,000' both read as
            // 15000; empty or unparsable text previews as zero.
            if (decimal.TryParse(TxtDiscountCustomAmount.Text.Replace(" ", "").Replace(",", ""), out decimal val))
            {
                val = CheckoutCalculator.SanitizeDiscount(val, _subtotal);
                TxtDiscountPreviewAmount.Text = string.Format("-{0:N0} so'm", val);
            }
            else
            {
                TxtDiscountPreviewAmount.Text = "-0 so'm";
            }
        }

        private void BtnDiscountReason_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Content != null)
            {
                // Kept until the next Open, which resets it to the given reason or the default.
                _selectedReason = btn.Content.ToString();
            }
        }

        private void BtnResetDiscount_Click(object sender, RoutedEventArgs e)
        {
            TxtDiscountCustomAmount.Text = "";
            TxtDiscountPreviewAmount.Text = "-0 so'm";
            HideModal();
            DiscountReset?.Invoke();
        }

        private void BtnApplyDiscount_Click(object sender, RoutedEventArgs e)
        {
            decimal discAmount = 0;
            if (decimal.TryParse(TxtDiscountCustomAmount.Text.Replace(" ", "").Replace(",", ""), out decimal val))
            {
                discAmount = CheckoutCalculator.SanitizeDiscount(val, _subtotal);
            }
            else
            {
                discAmount = 0;
            }

            // An empty or unparsable box applies a zero discount.
            HideModal();
            DiscountApplied?.Invoke(discAmount, _selectedReason, _authorizer);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks whose original source is the sender or a Grid close the modal, so
            // presses on buttons or text boxes do not.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
