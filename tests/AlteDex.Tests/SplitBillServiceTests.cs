using System.Collections.Generic;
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
            Assert.Equal(200000m, target[0].Total);
        }
    }
}
