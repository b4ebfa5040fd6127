/*
 * Warns that the cart holds items not yet sent, lists them, and lets the user discard them, stay,
 * or send them and continue. Open stores a copy of the items and an opaque context object. Each of
 * the three buttons raises ActionCompleted with its choice and that context, then HideModal hides
 * the control and raises Closed. A click on the backdrop counts as Stay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlteDex.Models;

namespace AlteDex.Views.Modals
{
    /// <summary>
    /// Xizmatchi yoki xaridor ro'yxatdan chiqqanda yoki yangi buyurtma ochmoqchi bo'lganda,
    /// ogohlantiruvchi draft alert modal boshqaruvi (Steel Blue, tezkor harakatlar bilan).
    /// </summary>
    public partial class UnsentDraftAlertModal : UserControl
    {
        /// <summary>
        /// The object passed back is whatever was given to Open, and the caller interprets it.
        /// </summary>
        public event Action<UnsentDraftAction, object> ActionCompleted;
        public event Action Closed;

        private object _pendingContext;
        private List<OrderItem> _unsentItems = new List<OrderItem>();

        public UnsentDraftAlertModal()
        {
            InitializeComponent();
        }

        public void Open(IEnumerable<OrderItem> unsentItems, object pendingContext = null)
        {
            // A null sequence becomes an empty list, so the title shows a count of 0 instead of
            // failing.
            _unsentItems = unsentItems != null ? unsentItems.ToList() : new List<OrderItem>();
            _pendingContext = pendingContext;

            if (TxtWarningTitle != null)
            {
                TxtWarningTitle.Text = $"Savatda {_unsentItems.Count} ta yangi yuborilmagan taom bor!";
            }

            if (ListUnsentItems != null)
            {
                ListUnsentItems.ItemsSource = _unsentItems;
            }

            this.Visibility = Visibility.Visible;
        }

        public void HideModal()
        {
            this.Visibility = Visibility.Collapsed;
            // Raised after every choice, always following ActionCompleted, since each button
            // handler calls this last.
            Closed?.Invoke();
        }

        private void BtnDiscard_Click(object sender, RoutedEventArgs e)
        {
            ActionCompleted?.Invoke(UnsentDraftAction.Discard, _pendingContext);
            HideModal();
        }

        private void BtnStay_Click(object sender, RoutedEventArgs e)
        {
            ActionCompleted?.Invoke(UnsentDraftAction.Stay, _pendingContext);
            HideModal();
        }

        private void BtnSendAndProceed_Click(object sender, RoutedEventArgs e)
        {
            ActionCompleted?.Invoke(UnsentDraftAction.SendAndProceed, _pendingContext);
            HideModal();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click on the backdrop itself counts as Stay; clicks inside the dialog are
            // ignored here.
            if (e.OriginalSource == sender)
            {
                BtnStay_Click(sender, e);
            }
        }
    }
}
