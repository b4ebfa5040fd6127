/*
 * Builds a sales summary for one employee from a list of receipts and shows it in a modal.
 * ShowStats picks the employee's non-cancelled receipts, counts their distinct tables, totals the
 * amounts and splits them by payment method, then binds the picked receipts to the list. Both
 * close paths go through HideModal, which raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class UserStatsModal : UserControl
    {
        public event Action Closed;

        public UserStatsModal()
        {
            InitializeComponent();
        }

        public void ShowStats(Employee employee, Brush avatarBrush, List<Receipt> allReceipts)
        {
            if (employee == null) return;

            TxtStatsEmployeeName.Text = employee.Name;
            TxtStatsRoleBadge.Text = employee.Role;
            TxtStatsAvatarInitial.Text = employee.Initial;
            BorderStatsAvatar.Background = avatarBrush;
            // The label shows the current time only; receipts are not filtered by date here, so
            // the totals cover every receipt passed in.
            TxtStatsDate.Text = "Bugungi hisobot: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm");

            // Filter receipts
            List<Receipt> userSales = new List<Receipt>();
            if (allReceipts != null)
            {
                foreach (var r in allReceipts)
                {
                    if (r.IsCancelled) continue;

                    // Waiter is checked first, so an employee flagged as both is matched on
                    // WaiterName only. Names compare case-insensitively, and an employee who is
                    // neither gets every non-cancelled receipt.
                    if (employee.IsWaiter)
                    {
                        if (!string.IsNullOrEmpty(r.WaiterName) && 
                            string.Equals(r.WaiterName, employee.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            userSales.Add(r);
                        }
                    }
                    else if (employee.IsCashier)
                    {
                        if (!string.IsNullOrEmpty(r.CashierName) && 
                            string.Equals(r.CashierName, employee.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            userSales.Add(r);
                        }
                    }
                    else
                    {
                        userSales.Add(r);
                    }
                }
            }

            // Table numbers compare exactly, so receipts at the same table count once; two
            // receipts at table 5 and one at table 7 give 2.
            HashSet<string> uniqueTablesSet = new HashSet<string>();
            for (int i = 0; i < userSales.Count; i++)
            {
                uniqueTablesSet.Add(userSales[i].TableNumber);
            }

            TxtStatsTablesCount.Text = $"{uniqueTablesSet.Count} ta";

            decimal totalGrand = 0, totalSubtotal = 0, totalFee = 0, payCash = 0, payCard = 0, payOnline = 0;
            for (int i = 0; i < userSales.Count; i++)
            {
                Receipt r = userSales[i];
                totalGrand += r.GrandTotal;
                totalSubtotal += r.Subtotal;
                totalFee += r.ServiceFee;

                // Only these two exact strings are recognised. Any other method, including null or
                // empty, counts as online, so cash, card and online always add up to the grand
                // total; for example, 50,000 cash plus 30,000 card gives a grand total of 80,000
                // and 0 online.
                if (r.PaymentMethod == "NAQD PUL") payCash += r.GrandTotal;
                else if (r.PaymentMethod == "UZCARD / HUMO") payCard += r.GrandTotal;
                else payOnline += r.GrandTotal;
            }

            TxtStatsGrandTotal.Text = $"{totalGrand:N0} so'm";
            TxtStatsSubtotal.Text = $"{totalSubtotal:N0} so'm";
            TxtStatsServiceFee.Text = $"{totalFee:N0} so'm";
            TxtStatsCash.Text = $"{payCash:N0} so'm";
            TxtStatsCard.Text = $"{payCard:N0} so'm";
            TxtStatsOnline.Text = $"{payOnline:N0} so'm";

            UserStatsReceiptsList.ItemsSource = null;
            UserStatsReceiptsList.ItemsSource = userSales;

            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void BtnCloseUserStats_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the grid itself or on any nested Grid close the modal.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
