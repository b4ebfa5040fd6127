/*
 * Reads and writes products, restaurant tables and zones in a SQLite database, getting a
 * connection from GetConn for each operation and disposing it before returning. SaveProduct and
 * SaveTable insert when the Id is 0 and update that row otherwise. DeleteTable calls
 * IsTableOccupied first and refuses when the table has active orders or active reservations.
 * GetAllZones merges the Zones table with zone names that appear on tables. DeleteZone moves that
 * zone's tables to the first remaining zone.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using AlteDex.Models;
namespace AlteDex.Services
{
    public static partial class DatabaseService
    {
        /// <summary>
        /// Returns every product, including unavailable ones, sorted by CategoryId and then
        /// SortOrder. IsAvailable is stored as an integer and only 1 reads as true, so a stored 2
        /// would come back false.
        /// </summary>
        public static List<Product> GetAllProducts()
        {
            var list = new List<Product>();
            using (var conn = GetConn())
            using (var cmd = new SQLiteCommand("SELECT * FROM Products ORDER BY CategoryId, SortOrder;", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) list.Add(new Product {
                    Id = r.GetInt32(r.GetOrdinal("Id")), CategoryId = r.GetInt32(r.GetOrdinal("CategoryId")),
                    Name = r.GetString(r.GetOrdinal("Name")), Price = r.GetDecimal(r.GetOrdinal("Price")),
                    Unit = r.GetString(r.GetOrdinal("Unit")), IsAvailable = r.GetInt32(r.GetOrdinal("IsAvailable"))==1 });
            return list;
        }
        /// <summary>
        /// Runs the same query and mapping as GetAllProducts, so both methods return identical
        /// lists.
        /// </summary>
        public static List<Product> GetAllProductsAdmin()
        {
            var list = new List<Product>();
            using (var conn = GetConn())
            using (var cmd = new SQLiteCommand("SELECT * FROM Products ORDER BY CategoryId, SortOrder;", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) list.Add(new Product {
                    Id = r.GetInt32(r.GetOrdinal("Id")), CategoryId = r.GetInt32(r.GetOrdinal("CategoryId")),
                    Name = r.GetString(r.GetOrdinal("Name")), Price = r.GetDecimal(r.GetOrdinal("Price")),
                    Unit = r.GetString(r.GetOrdinal("Unit")), IsAvailable = r.GetInt32(r.GetOrdinal("IsAvailable"))==1 });
            return list;
        }
        public static void SaveProduct(Product p)
        {
            using (var conn = GetConn())
            {
                // The new SortOrder is one more than the highest SortOrder across all products,
                // not within the category. With a highest value of 7 the new row gets 8, and on an
                // empty table COALESCE gives 0+1=1. The update branch leaves SortOrder unchanged.
                if (p.Id == 0)
                    using (var cmd = new SQLiteCommand("INSERT INTO Products (CategoryId,Name,Price,Unit,IsAvailable,SortOrder) VALUES (@ci,@n,@pr,@u,@av,(SELECT COALESCE(MAX(SortOrder),0)+1 FROM Products));", conn))
                    { cmd.Parameters.AddWithValue("@ci",p.CategoryId); cmd.Parameters.AddWithValue("@n",p.Name); cmd.Parameters.AddWithValue("@pr",p.Price); cmd.Parameters.AddWithValue("@u",p.Unit); cmd.Parameters.AddWithValue("@av",p.IsAvailable?1:0); cmd.ExecuteNonQuery(); }
                else
                    using (var cmd = new SQLiteCommand("UPDATE Products SET CategoryId=@ci,Name=@n,Price=@pr,Unit=@u,IsAvailable=@av WHERE Id=@id;", conn))
                    { cmd.Parameters.AddWithValue("@ci",p.CategoryId); cmd.Parameters.AddWithValue("@n",p.Name); cmd.Parameters.AddWithValue("@pr",p.Price); cmd.Parameters.AddWithValue("@u",p.Unit); cmd.Parameters.AddWithValue("@av",p.IsAvailable?1:0); cmd.Parameters.AddWithValue("@id",p.Id); cmd.ExecuteNonQuery(); }
            }
        }
        /// <summary>
        /// Deletes with no dependency check. An unknown id affects zero rows and raises no error.
        /// </summary>
        public static void DeleteProduct(int id) { using (var conn=GetConn()) using(var cmd=new SQLiteCommand("DELETE FROM Products WHERE Id=@id;",conn)){cmd.Parameters.AddWithValue("@id",id);cmd.ExecuteNonQuery();} }

        public static void ToggleProductAvailability(int productId, bool isAvailable)
        {
            using (var conn = GetConn())
            using (var cmd = new SQLiteCommand("UPDATE Products SET IsAvailable=@av WHERE Id=@id;", conn))
            {
                // Stored as 1/0 to match the ==1 test used when products are read back.
                cmd.Parameters.AddWithValue("@av", isAvailable ? 1 : 0);
                cmd.Parameters.AddWithValue("@id", productId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Status is never read from the database, so every table comes back as Free. Number is
        /// text, so the sort is lexical: "10" comes before "2" within a zone.
        /// </summary>
        public static List<RestaurantTable> GetAllTables()
        {
            var list = new List<RestaurantTable>();
            using (var conn=GetConn())
            using (var cmd=new SQLiteCommand("SELECT * FROM Tables ORDER BY Zone, Number;",conn))
            using (var r=cmd.ExecuteReader())
                while (r.Read()) list.Add(new RestaurantTable {
                    Id=r.GetInt32(r.GetOrdinal("Id")), Number=r.GetString(r.GetOrdinal("Number")),
                    Zone=r.GetString(r.GetOrdinal("Zone")), Capacity=r.GetInt32(r.GetOrdinal("Capacity")),
                    Status=TableStatus.Free });
            return list;
        }
        public static void SaveTable(RestaurantTable t)
        {
            using (var conn=GetConn())
            {
                // This method does no duplicate check. TableNumberExists runs that query
                // separately.
                if (t.Id==0) using (var cmd=new SQLiteCommand("INSERT INTO Tables (Number,Zone,Capacity) VALUES (@n,@z,@c);",conn))
                    { cmd.Parameters.AddWithValue("@n",t.Number); cmd.Parameters.AddWithValue("@z",t.Zone); cmd.Parameters.AddWithValue("@c",t.Capacity); cmd.ExecuteNonQuery(); }
                else using (var cmd=new SQLiteCommand("UPDATE Tables SET Number=@n,Zone=@z,Capacity=@c WHERE Id=@id;",conn))
                    { cmd.Parameters.AddWithValue("@n",t.Number); cmd.Parameters.AddWithValue("@z",t.Zone); cmd.Parameters.AddWithValue("@c",t.Capacity); cmd.Parameters.AddWithValue("@id",t.Id); cmd.ExecuteNonQuery(); }
            }
        }
        // Table cannot be deleted while occupied or reserved
        public static bool IsTableOccupied(int tableId)
        {
            using (var conn = GetConn())
            {
                // Any ActiveOrders row blocks the table. Returning early skips the reservation
                // query. COUNT(*) comes back as a 64-bit value, hence Convert.ToInt64.
                using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM ActiveOrders WHERE TableId = @id;", conn))
                { cmd.Parameters.AddWithValue("@id", tableId); if (Convert.ToInt64(cmd.ExecuteScalar()) > 0) return true; }
                // Only reservations whose Status is exactly 'Active' count. Other statuses do not
                // block deletion.
                using (var cmd2 = new SQLiteCommand("SELECT COUNT(*) FROM TableReservations WHERE TableId = @id AND Status = 'Active';", conn))
                { cmd2.Parameters.AddWithValue("@id", tableId); if (Convert.ToInt64(cmd2.ExecuteScalar()) > 0) return true; }
            }
            return false;
        }

        // Duplicate table: same Zone + same Number (comparison is trim + case-insensitive).
        // excludeId: pass 0 for new table, or current table Id when editing to allow saving unchanged data.
        public static bool TableNumberExists(string number, string zone, int excludeId)
        {
            using (var conn = GetConn())
            using (var cmd = new SQLiteCommand(
                @"SELECT COUNT(*) FROM Tables WHERE LOWER(Number) = LOWER(@n) AND LOWER(Zone) = LOWER(@z) AND Id != @ex;", conn))
            {
                // Null becomes an empty string and only the arguments are trimmed. A stored Number
                // of " A1" is not trimmed in SQL, so it would not match "A1". SQLite's built-in
                // LOWER folds only ASCII letters.
                cmd.Parameters.AddWithValue("@n",  (number ?? "").Trim());
                cmd.Parameters.AddWithValue("@z",  (zone   ?? "").Trim());
                // When table 5 is edited without changes, its own row is excluded, the count is 0
                // and the result is false.
                cmd.Parameters.AddWithValue("@ex", excludeId);
                long count = Convert.ToInt64(cmd.ExecuteScalar());
                return count > 0;
            }
        }

        // Returns false if table is occupied or reserved — deletion is refused.
        public static bool DeleteTable(int id)
        {
            // Returns false without deleting. Otherwise the result is true even if no row had that
            // id.
            if (IsTableOccupied(id)) return false;
            using (var conn=GetConn()) using(var cmd=new SQLiteCommand("DELETE FROM Tables WHERE Id=@id;",conn)){cmd.Parameters.AddWithValue("@id",id);cmd.ExecuteNonQuery();}
            return true;
        }
        public static List<string> GetAllZones()
        {
            // Zones come first in SortOrder order, then table zones not already listed are added
            // alphabetically. List.Contains is case-sensitive, so "Patio" from Zones and "patio"
            // from Tables both appear.
            var list = new List<string>();
            using (var conn=GetConn()) using(var cmd=new SQLiteCommand("SELECT Name FROM Zones ORDER BY SortOrder;",conn))
            using(var r=cmd.ExecuteReader()) while(r.Read()) list.Add(r.GetString(0));
            // fallback — also pick up zones used in tables but missing from Zones table
            using (var conn=GetConn()) using(var cmd=new SQLiteCommand("SELECT DISTINCT Zone FROM Tables ORDER BY Zone;",conn))
            using(var r=cmd.ExecuteReader()) while(r.Read()){string z=r.GetString(0);if(!list.Contains(z))list.Add(z);}
            return list;
        }
        public static void SaveZone(string name)
        {
            // New zones get SortOrder max+1, or 1 when Zones is empty. OR IGNORE turns a
            // constraint violation, such as a duplicate name under a unique index, into a silent
            // no-op.
            using (var conn=GetConn()) using(var cmd=new SQLiteCommand("INSERT OR IGNORE INTO Zones (Name,SortOrder) VALUES (@n,(SELECT COALESCE(MAX(SortOrder),0)+1 FROM Zones));",conn))
                { cmd.Parameters.AddWithValue("@n",name); cmd.ExecuteNonQuery(); }
        }
        public static void DeleteZone(string name)
        {
            using (var conn=GetConn())
            {
                // The zone is deleted before tables are moved, so the subquery cannot pick the
                // deleted zone itself. With Bar(1) and Terrace(2), deleting Bar moves its tables
                // to Terrace. Deleting the last zone leaves tables unchanged through COALESCE, and
                // GetAllZones still lists that name from Tables.
                using(var cmd=new SQLiteCommand("DELETE FROM Zones WHERE Name=@n;",conn)){cmd.Parameters.AddWithValue("@n",name);cmd.ExecuteNonQuery();}
                // move tables in that zone to first remaining zone (none left: they keep their zone)
                using(var cmd=new SQLiteCommand("UPDATE Tables SET Zone=COALESCE((SELECT Name FROM Zones ORDER BY SortOrder LIMIT 1),Zone) WHERE Zone=@n;",conn)){cmd.Parameters.AddWithValue("@n",name);cmd.ExecuteNonQuery();}
            }
        }
    }
}
