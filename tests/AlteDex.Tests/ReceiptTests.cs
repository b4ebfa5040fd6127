/*
 * Runs DatabaseService against the test database for receipts: saving with items, numbering,
 * cancelling, payment-method records and staff payroll deductions. Several tests also read the
 * pending sync queue to confirm that a change emitted its event. They pass a large limit so the
 * event is found among those left by other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class ReceiptTests
    {
        [Fact]
        public void SaveReceipt_StoresItemsListsTodayAndQueuesOrderCreated()
        {
            // A 24-hour day starting at 00:00 makes the business day match the calendar day, so
            // GetTodayReceipts finds a receipt created now.
            DatabaseService.SetSetting("Is24Hours", "true");
            DatabaseService.SetSetting("WorkStartTime", "00:00");
            var osh = new Product { Id = 1, Name = "To'y Oshi (Choyxona)", Price = 45000, Unit = "pors" };
            var lamb = new Product { Id = 900, Name = "Tandir Qo'zichoq", Price = 160000, Unit = "kg" };
            // Line totals come from quantity or weight: 2 × 45,000 = 90,000 and 0.5 kg × 160,000 =
            // 80,000. The asserts expect the items back in the order given.
            var items = new List<OrderItem> { new OrderItem { Product = osh, Quantity = 2 }, new OrderItem { Product = lamb, WeightKg = 0.5m } };
            var rec = new Receipt
            {
                ReceiptNumber = "CHK-TEST-ITEMS", TableNumber = "Stol 4", WaiterName = "Otabek Nurmatov", CashierName = "Jasur Toshev",
                PaymentMethod = "NAQD PUL", Subtotal = 170000, ServiceFee = 17000, GrandTotal = 187000, CashAmount = 187000,
                GuestCount = 2, CreatedAt = DateTime.Now, Status = "To'langan"
            };

            // SaveReceipt writes the new row id back into rec.Id, and every lookup below depends
            // on it.
            DatabaseService.SaveReceipt(rec, 0, items);

            Assert.True(rec.Id > 0);
            var saved = DatabaseService.GetReceiptItems(rec.Id);
            Assert.Equal(new[] { "To'y Oshi (Choyxona)", "Tandir Qo'zichoq" }, saved.Select(i => i.ProductName));
            Assert.Equal(new[] { 90000m, 80000m }, saved.Select(i => i.Total));
            var today = DatabaseService.GetTodayReceipts().Single(r => r.Id == rec.Id);
            Assert.Equal(187000m, today.GrandTotal);
            Assert.Equal(187000m, today.CashAmount);
            Assert.Contains(DatabaseService.GetPendingSyncEvents(100000),
                e => e.EventType == "OrderCreated" && e.PayloadJson.Contains("\"receipt_number\":\"CHK-TEST-ITEMS\""));
        }

        [Fact]
        public void GetNextReceiptNumber_CountsOnFrom1001()
        {
            // Numbers start above 1000, and each saved receipt moves the next number up by exactly
            // 1.
            int next = DatabaseService.GetNextReceiptNumber();
            Assert.True(next > 1000);

            TestDatabase.SaveReceipt(0, "NAQD PUL", 10000, cash: 10000);

            Assert.Equal(next + 1, DatabaseService.GetNextReceiptNumber());
        }

        [Fact]
        public void CancelReceipt_MarksReasonAndWho_UnknownIdIsFalse()
        {
            var rec = TestDatabase.SaveReceipt(0, "UZCARD / HUMO", 50000, card: 50000);

            Assert.True(DatabaseService.CancelReceipt(rec.Id, "Mijoz rad etdi", "Sherzod Olimov"));

            // The range runs to one minute past now so that the receipt just saved falls inside
            // it.
            var cancelled = DatabaseService.GetBusinessDayReceipts(DateTime.Today, DateTime.Now.AddMinutes(1)).Single(r => r.Id == rec.Id);
            Assert.True(cancelled.IsCancelled);
            Assert.Equal("Bekor qilingan", cancelled.Status);
            Assert.Equal("Mijoz rad etdi", cancelled.CancelReason);
            Assert.Equal("Sherzod Olimov", cancelled.CancelledBy);
            Assert.Contains(DatabaseService.GetPendingSyncEvents(100000), e => e.EventType == "OrderCancelled" && e.PayloadJson.Contains($"\"receipt_id\":{rec.Id}"));

            // An unknown id and id 0 both return false instead of throwing.
            Assert.False(DatabaseService.CancelReceipt(987654, "x", "y"));
            Assert.False(DatabaseService.CancelReceipt(0, "x", "y"));
        }

        [Fact]
        public void PaymentMethods_SeededFourThenSaveDeactivateAndDelete()
        {
            // The first four methods in the list are the seeded ones, in the order Cash, Card,
            // Online, Staff.
            var seeded = DatabaseService.GetAllPaymentMethods().Take(4).ToList();
            Assert.Equal(new[] { "Cash", "Card", "Online", "Staff" }, seeded.Select(m => m.CategoryType));

            // The name has outer spaces. Saving trims them and assigns the new Id that the lines
            // below use.
            var uzum = new PaymentMethodItem { Name = " Test Uzum Bank ", CategoryType = "Online", SortOrder = 9 };
            Assert.True(DatabaseService.SavePaymentMethod(uzum));
            Assert.Equal("Test Uzum Bank", DatabaseService.GetAllPaymentMethods(true).Single(m => m.Id == uzum.Id).Name);

            // Deactivating is a save with IsActive false. The row leaves the active-only list
            // (true) but stays in the full list (false).
            uzum.IsActive = false;
            Assert.True(DatabaseService.SavePaymentMethod(uzum));
            Assert.DoesNotContain(DatabaseService.GetAllPaymentMethods(true), m => m.Id == uzum.Id);
            Assert.Contains(DatabaseService.GetAllPaymentMethods(false), m => m.Id == uzum.Id);

            // An empty name is refused. A second delete of the same id returns false because the
            // row is already gone.
            Assert.False(DatabaseService.SavePaymentMethod(new PaymentMethodItem { Name = "" }));
            Assert.True(DatabaseService.DeletePaymentMethod(uzum.Id));
            Assert.False(DatabaseService.DeletePaymentMethod(uzum.Id));
        }

        [Fact]
        public void GetStaffDeductionsSummary_SumsStaffReceiptsPerEmployeeWithoutCancelled()
        {
            // Only staff-account receipts that are not cancelled count. A gets 30,000 + 12,000 =
            // 42,000 and the cancelled 99,000 is dropped. B's 70,000 cash receipt is ignored,
            // leaving B with 8,000.
            TestDatabase.SaveReceipt(0, "XODIM HISOBIGA (MAOSHDAN)", 30000, staffName: "Test Xodim A");
            TestDatabase.SaveReceipt(0, "XODIM HISOBIGA (MAOSHDAN)", 12000, staffName: "Test Xodim A");
            var cancelled = TestDatabase.SaveReceipt(0, "XODIM HISOBIGA (MAOSHDAN)", 99000, staffName: "Test Xodim A");
            DatabaseService.CancelReceipt(cancelled.Id, "xato", "Sherzod Olimov");
            TestDatabase.SaveReceipt(0, "XODIM HISOBIGA (MAOSHDAN)", 8000, staffName: "Test Xodim B");
            TestDatabase.SaveReceipt(0, "NAQD PUL", 70000, cash: 70000, staffName: "Test Xodim B");

            var summary = DatabaseService.GetStaffDeductionsSummary().ToDictionary(kv => kv.Key, kv => kv.Value);

            Assert.Equal(42000m, summary["Test Xodim A"]);
            Assert.Equal(8000m, summary["Test Xodim B"]);
        }
    }
}
