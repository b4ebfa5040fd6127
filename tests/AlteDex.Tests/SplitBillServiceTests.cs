/*
 * Checks SplitBillService, which moves lines between two in-memory order lists and prints a
 * pre-check for one part of a split bill; no database is touched. The MoveItem tests trace how
 * quantities shift between the lists. They show when a moved line merges into an existing target
 * line and when it stays separate: weighed lines, differing notes, or a target line already sent
 * to the kitchen. They also show which calls are refused without changing either list.
 */
using System.Collections.Generic;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class SplitBillServiceTests
    {
        private static readonly Product Qozichoq = new Product { Id = 501, Name = "Tandir Qo'zichoq", Unit = "kg", Price = 160000 };

        [Fact]
        public void MoveItem_WeightLineKeepsItsWeightAndTotal()
        {
            var weighed = new OrderItem { Product = Qozichoq, WeightKg = 1.25m };
            var source = new List<OrderItem> { weighed };
            var target = new List<OrderItem>();

            Assert.True(SplitBillService.MoveItem(source, target, weighed, 1));

            Assert.Empty(source);
            Assert.Equal(1.25m, target[0].WeightKg);
            // The total is weight times price: 1.25 × 160000 = 200000.
            Assert.Equal(200000m, target[0].Total);

            // Ikkinchi vaznli qator birlashtirilmaydi: o'z og'irligi bilan alohida qator bo'ladi
            var second = new OrderItem { Product = Qozichoq, WeightKg = 0.8m };
            source.Add(second);
            // Weighed lines are appended, not merged, so the target keeps two lines and the
            // subtotal is 200000 + 0.8 × 160000 = 328000.
            Assert.True(SplitBillService.MoveItem(source, target, second, 1));
            Assert.Equal(new[] { 1.25m, 0.8m }, target.Select(i => i.WeightKg));
            Assert.Equal(328000m, SplitBillService.CalculateSubtotal(target));
        }

        private static readonly Product Osh = new Product { Id = 1, Name = "To'y Oshi", Unit = "pors", Price = 45000 };

        [Fact]
        public void MoveItem_MovesOneMergesIntoMatchingLineAndRemovesEmptiedLine()
        {
            var three = new OrderItem { Product = Osh, Quantity = 3 };
            var withNote = new OrderItem { Product = Osh, Quantity = 1, Notes = "Piyozsiz" };
            var source = new List<OrderItem> { three, withNote };
            var target = new List<OrderItem>();

            // Moving one of three splits the line: 2 stay in the source, and a new line of 1 goes
            // to the target.
            Assert.True(SplitBillService.MoveItem(source, target, three, 1));
            Assert.Equal(2, three.Quantity);
            Assert.Equal(1, Assert.Single(target).Quantity);

            // Asking for 5 when only 2 remain moves the 2 that are left. They merge into the
            // matching target line (1 + 2 = 3), and the emptied source line is dropped.
            Assert.True(SplitBillService.MoveItem(source, target, three, 5));
            Assert.Equal(3, Assert.Single(target).Quantity);
            Assert.DoesNotContain(three, source);

            // A different Notes value blocks merging, so this becomes a second target line.
            Assert.True(SplitBillService.MoveItem(source, target, withNote, 1));
            Assert.Equal(2, target.Count);
            Assert.Equal("Piyozsiz", target[1].Notes);
            Assert.Empty(source);

            // Oshxonaga yuborilmagan qator yuborilgan qatorga qo'shilmaydi: alohida qator bo'lib, yuborilmagan qoladi
            target[0].IsSentToKitchen = true;
            var unsent = new OrderItem { Product = Osh, Quantity = 1, GuestNumber = 2 };
            source.Add(unsent);
            // The sent line keeps quantity 3. The moved unsent unit becomes its own line and keeps
            // GuestNumber 2.
            Assert.True(SplitBillService.MoveItem(source, target, unsent, 1));
            Assert.Equal(3, target[0].Quantity);
            Assert.Equal((1, false, 2), (target[2].Quantity, target[2].IsSentToKitchen, target[2].GuestNumber));
        }

        [Fact]
        public void MoveItem_RefusesAnItemNotInTheSourceOrNothingToMove()
        {
            var item = new OrderItem { Product = Osh, Quantity = 2 };
            var source = new List<OrderItem> { item };
            var target = new List<OrderItem>();

            // Membership is by reference, so a fresh OrderItem with the same product is not in the
            // source and is refused. A zero quantity is refused too, and neither call changes the
            // lists.
            Assert.False(SplitBillService.MoveItem(source, target, new OrderItem { Product = Osh }, 1));
            Assert.False(SplitBillService.MoveItem(source, target, item, 0));
            Assert.Empty(target);
            Assert.Equal(2, item.Quantity);
        }

        [Fact]
        public void FormatSplitPreCheck_ShowsPartFeeAndPayable()
        {
            var items = new List<OrderItem> { new OrderItem { Product = Osh, Quantity = 2, Notes = "Qazisi alohida" } };

            // This is part 2 of 3, with 2 × 45000 = 90000 of items. The fee is passed in as 9000,
            // which is 10% of that. The payable line still reads 90,000, and a -9,000 line is also
            // expected in the text.
            string text = SplitBillService.FormatSplitPreCheck("Stol 4", "Otabek Nurmatov", 2, 3, items, 0.10m, 9000);

            Assert.Contains("BO'LINGAN PRE-CHEK (2/3)", text);
            Assert.Contains("Xizmat haqi (10%):", text);
            // Thousands appear with comma separators because TestDatabase switches the process to
            // the invariant culture.
            Assert.Contains("9,000 so'm", text.Split('\n').Single(l => l.StartsWith("Xizmat haqi")));
            Assert.Contains("-9,000 so'm", text);
            Assert.Matches(@"TO'LANADIGAN SUMMA:\s+90,000 SO'M", text);
            Assert.Contains("Qazisi alohida", text);

            // A null waiter name and a null item list are accepted and yield a payable of 0.
            Assert.Matches(@"TO'LANADIGAN SUMMA:\s+0 SO'M", SplitBillService.FormatSplitPreCheck("Stol 4", null, 1, 2, null, 0.10m, 0));
        }
    }
}
