/*
 * Shows a list of receipts narrowed by the search box, along with a count and revenue totals, and
 * passes per-row button clicks to the host as events. The host supplies the data through
 * SetReceipts. RefreshList re-filters that list and recomputes the totals each time the search
 * text changes. The refresh button defers to the host when RefreshRequested has a subscriber, and
 * otherwise re-filters locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlteDex.Models;

namespace AlteDex.Views
{
    public partial class ReceiptsView : UserControl
    {
        public event Action<Receipt>? ViewDetailRequested;
        public event Action<Receipt>? ReprintRequested;
        public event Action<Receipt>? CancelRequested;
        public event Action? RefreshRequested;

        /// <summary>
        /// This stays null until SetReceipts runs, so RefreshList does nothing before then.
        /// </summary>
        private List<Receipt> _receipts = null!;

        public ReceiptsView()
        {
            InitializeComponent();
        }

        public void SetReceipts(List<Receipt> receipts)
        {
            _receipts = receipts;
            RefreshList();
        }

        public void RefreshList()
        {
            if (_receipts == null) return;

            var filtered = _receipts.AsEnumerable();
            // An empty search box keeps every receipt in the list.
            if (TxtReceiptSearch != null && !string.IsNullOrEmpty(TxtReceiptSearch.Text))
            {
                // The search is trimmed, lowercased, and matched as a substring of either the
                // receipt number or the table number. For example, " 12 " matches "A-0123". Null
                // numbers never match.
                var search = TxtReceiptSearch.Text.Trim().ToLower();
                filtered = filtered.Where(r => 
                    (r.ReceiptNumber != null && r.ReceiptNumber.ToLower().Contains(search)) || 
                    (r.TableNumber != null && r.TableNumber.ToLower().Contains(search))
                );
            }

            var list = filtered.ToList();
            ReceiptsListBox.ItemsSource = list;
            // The count includes cancelled receipts, but the totals below leave them out.
            TxtReceiptsCount.Text = $"{list.Count} ta";

            decimal tot = 0;
            decimal cash = 0;
            decimal card = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsCancelled) continue;
                tot += list[i].GrandTotal;
                // Only an exact, case-sensitive match goes to cash. Any other value, including
                // null, goes to card. For example, receipts of 50,000 in "NAQD PUL" and 30,000 in
                // "KARTA" give a total of 80,000, cash of 50,000 and card of 30,000.
                if (list[i].PaymentMethod == "NAQD PUL") cash += list[i].GrandTotal;
                else card += list[i].GrandTotal;
            }

            TxtReceiptsTotalRev.Text = $"{tot:N0} so'm";
            TxtReceiptsCashRev.Text = $"{cash:N0} so'm";
            TxtReceiptsCardRev.Text = $"{card:N0} so'm";
        }

        private void TxtReceiptSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshList();
        }

        private void BtnRefreshReceipts_Click(object sender, RoutedEventArgs e)
        {
            // When the host is subscribed, it handles the refresh and the view does not re-filter
            // on its own.
            if (RefreshRequested != null) RefreshRequested();
            else RefreshList();
        }

        private void BtnCancelReceipt_Click(object sender, RoutedEventArgs e)
        {
            // Each row button gets its receipt from the DataContext it inherits from the list
            // item. A click whose context is not a Receipt is ignored.
            if (sender is Button btn && btn.DataContext is Receipt r)
            {
                CancelRequested?.Invoke(r);
            }
        }

        private void BtnReprintReceipt_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Receipt r)
            {
                ReprintRequested?.Invoke(r);
            }
        }

        private void BtnViewReceiptDetail_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.DataContext is Receipt r)
            {
                ViewDetailRequested?.Invoke(r);
            }
        }
    }
}
