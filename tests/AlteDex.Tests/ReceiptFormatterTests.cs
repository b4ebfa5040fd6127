/*
 * Checks the text documents that ReceiptFormatter builds: pre-checks, paid, reprinted and
 * cancelled receipts, kitchen and void tickets, cash-movement orders, write-off acts, Z-reports
 * and template previews. Shared fixtures supply a two-line order, one dish counted by quantity and
 * one sold by weight, and a paid receipt whose totals add up, so every expected amount can be
 * traced by hand. Many asserts are regular expressions with \s+ between a label and its value.
 * They pin the words and numbers but leave the column padding free. Amounts are expected with
 * comma group separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class ReceiptFormatterTests
    {
        private static readonly Product Osh = new Product { Id = 1, CategoryId = 2, Name = "To'y Oshi", Unit = "pors", Price = 45000 };
        private static readonly Product Lamb = new Product { Id = 2, CategoryId = 2, Name = "Tandir Qo'zichoq", Unit = "kg", Price = 160000 };

        /// <summary>
        /// Builds a new list on each call, so no test can change another test's data. The counted
        /// line totals 2 × 45,000 = 90,000. The weighted line uses WeightKg instead of Quantity, so
        /// it totals 1.25 × 160,000 = 200,000, and together they make the 290,000 subtotal used
        /// below.
        /// </summary>
        private static List<OrderItem> Order() => new List<OrderItem>
        {
            new OrderItem { Product = Osh, Quantity = 2, Notes = "Qazisi alohida" },
            new OrderItem { Product = Lamb, WeightKg = 1.25m }
        };

        /// <summary>
        /// The totals agree with each other: 90,000 subtotal + 9,000 service − 4,000 discount =
        /// 95,000 grand total. Only the payment method changes between tests.
        /// </summary>
        private static Receipt Paid(string method) => new Receipt
        {
            ReceiptNumber = "CHK-20260510-1001", TableNumber = "Stol 4", WaiterName = "Otabek", CashierName = "Jasur",
            PaymentMethod = method, Subtotal = 90000, ServiceFee = 9000, DiscountAmount = 4000, GrandTotal = 95000,
            CreatedAt = new DateTime(2026, 5, 10, 20, 15, 0), Status = "To'langan"
        };

        private static readonly List<ReceiptItem> PaidItems = new List<ReceiptItem> { new ReceiptItem { ProductName = "To'y Oshi", Price = 45000, Quantity = 2, Total = 90000 } };

        [Fact]
        public void PreCheck_WithTemplateShowsNotesDiscountSplitHintLoyaltyAndNotice()
        {
            var customer = new Customer { Name = "Aziz", Phone = "+998901234567", BonusBalance = 20000, CashbackPercent = 5 };

            // The amounts are subtotal 290,000, service 29,000, discount 19,000 and total 300,000
            // (290,000 + 29,000 − 19,000), and 3 is the split count. The split hint is 300,000 / 3
            // = 100,000 each. The 5% cashback line expects 15,000, which is 5% of the 300,000
            // total, not of the 290,000 subtotal.
            string text = ReceiptFormatter.FormatPreCheck("Stol 4", "Otabek", Order(), 290000, 29000, 19000, 300000, 3, 40, "OBTETRO",
                "", "", "", customer, ReceiptTemplateSettings.CreateDefaultPreCheck());

            Assert.Contains("   * Qazisi alohida", text);
            Assert.Contains("1.25 kgx160,000 200,000", text);
            Assert.Matches(@"Chegirma:\s+-19,000 so'm", text);
            Assert.Matches(@"JAMI TO'LOV:\s+300,000 so'm", text);
            Assert.Contains("3 kishi uchun: har biriga 100,000 so'mdan", text);
            Assert.Contains("SODIQLIK DASTURI (BONUS)", text);
            Assert.Matches(@"Ushbu xariddan \(5%\):\s+\+15,000 so'm", text);
            Assert.Contains("* Ushbu hujjat to'lov cheki *", text);
        }

        [Fact]
        public void PreCheck_EmptyCartAndSwitchedOffBlocks()
        {
            var template = ReceiptTemplateSettings.CreateDefaultPreCheck();
            // All four switches are turned off together. A 5,000 discount is still passed with the
            // empty cart, so the missing discount line proves the switch hides it, not a zero
            // amount.
            template.ShowDiscount = template.ShowSplitBillHint = template.ShowCustomerLoyalty = template.ShowNonFiscalNotice = false;

            string text = ReceiptFormatter.FormatPreCheck("Stol 4", "Otabek", new List<OrderItem>(), 0, 0, 5000, 0, 3, 40, "OBTETRO",
                "", "", "", new Customer { Name = "Aziz" }, template);

            Assert.Contains("[ Savat bo'sh ]", text);
            Assert.DoesNotContain("Chegirma", text);
            Assert.DoesNotContain("kishi uchun", text);
            Assert.DoesNotContain("SODIQLIK", text);
            Assert.DoesNotContain("to'lov cheki", text);
        }

        [Fact]
        public void PaymentReceipt_SplitShowsOnlyItsParts()
        {
            // 45,000 cash + 50,000 card equals the 95,000 total. Only those two parts should be
            // listed. There is no online line, no change line because nothing was overpaid, and no
            // loyalty block because no customer is passed.
            var rec = Paid("BO'LIB TO'LASH");
            rec.CashAmount = 45000;
            rec.CardAmount = 50000;

            string text = ReceiptFormatter.FormatPaymentReceipt(rec, PaidItems);

            Assert.Matches(@"To'lov turi:\s+BO'LIB TO'LASH", text);
            Assert.Matches(@"  - Naqd:\s+45,000 so'm", text);
            Assert.Matches(@"  - Karta:\s+50,000 so'm", text);
            Assert.DoesNotContain("Onlayn:", text);
            Assert.DoesNotContain("Qaytim", text);
            Assert.DoesNotContain("SODIQLIK", text);
        }

        [Fact]
        public void PaymentReceipt_CashWithChangeAndBonus()
        {
            var customer = new Customer { Name = "Aziz", Phone = "+998901234567", BonusBalance = 9750 };

            // The positional 5,000 is the change, so the amount received is expected as 95,000 +
            // 5,000 = 100,000. The printed bonus balance is the 9,750 set on the customer. The
            // spent and earned amounts appear as signed lines.
            string text = ReceiptFormatter.FormatPaymentReceipt(Paid("NAQD PUL"), PaidItems, 5000, customer: customer, bonusSpent: 5000, bonusEarned: 4750);

            Assert.Contains("To'y Oshi", text);
            Assert.Matches(@"Chegirma:\s+-4,000 so'm", text);
            Assert.Matches(@"Qabul qilindi:\s+100,000 so'm", text);
            Assert.Matches(@"Qaytim \(Sdacha\):\s+5,000 so'm", text);
            Assert.Matches(@"To'lovga ishlatildi:\s+-5,000 so'm", text);
            Assert.Matches(@"Yangi to'plandi:\s+\+4,750 so'm", text);
            Assert.Matches(@"YANGI BONUS BALANSI:\s+9,750 bonus", text);
            // The phone digits are expected regrouped as country code, a two-digit code in
            // parentheses, then groups of 3, 2 and 2 digits.
            Assert.Contains("+998 (90) 123-45-67", text);
        }

        [Fact]
        public void KitchenTicket_WeightInKgNotesAndRowStyles()
        {
            // The default kitchen template uses the bracketed row style. A counted item shows its
            // quantity with a unit word, a weighted item shows kilograms, and notes get a
            // bracketed label.
            var highlight = ReceiptTemplateSettings.CreateDefaultKitchen();
            string big = ReceiptFormatter.FormatKitchenTicket("Stol 4", "Otabek", Order(), 3, 40, "OBTETRO OSHXONA", highlight);
            Assert.Matches(@"To'y Oshi\s+>> 2 dona <<", big);
            Assert.Matches(@"Tandir Qo'zichoq\s+>> 1.25 kg <<", big);
            Assert.Contains("   [IZOH: Qazisi alohida]", big);
            Assert.Matches(@"STOL: Stol 4\s+Mehmon: 3 kishi", big);

            var compact = ReceiptTemplateSettings.CreateDefaultKitchen();
            // COMPACT drops the arrows: a counted item ends its line with x2. The custom
            // NotesPrefix replaces the bracketed note label.
            compact.ItemRowStyle = "COMPACT";
            compact.NotesPrefix = "* ";
            string small = ReceiptFormatter.FormatKitchenTicket("Stol 4", "Otabek", Order(), 3, 40, "OBTETRO OSHXONA", compact);
            Assert.Matches(@"To'y Oshi\s+x2\r?\n", small);
            Assert.Matches(@"Tandir Qo'zichoq\s+1.25 kg\r?\n", small);
            Assert.Contains("   * Qazisi alohida" + Environment.NewLine, small);
            Assert.DoesNotContain("<<", small);

            // A null item list is accepted and prints a placeholder line instead of throwing.
            Assert.Contains("[ Taomlar yo'q ]", ReceiptFormatter.FormatKitchenTicket("Stol 4", "Otabek", null, 1, 40, "OBTETRO OSHXONA", highlight));
        }

        [Fact]
        public void VoidReprintCancellationCashMovementAndSpisaniyeDocuments()
        {
            // The voided quantity is printed negated, as [-2], beside the dish name.
            string voidTicket = ReceiptFormatter.FormatKitchenVoidTicket("Stol 4", "Otabek", "Sherzod", "To'y Oshi", 2, "Mijoz voz kechdi");
            Assert.Contains("!!! TAOM BEKOR QILINDI (VOID) !!!", voidTicket);
            Assert.Matches(@">> To'y Oshi\s+\[-2\]", voidTicket);
            Assert.Matches(@"Ruxsat berdi:\s+Sherzod", voidTicket);
            Assert.Matches(@"Sababi:\s+Mijoz voz kechdi", voidTicket);

            string reprint = ReceiptFormatter.FormatReprintReceipt(Paid("NAQD PUL"), PaidItems);
            Assert.Contains("*** NUSXA / DUBLIKAT ***", reprint);
            Assert.Matches(@"To'lov turi: NAQD PUL\s+Status: To'langan", reprint);
            Assert.Matches(@"JAMI SUMMA:\s+95,000 so'm", reprint);

            // The refund is printed as the negative grand total, and the refund method is the
            // receipt's own payment method.
            string cancel = ReceiptFormatter.FormatCancellationReceipt(Paid("UZCARD / HUMO"), PaidItems, "Xato chek", "Sherzod");
            Assert.Contains("Bekor qilish sababi: Xato chek", cancel);
            Assert.Matches(@"QAYTARILADIGAN SUMMA:\s+-95,000 so'm", cancel);
            Assert.Matches(@"Qaytarish usuli:\s+UZCARD / HUMO", cancel);

            // The movement kind string picks the title. The category line appears only when a
            // category is passed, as the cash-out call without one shows.
            string cashIn = ReceiptFormatter.FormatCashMovementReceipt("Kirim", 200000, "Fond", "Jasur", 7, "💵 Boshlang'ich fond");
            Assert.Contains("KASSA KIRIM ORDERI", cashIn);
            Assert.Matches(@"Toifa:\s+💵 Boshlang'ich fond", cashIn);
            Assert.Matches(@"Summa:\s+200,000 so'm", cashIn);
            string cashOut = ReceiptFormatter.FormatCashMovementReceipt("Chiqim", 50000, "Bozorlik", "Jasur", 7);
            Assert.Contains("KASSA CHIQIM (INKASSATSIYA)", cashOut);
            Assert.DoesNotContain("Toifa:", cashOut);

            // Only the first order line is written off. Its row shows the quantity followed by the
            // line total, 2 x 90,000, not the 45,000 unit price. A null reason prints a default
            // reason line.
            string writeOff = ReceiptFormatter.FormatSpisaniyeReceipt("Stol 4", "Otabek", "Sherzod", 90000, null, Order().Take(1));
            Assert.Contains("HISOBDAN CHIQARISH / ZIYON AKTI", writeOff);
            Assert.Matches(@"To'y Oshi\s+2 x 90,000", writeOff);
            Assert.Matches(@"ZIYON SUMMASI:\s+90,000 so'm", writeOff);
            Assert.Contains("Sababi: Mijoz to'lamay ketdi", writeOff);
        }

        [Fact]
        public void ZReport_ShortageSurplusAndNone()
        {
            // This local helper varies only the counted cash and the difference. Every other
            // figure is passed as given, including the 160,000 expected cash and the 30,000
            // cash-in.
            string Z(decimal declared, decimal diff) => ReceiptFormatter.FormatZReport(7, "Jasur", DateTime.Today, DateTime.Now, 3,
                150000, 60000, 20000, 21000, 230000, 0, 30000, 20000, 160000, 40, "OBTETRO", declared, diff);

            // A declared amount of −1 leaves out the counted-cash block entirely.
            string x = Z(-1, 0);
            Assert.Matches(@"KUTILAYOTGAN NAQD:\s+160,000 so'm", x);
            Assert.Matches(@"Kassaga kirim:\s+\+30,000 so'm", x);
            Assert.DoesNotContain("KASSIR SANAGAN", x);

            // The caller passes the difference itself, here 155,000 − 160,000 = −5,000. Its sign
            // picks the shortage, surplus or exact-match wording.
            string shortage = Z(155000, -5000);
            Assert.Matches(@"KASSIR SANAGAN NAQD:\s+155,000 so'm", shortage);
            Assert.Matches(@"KAMOMAD \(Kam\):\s+-5,000 so'm", shortage);
            Assert.Matches(@"ORTIQCHA MABLAG':\s+\+2,000 so'm", Z(162000, 2000));
            Assert.Matches(@"TAFOVUT:\s+0 so'm \(Mos keldi\)", Z(160000, 0));
        }

        [Fact]
        public void FormatRowCutsALongLeftSide_FormatItemRowWrapsALongName()
        {
            // The left text is cut so the row keeps exactly the given width: 20 − 5 for RIGHT − 2
            // spaces leaves 13 characters.
            string row = ReceiptFormatter.FormatRow("Juda uzun chap tomondagi matn", "RIGHT", 20);
            Assert.Equal(20, row.Length);
            Assert.Equal("Juda uzun cha  RIGHT", row);

            // A short name stays on one 40-character line ending in quantity x price and the line
            // total.
            string shortRow = ReceiptFormatter.FormatItemRow("Osh", 2, 45000, 90000, 40);
            Assert.Equal(40, shortRow.Length);
            Assert.EndsWith("2x45,000 90,000", shortRow);

            // This 45-character name does not fit in 40 columns. The name therefore takes its own
            // line, and the second line spells out 2 x 45,000 = 90,000, right-aligned to the full
            // width.
            string[] wrapped = ReceiptFormatter.FormatItemRow("Qo'y go'shtidan tayyorlangan maxsus to'y oshi", 2, 45000, 90000, 40)
                .Split(Environment.NewLine);
            Assert.Equal("Qo'y go'shtidan tayyorlangan maxsus to'y oshi", wrapped[0]);
            Assert.Equal("2 x 45,000 = 90,000".PadLeft(40), wrapped[1]);
        }

        [Fact]
        public void TemplatePreview_ReflectsTheTemplateSwitches()
        {
            // RenderPreview fills a template with built-in sample data that includes a note and a
            // 1.25 kg item, so each switch can be checked without a real order.
            var kitchen = ReceiptTemplateSettings.CreateDefaultKitchen();
            Assert.Contains("Qazisi alohida", ReceiptTemplateService.RenderPreview(kitchen));
            kitchen.ShowItemNotes = false;
            // A PaperWidth of 58 gives a 32-character first separator line, while the default
            // pre-check below gives 40.
            kitchen.PaperWidth = 58;
            string narrow = ReceiptTemplateService.RenderPreview(kitchen);
            Assert.DoesNotContain("Qazisi alohida", narrow);
            Assert.Equal(new string('=', 32), narrow.Split(Environment.NewLine)[0]);
            Assert.Contains(">> 1.25 kg <<", narrow);

            var precheck = ReceiptTemplateSettings.CreateDefaultPreCheck();
            string full = ReceiptTemplateService.RenderPreview(precheck);
            Assert.Contains("SODIQLIK DASTURI", full);
            Assert.Contains("Wi-Fi: OBTETRO_RESTORAN_WIFI", full);
            Assert.Equal(new string('=', 40), full.Split(Environment.NewLine)[0]);
            precheck.ShowCustomerLoyalty = precheck.ShowWifiInfo = false;
            string plain = ReceiptTemplateService.RenderPreview(precheck);
            Assert.DoesNotContain("SODIQLIK", plain);
            Assert.DoesNotContain("Wi-Fi", plain);
        }
    }
}
