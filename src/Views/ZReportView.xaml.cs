/*
 * Displays shift report figures supplied by the host and raises events when the X-report or
 * close-shift buttons are clicked. The view calculates nothing: UpdateReportData only formats the
 * values it is given into the text fields, with no decimals.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlteDex.Views
{
    public partial class ZReportView : UserControl
    {
        public event Action? XReportRequested;
        public event Action? CloseShiftRequested;

        public ZReportView()
        {
            InitializeComponent();
        }

        public void UpdateReportData(
            string headerText,
            decimal totalCash,
            decimal totalCard,
            decimal totalOnline,
            decimal totalService,
            decimal totalIn,
            decimal totalOut,
            decimal totalDiscounts,
            decimal grandTotal,
            decimal actualCash)
        {
            TxtZReportHeader.Text = headerText;
            TxtZCash.Text = $"{totalCash:N0} so'm";
            TxtZCard.Text = $"{totalCard:N0} so'm";
            TxtZOnline.Text = $"{totalOnline:N0} so'm";
            TxtZService.Text = $"{totalService:N0} so'm";
            // The "+" and "-" signs are fixed text, so callers pass positive amounts. A negative
            // cash-out would display as "--500 so'm".
            TxtZCashIn.Text = $"+{totalIn:N0} so'm";
            TxtZCashOut.Text = $"-{totalOut:N0} so'm";
            TxtZDiscounts.Text = $"-{totalDiscounts:N0} so'm";
            // Grand total and actual cash are shown exactly as passed in, not derived from the
            // figures above.
            TxtZGrandTotal.Text = $"{grandTotal:N0} so'm";
            TxtZActualCash.Text = $"{actualCash:N0} so'm";
        }

        private void BtnXReport_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, clicking the button does nothing.
            if (XReportRequested != null)
            {
                XReportRequested();
            }
        }

        private void BtnCloseShift_Click(object sender, RoutedEventArgs e)
        {
            if (CloseShiftRequested != null)
            {
                CloseShiftRequested();
            }
        }
    }
}
