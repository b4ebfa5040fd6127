/*
 * Points the whole test assembly at a throwaway data folder and supplies a receipt helper. The
 * module initializer runs before any test touches DatabaseService. Test parallelization is
 * disabled, so every test class shares one database under the temporary folder, one test at a
 * time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlteDex.Tests
{
    /// <summary>
    /// DatabaseService birinchi marta ishlatilishidan oldin ma'lumotlar papkasini vaqtinchalik papkaga yo'naltiradi
    /// (Linuxda ApplicationData = XDG_CONFIG_HOME), foydalanuvchining haqiqiy bazasiga tegilmaydi.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// A new GUID per run keeps each run's database apart from earlier runs.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "altedex-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void PointDataFolderAtTemp()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            // The invariant culture fixes number formatting, such as the "9,000" that the
            // pre-check tests match.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Dastur kabi: tenant kirishda (tranzaksiyalardan oldin) yuklanadi
            _ = TenantContext.Current;
        }

        /// <summary>Bugungi chek (to'lov summalari bilan) yozadi.</summary>
        public static Receipt SaveReceipt(int shiftId, string method, decimal total, decimal cash = 0, decimal card = 0, string staffName = "")
        {
            // The random six-character suffix keeps receipt numbers distinct. CreatedAt is set to
            // now so the receipt falls within today's business day.
            var rec = new Receipt
            {
                ReceiptNumber = "CHK-TEST-" + Guid.NewGuid().ToString("N").Substring(0, 6), TableNumber = "Stol 1",
                WaiterName = "Otabek Nurmatov", CashierName = "Jasur Toshev", PaymentMethod = method,
                Subtotal = total, GrandTotal = total, CashAmount = cash, CardAmount = card, StaffEmployeeName = staffName,
                CreatedAt = DateTime.Now, Status = "To'langan"
            };
            // Tests read rec.Id afterwards, so this call is expected to fill it in.
            DatabaseService.SaveReceipt(rec, shiftId);
            return rec;
        }
    }
}
