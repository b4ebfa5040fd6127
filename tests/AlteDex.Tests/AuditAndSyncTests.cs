/*
 * Exercises DatabaseService's audit log and sync queue on the shared test database, then checks
 * how SyncProductsFromServer merges a JSON product list into the menu. The audit test writes two
 * events and reads them back with and without an action filter. The sync tests enqueue events,
 * mark them completed or failed, and run a raw SQLite count to tell a row that is no longer
 * pending from a row that has been deleted. Unique event types and product names let each test
 * pick out its own rows among those other tests leave behind.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Newtonsoft.Json;
using Xunit;

namespace AlteDex.Tests
{
    public class AuditAndSyncTests
    {
        [Fact]
        public void AuditLog_WithAndWithoutActionFilter()
        {
            DatabaseService.LogSecurityEvent("Test Kassir", "Kassir", "TEST_AUDIT_A", "Stol 5", "Tafsilot", "Sabab", "Sherzod Olimov");
            // This event passes null for table, reason and authorizer; the assertion below shows
            // that a null table number is read back as "-".
            DatabaseService.LogSecurityEvent("Test Kassir", "Kassir", "TEST_AUDIT_B", null, "Boshqa", null, null);

            var a = Assert.Single(DatabaseService.GetAuditLogs("TEST_AUDIT_A"));
            Assert.Equal(("Test Kassir", "Stol 5", "Tafsilot", "Sabab", "Sherzod Olimov"), (a.EmployeeName, a.TableNumber, a.Details, a.Reason, a.AuthorizedBy));
            Assert.Equal("-", Assert.Single(DatabaseService.GetAuditLogs("TEST_AUDIT_B")).TableNumber);

            var all = DatabaseService.GetAuditLogs();
            // Unfiltered logs come newest first, so B, written last, leads the list.
            Assert.Equal(new[] { "TEST_AUDIT_B", "TEST_AUDIT_A" }, all.Take(2).Select(l => l.ActionType));
            // Passing "ALL" as the filter returns the same rows in the same order as passing no
            // filter.
            Assert.Equal(all.Select(l => l.Id), DatabaseService.GetAuditLogs("ALL").Select(l => l.Id));
        }

        /// <summary>
        /// Finds the single pending event of a type, with a limit of 100000 so that rows beyond the
        /// first few are still seen; the lookup gives null once the event has left the pending list
        /// and throws if two pending events share the type.
        /// </summary>
        private static SyncQueueItem Pending(string eventType) =>
            DatabaseService.GetPendingSyncEvents(100000).SingleOrDefault(e => e.EventType == eventType);

        /// <summary>
        /// Counts rows with this Id directly in the SyncQueue table, outside the service, so a test
        /// can check whether the row still exists at all.
        /// </summary>
        private static long SyncRows(int id)
        {
            using var conn = new SQLiteConnection($"Data Source={DatabaseService.GetDatabasePath()};Version=3;");
            conn.Open();
            using var cmd = new SQLiteCommand("SELECT COUNT(*) FROM SyncQueue WHERE Id=@id;", conn);
            cmd.Parameters.AddWithValue("@id", id);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        [Fact]
        public void SyncQueue_EnqueueCompleteAndCleanup()
        {
            int before = DatabaseService.GetPendingSyncCount();
            DatabaseService.EnqueueSyncEvent("TestSyncDone", "{\"a\":1}");
            Assert.Equal(before + 1, DatabaseService.GetPendingSyncCount());

            var item = Pending("TestSyncDone");
            Assert.Equal("{\"a\":1}", item.PayloadJson);
            // A newly enqueued event carries the current tenant's id and starts in the Pending
            // status.
            Assert.Equal(TenantContext.Current.TenantId, item.TenantId);
            Assert.Equal("Pending", item.Status);

            DatabaseService.MarkSyncEventComplete(item.Id);
            Assert.Null(Pending("TestSyncDone"));
            Assert.Equal(before, DatabaseService.GetPendingSyncCount());

            // A 7-day window keeps this just-completed event, so its row remains; a window of -1
            // removes it, as the next assertion shows.
            DatabaseService.CleanupOldSyncedEvents(7);
            Assert.Equal(1, SyncRows(item.Id));
            DatabaseService.CleanupOldSyncedEvents(-1);
            Assert.Equal(0, SyncRows(item.Id));
        }

        [Fact]
        public void SyncQueue_FailedAfterTheRetriesRunOut()
        {
            DatabaseService.EnqueueSyncEvent("TestSyncFail", "{}");
            int id = Pending("TestSyncFail").Id;

            // Five failures leave the event pending with RetryCount 5; the sixth takes it off the
            // pending list while its row stays in the table.
            for (int i = 0; i < 5; i++) DatabaseService.MarkSyncEventFailed(id, "timeout");
            Assert.Equal(5, Pending("TestSyncFail").RetryCount);

            DatabaseService.MarkSyncEventFailed(id, "timeout");
            Assert.Null(Pending("TestSyncFail"));
            Assert.Equal(1, SyncRows(id));
        }

        [Fact]
        public void SyncProductsFromServer_InsertsNewAndUpdatesExistingByNameAnyCase()
        {
            // Seeds an unavailable product whose name the server list repeats in upper case, so
            // the sync has to match names ignoring case.
            DatabaseService.SaveProduct(new Product { CategoryId = 2, Name = "Test Server Norin", Price = 38000, Unit = "pors", IsAvailable = false });
            // Three entries: a new product with its price given as a string and an empty
            // vat_percent, an upper-case update of the seeded product, and an entry with an empty
            // name that is skipped; that is why two rows are synced.
            string json = @"[
                { ""name"": ""Test Server Lag'mon"", ""category_name"": ""Test Server Toifa"", ""price"": ""41000"", ""unit"": ""pors"", ""is_available"": true, ""vat_percent"": """" },
                { ""name"": ""TEST SERVER NORIN"", ""category_name"": ""Issiq taomlar"", ""price"": 52000, ""unit"": ""kosa"" },
                { ""name"": """" }
            ]";

            int synced = DatabaseService.SyncProductsFromServer(JsonConvert.DeserializeObject<dynamic>(json));

            Assert.Equal(2, synced);
            // The first entry's unknown category name has been created as a new category.
            var cat = DatabaseService.GetAllCategories().Single(c => c.Name == "Test Server Toifa");
            var products = DatabaseService.GetAllProducts();
            var added = products.Single(p => p.Name == "Test Server Lag'mon");
            Assert.Equal((cat.Id, 41000m, true), (added.CategoryId, added.Price, added.IsAvailable));
            using (var conn = new SQLiteConnection($"Data Source={DatabaseService.GetDatabasePath()};Version=3;"))
            {
                conn.Open();
                using var cmd = new SQLiteCommand("SELECT VatPercent FROM Products WHERE Id=@id;", conn);
                cmd.Parameters.AddWithValue("@id", added.Id);
                Assert.Equal(12.0, Convert.ToDouble(cmd.ExecuteScalar())); // o'qilmagan QQS standart 12% ni o'zgartirmaydi
            }
            var updated = products.Single(p => p.Name == "Test Server Norin");
            // The entry had no is_available field, yet the product that was seeded unavailable is
            // now available, and its price and unit were overwritten.
            Assert.Equal((2, 52000m, "kosa", true), (updated.CategoryId, updated.Price, updated.Unit, updated.IsAvailable));

            // Removes the products and the category this test created.
            DatabaseService.DeleteProduct(added.Id);
            DatabaseService.DeleteProduct(updated.Id);
            DatabaseService.DeleteCategory(cat.Id);
        }
    }
}
