/*
 * Shows a receipt title and preformatted text, using a default title when none is given. Printing
 * reads the shown text, hides the modal (firing Closed) and then raises PrintRequested with that
 * text. The close button and a backdrop click only hide it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlteDex.Views.Modals
{
    public partial class ReceiptDetailModal : UserControl
    {
        public event Action<string> PrintRequested;
        public event Action Closed;

        public ReceiptDetailModal()
        {
            InitializeComponent();
        }

        public void ShowReceipt(string title, string formattedContent)
        {
            TxtReceiptModalTitle.Text = title ?? "Chek Tafsilotlari";
            TxtReceiptModalContent.Text = formattedContent ?? "";
            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            if (Closed != null)
            {
                Closed();
            }
        }

        private void BtnCloseReceiptModal_Click(object sender, RoutedEventArgs e)
        {
            HideModal();
        }

        private void BtnModalPrint_Click(object sender, RoutedEventArgs e)
        {
            // Read before hiding so the event carries the exact text that was displayed.
            string content = TxtReceiptModalContent.Text;
            HideModal();
            if (PrintRequested != null)
            {
                PrintRequested(content);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on text or buttons inside have a different source, so only clicks on the
            // sender or a Grid close it.
            if (e.OriginalSource == sender || e.OriginalSource is Grid)
            {
                HideModal();
            }
        }
    }
}
