/*
 * Shows a list of employees in a modal overlay and hides it when the close button or the
 * background is clicked, raising Closed each time it hides.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    public partial class StaffPinsModal : UserControl
    {
        public event Action Closed;

        public StaffPinsModal()
        {
            InitializeComponent();
        }

        public void ShowStaffPins(List<Employee> employees)
        {
            // Resetting to null makes the list rebind even when the same list object is passed
            // again.
            StaffPinsList.ItemsSource = null;
            StaffPinsList.ItemsSource = employees;
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            Closed?.Invoke();
        }

        private void BtnCloseStaffPins_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the grid itself or on any Grid element inside it closes the modal.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
