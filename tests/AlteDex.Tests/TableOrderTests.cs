/*
 * Covers the persistence of tables, their open orders, zones and reservations in the shared test
 * database. A table order saved from one RestaurantTable object is checked by reloading every
 * table and its order from scratch through FreshTable, which stands in for a restart. Other tests
 * check several rules. Freeing a table or emptying its cart removes the stored order, and
 * table-number clashes are detected. A table with an open order or an active reservation cannot be
 * deleted, deleting zones reassigns their tables, and a completed reservation drops out of the
 * active lists. Several tests remove what they add so later tests find the seeded layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class TableOrderTests
    {
        /// <summary>
        /// Reads all tables and attaches their active orders anew, so assertions see only what was
        /// stored, not the in-memory object that was saved.
        /// </summary>
        private static RestaurantTable FreshTable(string number)
        {
            var tables = DatabaseService.GetAllTables();
            DatabaseService.LoadActiveTableOrders(tables);
            return tables.First(t => t.Number == number);
        }

        [Fact]
        public void SaveActiveTableOrder_ComesBackTheSameAfterRestart()
        {
            // A weighed product is added here and deleted at the end, so it exists only for this
            // test.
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
            // TotalAmount is set but not asserted after reloading. The checks below cover status,
            // waiter, guest count and each line.
            table.TotalAmount = 300000;
            DatabaseService.SaveActiveTableOrder(table);

            var loaded = FreshTable("Stol 2");
            Assert.Equal(TableStatus.Occupied, loaded.Status);
            Assert.Equal("Otabek Nurmatov", loaded.WaiterName);
            Assert.Equal(3, loaded.GuestCount);
            Assert.Equal(1.25m, loaded.CartItems[0].WeightKg);
            // The weight is restored exactly, so the total comes back as 1.25 × 160000 = 200000.
            Assert.Equal(200000m, loaded.CartItems[0].Total);
            var second = loaded.CartItems[1];
            Assert.Equal(2, second.Quantity);
            Assert.Equal(50000m, second.Price);
            Assert.Equal("Piyozsiz", second.Notes);
            // Quantity, price, notes and the per-line kitchen flag all survive the round trip.
            // Only this line was marked as sent.
            Assert.True(second.IsSentToKitchen);
            Assert.False(loaded.CartItems[0].IsSentToKitchen);

            // Cleanup leaves Stol 2 with no stored order and removes the extra product.
            DatabaseService.ClearActiveTableOrder(loaded.Id);
            DatabaseService.DeleteProduct(lamb.Id);
        }

        [Fact]
        public void SaveActiveTableOrder_FreeTableOrEmptyCartLeavesNoOrder()
        {
            var osh = DatabaseService.GetAllProducts().First();
            var table = DatabaseService.GetAllTables().First(t => t.Number == "Stol 3");
            table.Status = TableStatus.Occupied;
            // A default OrderItem holding only a product is enough to make the cart non-empty.
            table.CartItems = new List<OrderItem> { new OrderItem { Product = osh } };
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Single(FreshTable("Stol 3").CartItems);

            table.Status = TableStatus.Free;
            // Saving a table marked Free leaves no stored order, even though its CartItems still
            // hold the line.
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Equal(TableStatus.Free, FreshTable("Stol 3").Status);
            Assert.Empty(FreshTable("Stol 3").CartItems);

            table.Status = TableStatus.Occupied;
            DatabaseService.SaveActiveTableOrder(table);
            table.CartItems.Clear();
            // For an occupied table, saving an emptied cart also clears what the previous save
            // stored.
            DatabaseService.SaveActiveTableOrder(table);
            Assert.Empty(FreshTable("Stol 3").CartItems);
        }

        [Fact]
        public void Table_SaveNumberExistsAndDeleteRefusedWhileOrderOrReservationIsOpen()
        {
            DatabaseService.SaveTable(new RestaurantTable { Number = "Test Stol", Zone = "Terassa", Capacity = 4 });
            var table = DatabaseService.GetAllTables().Single(t => t.Number == "Test Stol");
            // Number matching ignores case and surrounding spaces, and the zone ignores case. The
            // third argument 0 excludes no table.
            Assert.True(DatabaseService.TableNumberExists(" test stol ", "TERASSA", 0));
            // Passing the table's own Id excludes it, so saving that same table again does not
            // clash with itself.
            Assert.False(DatabaseService.TableNumberExists("Test Stol", "Terassa", table.Id));
            // The same number in another zone is not a clash.
            Assert.False(DatabaseService.TableNumberExists("Test Stol", "Asosiy Zal", 0));

            table.Status = TableStatus.Occupied;
            table.CartItems = new List<OrderItem> { new OrderItem { Product = DatabaseService.GetAllProducts().First() } };
            DatabaseService.SaveActiveTableOrder(table);
            // Deletion is refused while an active order exists, and the table stays.
            Assert.False(DatabaseService.DeleteTable(table.Id));
            DatabaseService.ClearActiveTableOrder(table.Id);

            DatabaseService.SaveReservation(new TableReservation { TableId = table.Id, TableNumber = table.Number, GuestName = "Test Mehmon" });
            // An active reservation also blocks deletion. Setting it to "Cancelled" below lifts
            // the block.
            Assert.False(DatabaseService.DeleteTable(table.Id));
            DatabaseService.UpdateReservationStatus(DatabaseService.GetReservationForTable(table.Id).Id, "Cancelled");

            Assert.True(DatabaseService.DeleteTable(table.Id));
            Assert.DoesNotContain(DatabaseService.GetAllTables(), t => t.Id == table.Id);
        }

        [Fact]
        public void DeleteZone_MovesItsTablesToTheFirstRemainingZoneOrKeepsTheLastZone()
        {
            DatabaseService.SaveZone("Test Zona");
            DatabaseService.SaveTable(new RestaurantTable { Number = "Test Zona Stoli", Zone = "Test Zona", Capacity = 2 });

            // The zone's table is expected to move to "Asosiy Zal", the first remaining zone.
            DatabaseService.DeleteZone("Test Zona");

            Assert.DoesNotContain("Test Zona", DatabaseService.GetAllZones());
            var table = DatabaseService.GetAllTables().Single(t => t.Number == "Test Zona Stoli");
            Assert.Equal("Asosiy Zal", table.Zone);

            // Oxirgi zona o'chirilsa, stollar o'z zonasida qoladi
            var zones = DatabaseService.GetAllZones();
            var tables = DatabaseService.GetAllTables();
            DatabaseService.SaveZone("Test Zona");
            table.Zone = "Test Zona";
            DatabaseService.SaveTable(table);
            try
            {
                // Deleting every other zone leaves "Test Zona" as the only one. Deleting that too
                // must leave the table's zone unchanged.
                foreach (var z in zones) DatabaseService.DeleteZone(z);
                DatabaseService.DeleteZone("Test Zona");
                Assert.Equal("Test Zona", DatabaseService.GetAllTables().Single(t => t.Id == table.Id).Zone);
            }
            finally
            {
                // Restores the zones and tables captured before the loop, then removes the test
                // table, so later tests see the seeded layout.
                foreach (var z in zones) DatabaseService.SaveZone(z);
                foreach (var t in tables) DatabaseService.SaveTable(t);
                DatabaseService.DeleteTable(table.Id);
            }
        }

        [Fact]
        public void Reservation_SaveFindAndCompleteTakesItOutOfTheActiveList()
        {
            var table = DatabaseService.GetAllTables().First(t => t.Number == "VIP Buxoro");
            // Tomorrow at 19:00 puts the booking in the future. The exact time is then compared
            // after the round trip.
            var when = DateTime.Today.AddDays(1).AddHours(19);
            DatabaseService.SaveReservation(new TableReservation
            {
                TableId = table.Id, TableNumber = table.Number, GuestName = "Test Bron", Phone = "+998901112233",
                GuestCount = 6, ReservedFor = when, DepositAmount = 100000, Notes = "Tug'ilgan kun", CreatedBy = "Jasur Toshev"
            });

            var res = DatabaseService.GetReservationForTable(table.Id);
            Assert.Equal("Test Bron", res.GuestName);
            Assert.Equal(6, res.GuestCount);
            Assert.Equal(when, res.ReservedFor);
            Assert.Equal(100000m, res.DepositAmount);
            Assert.Contains(DatabaseService.GetActiveReservations(), r => r.Id == res.Id);

            // A "Completed" status removes the booking from both the active list and the per-table
            // lookup.
            DatabaseService.UpdateReservationStatus(res.Id, "Completed");
            Assert.DoesNotContain(DatabaseService.GetActiveReservations(), r => r.Id == res.Id);
            Assert.Null(DatabaseService.GetReservationForTable(table.Id));
        }
    }
}
