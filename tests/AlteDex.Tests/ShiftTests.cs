/*
 * Exercises the shift lifecycle through DatabaseService against the shared temporary database:
 * opening shifts and auto-closing an earlier one, cash movements and their totals, the drawer cash
 * balance and limit check, shift tagging on business-day receipts, and closing with stored totals
 * plus a backup. Each test uses its own employee id, from 701 to 707. The database persists across
 * the whole run and tests run one at a time, so separate ids keep a shift opened by one test from
 * counting as another test's active shift.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class ShiftTests
    {
        [Fact]
        public void OpenShift_ClosesTheEmployeesPreviousOpenShift()
        {
            int first = DatabaseService.OpenShift(701, "Test Kassir");
            Assert.Equal(first, DatabaseService.GetActiveShift(701).Id);

            // Opening again for the same employee without closing is expected to close the first
            // shift, with status "Yopilgan" and ClosedAt set, rather than leave two active ones.
            int second = DatabaseService.OpenShift(701, "Test Kassir");

            Assert.Equal(second, DatabaseService.GetActiveShift(701).Id);
            var old = DatabaseService.GetShiftById(first);
            Assert.Equal("Yopilgan", old.Status);
            Assert.NotNull(old.ClosedAt);
            Assert.Equal("Test Kassir", DatabaseService.GetShiftById(second).EmployeeName);
            // Employee 702 never opens a shift and id 0 matches no row, so both lookups are
            // expected to return null rather than throw.
            Assert.Null(DatabaseService.GetActiveShift(702));
            Assert.Null(DatabaseService.GetShiftById(0));
        }

        [Fact]
        public void CashMovements_AreListedAndTotalledPerShift()
        {
            int shift = DatabaseService.OpenShift(703, "Test Kassir");
            DatabaseService.AddCashMovement(shift, "Kirim", 200000, "Boshlang'ich fond", "Test Kassir", "💵 Boshlang'ich fond");
            DatabaseService.AddCashMovement(shift, "Chiqim", 50000, "Bozorlik", "Test Kassir", "🛒 Bozorlik");
            // The optional sixth argument is stored as Category. This call omits it, and the list
            // check reads a category only from the middle entry.
            DatabaseService.AddCashMovement(shift, "Chiqim", 25000, "Kuryer", "Test Kassir");

            var list = DatabaseService.GetCashMovements(shift);
            // Amounts come back with the most recently added movement first: 25000, 50000, then
            // 200000.
            Assert.Equal(new[] { 25000m, 50000m, 200000m }, list.Select(m => m.Amount));
            Assert.Equal("🛒 Bozorlik", list[1].Category);
            // Totals are split by direction: in is 200000, and out is 50000 + 25000 = 75000.
            DatabaseService.GetCashMovementTotals(shift, out decimal totalIn, out decimal totalOut);
            Assert.Equal(200000m, totalIn);
            Assert.Equal(75000m, totalOut);
        }

        [Fact]
        public void CurrentShiftCashBalance_CountsCashSalesSplitCashAndMovements_NotCancelled()
        {
            int shift = DatabaseService.OpenShift(704, "Test Kassir");
            TestDatabase.SaveReceipt(shift, "NAQD PUL", 100000, cash: 100000);
            TestDatabase.SaveReceipt(shift, "BO'LIB TO'LASH", 90000, cash: 40000, card: 50000);
            TestDatabase.SaveReceipt(shift, "UZCARD / HUMO", 60000, card: 60000);
            var cancelled = TestDatabase.SaveReceipt(shift, "NAQD PUL", 500000, cash: 500000);
            DatabaseService.CancelReceipt(cancelled.Id, "xato", "Sherzod Olimov");
            DatabaseService.AddCashMovement(shift, "Kirim", 30000, "Fond", "Test Kassir");
            DatabaseService.AddCashMovement(shift, "Chiqim", 20000, "Bozorlik", "Test Kassir");

            // Only cash counts. The 100000 cash sale plus the 40000 cash part of the split payment
            // gives 140000. The card-only receipt and the card half add nothing, and the cancelled
            // 500000 receipt is excluded. Adding 30000 in and taking 20000 out gives 150000.
            Assert.Equal(150000m, DatabaseService.GetCurrentShiftCashBalance(shift));

            DatabaseService.SetSetting("MaxCashLimit", "150000");
            // A balance equal to the limit already counts as exceeded, so the check is balance >=
            // limit; 150001 is needed to stay under.
            Assert.True(DatabaseService.IsCashDrawerLimitExceeded(shift, out decimal current, out decimal limit));
            Assert.Equal(150000m, current);
            Assert.Equal(150000m, limit);
            DatabaseService.SetSetting("MaxCashLimit", "150001");
            Assert.False(DatabaseService.IsCashDrawerLimitExceeded(shift, out _, out _));
            DatabaseService.SetSetting("MaxCashLimit", "0");
            // A limit of 0 turns the check off rather than flagging every balance.
            Assert.False(DatabaseService.IsCashDrawerLimitExceeded(shift, out _, out _));
        }

        [Fact]
        public void BusinessDayReceipts_CarryTheShiftTheyWereSavedIn()
        {
            int shiftA = DatabaseService.OpenShift(706, "Test Menejer");
            int shiftB = DatabaseService.OpenShift(707, "Test Kassir");
            var inA = TestDatabase.SaveReceipt(shiftA, "NAQD PUL", 100000, cash: 100000);
            var inB = TestDatabase.SaveReceipt(shiftB, "UZCARD / HUMO", 40000, card: 40000);

            // The upper bound is a minute past now because the receipts were stamped with
            // DateTime.Now moments earlier.
            var day = DatabaseService.GetBusinessDayReceipts(DateTime.Today, DateTime.Now.AddMinutes(1));

            Assert.Equal(shiftA, day.Single(r => r.Id == inA.Id).ShiftId);
            Assert.Equal(shiftB, day.Single(r => r.Id == inB.Id).ShiftId);
        }

        [Fact]
        public void CloseShift_StoresTotalsAndLeavesABackup()
        {
            int shift = DatabaseService.OpenShift(705, "Test Kassir");
            // Emptying the backup folder first makes the final NotEmpty assertion prove that
            // CloseShift itself wrote a backup.
            foreach (var file in Directory.GetFiles(DatabaseService.GetBackupFolderPath())) File.Delete(file);

            // The arguments map in order to TotalCash, TotalCard, TotalOnline, TotalServiceFee,
            // TotalReceipts, DeclaredCash and DifferenceCash, as the raw query below reads them
            // back.
            DatabaseService.CloseShift(shift, 100000, 60000, 20000, 18000, 3, 95000, -5000);

            var closed = DatabaseService.GetShiftById(shift);
            Assert.Equal("Yopilgan", closed.Status);
            Assert.NotNull(closed.ClosedAt);
            Assert.Null(DatabaseService.GetActiveShift(705));
            using (var conn = new SQLiteConnection($"Data Source={DatabaseService.GetDatabasePath()};Version=3;"))
            {
                conn.Open();
                using var cmd = new SQLiteCommand("SELECT TotalCash, TotalCard, TotalOnline, TotalServiceFee, TotalReceipts, DeclaredCash, DifferenceCash FROM Shifts WHERE Id=@id;", conn);
                cmd.Parameters.AddWithValue("@id", shift);
                using var r = cmd.ExecuteReader();
                Assert.True(r.Read());
                // Convert.ToDecimal turns whatever numeric type SQLite returns for each column
                // into a decimal, so all seven values compare against decimal expectations.
                Assert.Equal(new[] { 100000m, 60000m, 20000m, 18000m, 3m, 95000m, -5000m }, Enumerable.Range(0, 7).Select(i => Convert.ToDecimal(r.GetValue(i))));
            }
            Assert.NotEmpty(DatabaseService.GetBackupFiles());
        }
    }
}
