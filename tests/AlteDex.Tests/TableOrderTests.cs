using System.Collections.Generic;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class TableOrderTests
    {
        private static RestaurantTable FreshTable(string number)
        {
            var tables = DatabaseService.GetAllTables();
            DatabaseService.LoadActiveTableOrders(tables);
            return tables.First(t => t.Number == number);
        }

        [Fact]
        public void SaveActiveTableOrder_ComesBackTheSameAfterRestart()
        {
            DatabaseService.SaveProduct(new Product { CategoryId = 2, Name = "Tandir Qo'zichoq (kg)", Price = 160000, Unit = "kg", IsAvailable = true });
            var lamb = DatabaseService.GetAllProducts().First(p => p.Name == "Tandir Qo'zichoq (kg)");
            var osh = DatabaseService.GetAllProducts().First(p => p.Name == "To'y Oshi (Choyxona)");

            var table = DatabaseService.GetAllTables().First(t => t.Number == "Stol 2");
            table.Status = TableStatus.Occupied;
            table.WaiterName = "Otabek Nurmatov";
            table.GuestCount = 3;
            table.CartItems = new List<OrderItem>
            {
                new OrderItem { Product = lamb, WeightKg = 1.25m },
                new OrderItem { Product = osh, Quantity = 2, ModifierExtraPrice = 5000, Notes = "Piyozsiz", IsSentToKitchen = true }
            };
            table.TotalAmount = 300000;
            DatabaseService.SaveActiveTableOrder(table);

            var loaded = FreshTable("Stol 2");
            Assert.Equal(TableStatus.Occupied, loaded.Status);
            Assert.Equal("Otabek Nurmatov", loaded.WaiterName);
            Assert.Equal(3, loaded.GuestCount);
            Assert.Equal(1.25m, loaded.CartItems[0].WeightKg);
            Assert.Equal(200000m, loaded.CartItems[0].Total);
            var second = loaded.CartItems[1];
            Assert.Equal(2, second.Quantity);
            Assert.Equal(50000m, second.Price);
            Assert.Equal("Piyozsiz", second.Notes);
            Assert.True(second.IsSentToKitchen);
            Assert.False(loaded.CartItems[0].IsSentToKitchen);

            DatabaseService.ClearActiveTableOrder(loaded.Id);
        }

        [Fact]
        public void SaveActiveTableOrder_FreeTableOrEmptyCartLeavesNoOrder()
        {
            var osh = DatabaseService.GetAllProducts().First();
            var table = DatabaseService.GetAllTables().First(t => t.Number == "Stol 3");
            table.Status = TableStatus.Occupied;
            table.CartItems = new List<OrderItem> { new OrderItem { Product = osh } };
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Single(FreshTable("Stol 3").CartItems);

            table.Status = TableStatus.Free;
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Equal(TableStatus.Free, FreshTable("Stol 3").Status);
            Assert.Empty(FreshTable("Stol 3").CartItems);

            table.Status = TableStatus.Occupied;
            DatabaseService.SaveActiveTableOrder(table);
            table.CartItems.Clear();
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Empty(FreshTable("Stol 3").CartItems);
        }
    }
}
