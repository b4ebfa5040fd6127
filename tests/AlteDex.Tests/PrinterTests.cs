/*
 * Tests printer records and how a category's printer is chosen. LocalPrinter builds an enabled
 * network printer on 127.0.0.1. The tests check that only one printer is the default cashier
 * printer at a time. They also follow GetPrinterForCategory through its fallbacks: the category's
 * own printer, then a kitchen printer, then the default cashier printer. Each test restores the
 * shared printers and categories it changed.
 */
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class PrinterTests
    {
        private static PrinterDevice LocalPrinter(string name, string station, bool defaultCashier = false) => new PrinterDevice
        {
            Name = name, StationType = station, ConnectionType = "NETWORK", IpAddress = "127.0.0.1", Port = 9100,
            PaperWidth = 40, AutoCut = true, IsEnabled = true, IsDefaultCashier = defaultCashier
        };

        [Fact]
        public void GetAllPrinters_SeedsFourStations()
        {
            // The four seeded printers have ids 1 to 4, and each station type has its own display
            // name.
            var seeded = DatabaseService.GetAllPrinters().Where(p => p.Id <= 4).OrderBy(p => p.Id).ToList();
            Assert.Equal(new[] { "CASHIER", "KITCHEN", "BAR", "GRILL" }, seeded.Select(p => p.StationType));
            Assert.Equal(new[] { "Kassa", "Oshxona", "Bar", "Mangal / Tandir" }, seeded.Select(p => p.StationDisplayName));
        }

        [Fact]
        public void SavePrinter_KeepsASingleDefaultCashierPrinter()
        {
            var original = DatabaseService.GetDefaultCashierPrinter();
            // Saving a new printer as default cashier clears the flag on the previous default, and
            // the default printer is listed first in GetAllPrinters.
            DatabaseService.SavePrinter(LocalPrinter("Test Kassa 2", "CASHIER", true));

            var all = DatabaseService.GetAllPrinters();
            var added = all.Single(p => p.Name == "Test Kassa 2");
            Assert.Single(all, p => p.IsDefaultCashier);
            Assert.Equal(added.Id, DatabaseService.GetDefaultCashierPrinter().Id);
            Assert.Equal(all[0].Id, added.Id);

            // Making the original printer the default again before deleting the test printer
            // leaves exactly one default.
            original.IsDefaultCashier = true;
            DatabaseService.SavePrinter(original);
            DatabaseService.DeletePrinter(added.Id);
            Assert.Equal(original.Id, DatabaseService.GetDefaultCashierPrinter().Id);
        }

        [Fact]
        public void GetPrinterForCategory_CategoryPrinterElseFirstKitchenElseCashier_DeleteResetsCategories()
        {
            DatabaseService.SavePrinter(LocalPrinter("Test Bar", "BAR"));
            var bar = DatabaseService.GetAllPrinters().Single(p => p.Name == "Test Bar");
            DatabaseService.SaveCategory(new Category { Name = "Test Kokteyllar", Color = "#06B6D4", PrinterId = bar.Id });
            var cat = DatabaseService.GetAllCategories().Single(c => c.Name == "Test Kokteyllar");
            Assert.Equal("Test Bar", DatabaseService.GetAllCategoriesAdmin().Single(c => c.Id == cat.Id).PrinterName);

            Assert.Equal(bar.Id, DatabaseService.GetPrinterForCategory(cat.Id).Id);

            // Deleting a printer resets PrinterId to 0 on the categories that used it, so the
            // category falls back to a kitchen printer.
            DatabaseService.DeletePrinter(bar.Id);
            Assert.Equal(0, DatabaseService.GetAllCategories().Single(c => c.Id == cat.Id).PrinterId);
            Assert.Equal("KITCHEN", DatabaseService.GetPrinterForCategory(cat.Id).StationType);

            var kitchens = DatabaseService.GetAllPrinters().Where(p => p.StationType == "KITCHEN").ToList();
            // With every kitchen printer disabled, the category falls back to the default cashier
            // printer; the kitchen printers are enabled again afterwards.
            foreach (var k in kitchens) { k.IsEnabled = false; DatabaseService.SavePrinter(k); }
            Assert.Equal(DatabaseService.GetDefaultCashierPrinter().Id, DatabaseService.GetPrinterForCategory(cat.Id).Id);

            foreach (var k in kitchens) { k.IsEnabled = true; DatabaseService.SavePrinter(k); }
            DatabaseService.DeleteCategory(cat.Id);
        }
    }
}
