/*
 * Covers cash in and out, the X and Z shift reports, closing the shift, and the staff and
 * menu-settings modals. Report figures come from receipts of the business day since the shift
 * started, kept only if they are not cancelled and belong to the shift. Cash movement totals and
 * the current cash balance are read for `_shiftId`. Closing a shift gathers the figures, saves the
 * closed shift, logs it, prints and shows the Z report, then logs the employee out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlteDex.Models;
using AlteDex.Services;

namespace AlteDex
{
    /// <summary>
    /// Kassa kirim/chiqimi, X/Z-hisobot va smenani yopish, xodimlar va menyu sozlamalari.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Called once from the constructor.
        /// </summary>
        private void WireShiftEvents()
        {
            CashMovementModal.CashMovementSubmitted += CashMovementModal_CashMovementSubmitted;
            CashMovementModal.Closed += UpdateOrderView;
            ZReportView.XReportRequested += ZReportView_XReportRequested;
            // Closing starts in `BlindCloseModal`, where counted cash is entered before the
            // expected amount is compared.
            ZReportView.CloseShiftRequested += BlindCloseModal.Open;
            BlindCloseModal.CloseShiftSubmitted += BlindCloseModal_CloseShiftSubmitted;
            BlindCloseModal.Closed += UpdateOrderView;

            StaffPinsModal.Closed += UpdateOrderView;
            UserStatsModal.Closed += UpdateOrderView;
            // Saving a category or modifier reloads both admin lists and the menu. `LoadMenu` also
            // clears any product filter.
            CategoryEditModal.CategorySaved += c => { LoadAdminLists(); LoadMenu(); };
            CategoryEditModal.Closed += UpdateOrderView;
            ModifierEditModal.ModifierSaved += m => { LoadAdminLists(); LoadMenu(); };
            ModifierEditModal.Closed += UpdateOrderView;
        }

        // ============================================================
        // KASSA KIRIM / CHIQIM
        // ============================================================
        private void BtnCashIn_Click(object sender, RoutedEventArgs e)
        {
            // The type string passed here flows unchanged into the saved movement and the printed
            // receipt.
            CashMovementModal.Open("Kirim");
        }

        private void BtnCashOut_Click(object sender, RoutedEventArgs e)
        {
            CashMovementModal.Open("Chiqim");
        }

        private void CashMovementModal_CashMovementSubmitted(string type, decimal amount, string reason, string category)
        {
            // `_shiftId` stays 0 for employees without payment rights, so a movement submitted
            // without a shift is ignored.
            if (_shiftId <= 0) return;
            DatabaseService.AddCashMovement(_shiftId, type, amount, reason, _employee.Name, category);
            // Asks to open the cash drawer. `Print` opens it only if the cashier printer also has
            // drawer opening enabled.
            PrintToCashier(ReceiptFormatter.FormatCashMovementReceipt(type, amount, reason, _employee.Name, _shiftId, category), true);
            UpdateZReport();
        }

        // ============================================================
        // X / Z HISOBOT
        // ============================================================
        private List<Receipt> ShiftReceipts(Shift shift)
        {
            // Reads receipts from the shift start up to now, then keeps the ones that are not
            // cancelled and carry this shift's Id.
            return DatabaseService.GetBusinessDayReceipts(shift.StartedAt, DateTime.Now).Where(r => !r.IsCancelled && r.ShiftId == shift.Id).ToList();
        }

        private void UpdateZReport()
        {
            var shift = DatabaseService.GetShiftById(_shiftId);
            // An unknown shift, including `_shiftId` 0, leaves the report view unchanged.
            if (shift == null) return;
            var recs = ShiftReceipts(shift);
            DatabaseService.GetCashMovementTotals(_shiftId, out decimal cashIn, out decimal cashOut);
            ZReportView.UpdateReportData($"Smena #{shift.Id} • {shift.EmployeeName} • {shift.FormattedStart}",
                recs.Sum(r => r.CashAmount), recs.Sum(r => r.CardAmount), recs.Sum(r => r.OnlineAmount), recs.Sum(r => r.ServiceFee),
                cashIn, cashOut, recs.Sum(r => r.DiscountAmount), recs.Sum(r => r.GrandTotal),
                DatabaseService.GetCurrentShiftCashBalance(_shiftId));
        }

        /// <summary>Smena hisoboti matni; declaredCash = -1 bo'lsa (X-hisobot) sanalgan pul ko'rsatilmaydi.</summary>
        private string FormatShiftReport(Shift shift, List<Receipt> recs, decimal expectedCash, decimal declaredCash, decimal diffCash)
        {
            // Cash movement totals are read for `_shiftId`, which is also the Id both callers use
            // to load `shift`.
            DatabaseService.GetCashMovementTotals(_shiftId, out decimal cashIn, out decimal cashOut);
            return ReceiptFormatter.FormatZReport(shift.Id, shift.EmployeeName, shift.StartedAt, DateTime.Now, recs.Count,
                recs.Sum(r => r.CashAmount), recs.Sum(r => r.CardAmount), recs.Sum(r => r.OnlineAmount), recs.Sum(r => r.ServiceFee),
                recs.Sum(r => r.GrandTotal), 0, cashIn, cashOut, expectedCash,
                ReceiptFormatter.DefaultLineWidth, TenantContext.Current.TenantName, declaredCash, diffCash);
        }

        private void ZReportView_XReportRequested()
        {
            var shift = DatabaseService.GetShiftById(_shiftId);
            // The X report is only shown, not printed, and the shift stays open. The -1 keeps the
            // counted cash off the report.
            if (shift != null) ReceiptDetailModal.ShowReceipt("X-hisobot", FormatShiftReport(shift, ShiftReceipts(shift), DatabaseService.GetCurrentShiftCashBalance(_shiftId), -1, 0));
        }

        private void BlindCloseModal_CloseShiftSubmitted(decimal countedCash, string notes)
        {
            var shift = DatabaseService.GetShiftById(_shiftId);
            if (shift == null) return;
            var recs = ShiftReceipts(shift);
            // The expected balance and the difference are worked out before the shift is closed.
            // The report text is built from these same values.
            decimal expected = DatabaseService.GetCurrentShiftCashBalance(_shiftId);
            decimal difference = ShiftManager.CalculateCashDifference(countedCash, expected);
            string report = FormatShiftReport(shift, recs, expected, countedCash, difference);

            // Saves the receipt-based totals, the counted cash and the difference with the closed
            // shift.
            DatabaseService.CloseShift(_shiftId, recs.Sum(r => r.CashAmount), recs.Sum(r => r.CardAmount), recs.Sum(r => r.OnlineAmount),
                recs.Sum(r => r.ServiceFee), recs.Count, countedCash, difference);
            DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "SMENA_YOPISH", "-",
                $"Smena #{shift.Id} yopildi: {recs.Count} ta chek, {recs.Sum(r => r.GrandTotal):N0} so'm", notes, _employee.Name);
            // A separate discrepancy event is logged only when counted cash differs from expected.
            // Its text comes from `ShiftManager`.
            if (difference != 0)
            {
                ShiftManager.GetDifferenceStatus(difference, out string statusText, out _);
                DatabaseService.LogSecurityEvent(_employee.Name, _employee.Role, "SMENA_TAFOVUT", "-", statusText, notes, _employee.Name);
            }

            PrintToCashier(report);
            ReceiptDetailModal.ShowReceipt("Z-hisobot", report);
            // Logging out after the report closes any open order and returns to the PIN screen, so
            // work cannot continue on the closed shift.
            Logout();
        }

        // ============================================================
        // XODIMLAR VA MENYU SOZLAMALARI
        // ============================================================
        private void BtnStaffPins_Click(object sender, RoutedEventArgs e)
        {
            StaffPinsModal.ShowStaffPins(DatabaseService.GetAllEmployees());
        }

        private void BtnEmployee_Click(object sender, RoutedEventArgs e)
        {
            // `BrushConverter` throws for a colour string it cannot parse, so `AvatarBg` must hold
            // a valid colour.
            var brush = (Brush)new BrushConverter().ConvertFromString(_employee.AvatarBg);
            // Statistics are built from `DataService`'s receipts rather than from the database
            // queries used by the shift reports.
            UserStatsModal.ShowStats(_employee, brush, DataService.GetDefaultReceipts());
        }

        private void LoadAdminLists()
        {
            AdminCategoriesList.ItemsSource = DatabaseService.GetAllCategoriesAdmin();
            AdminModifiersList.ItemsSource = DatabaseService.GetAllModifiersAdmin();
        }

        private void BtnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            // A null category opens the modal for a new one.
            CategoryEditModal.Open(null);
        }

        private void BtnEditCategory_Click(object sender, RoutedEventArgs e)
        {
            // The row button carries its `Category` in `Tag`. Anything else becomes null, which
            // opens the same add mode.
            CategoryEditModal.Open(((Button)sender).Tag as Category);
        }

        private void BtnAddModifier_Click(object sender, RoutedEventArgs e)
        {
            ModifierEditModal.Open(null);
        }

        private void BtnEditModifier_Click(object sender, RoutedEventArgs e)
        {
            ModifierEditModal.Open(((Button)sender).Tag as ProductModifier);
        }
    }
}
