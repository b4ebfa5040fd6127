/*
 * Shows the tables an order can be moved to and reports the chosen one through TableSelected. Open
 * builds the target list from every table whose Number differs from the source's and binds it to
 * the list control. Each target button is expected to carry its RestaurantTable in Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class TableTransferModal : UserControl
    {
        public event Action<RestaurantTable> TableSelected;
        public event Action Closed;

        public TableTransferModal()
        {
            InitializeComponent();
        }

        public void Open(RestaurantTable sourceTable, List<RestaurantTable> allTables, decimal currentOrderAmount)
        {
            // With no source table, nothing is updated and the control's visibility stays as it
            // was.
            if (sourceTable == null) return;
            TxtTransferSourceInfo.Text = string.Format("Joriy stol: {0} ({1}) • {2:N0} so'm", sourceTable.Number, sourceTable.Zone, currentOrderAmount);

            List<RestaurantTable> availableTargets = new List<RestaurantTable>();
            if (allTables != null)
            {
                for (int i = 0; i < allTables.Count; i++)
                {
                    if (allTables[i].Number != sourceTable.Number)
                    {
                        availableTargets.Add(allTables[i]);
                    }
                }
            }

            // ItemsSource is cleared first, which drops the old items before the newly built list
            // is attached.
            TransferTargetTablesList.ItemsSource = null;
            TransferTargetTablesList.ItemsSource = availableTargets;
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            if (Closed != null) Closed();
        }

        private void BtnTargetTableSelected_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            RestaurantTable selected = btn.Tag as RestaurantTable;
            // A Tag that is not a RestaurantTable leaves the modal open; otherwise Closed fires
            // before TableSelected.
            if (selected != null)
            {
                HideModal();
                if (TableSelected != null)
                {
                    TableSelected(selected);
                }
            }
        }

        private void BtnCloseTableTransfer_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any Grid as the original source counts as an outer click, and the modal closes
            // without a selection.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
