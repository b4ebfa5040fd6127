/*
 * Imports product records from the server into the local SQLite Categories and Products tables in
 * a single transaction. SyncProductsFromServer first loads every category name into an in-memory
 * map. For each item it then resolves or creates a category, fills price, unit, availability and
 * fiscal fields from the item or from FiscalService defaults, and updates the product with the
 * same name or inserts a new one. Any exception rolls back the whole batch and is rethrown, so
 * either all items persist or none do.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace AlteDex.Services
{
    public static partial class DatabaseService
    {
        // Serverdan kelgan Array ni OBTETRO SQLite jadvallariga yozadi.
        public static int SyncProductsFromServer(dynamic serverItems)
        {
            // A null input returns 0 without opening a connection.
            if (serverItems == null) return 0;

            // Counts every item written, whether updated or inserted; items skipped for having no
            // name are not counted.
            int added = 0;
            // Every command below shares this connection and transaction, so each lookup sees rows
            // written earlier in the same run.
            using (var conn = GetConn())
            using (var tx = conn.BeginTransaction())
            {
                try
                {
                    // Kategoriyalar lug'ati
                    var catMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    // The map ignores case, so "Drinks" and "drinks" resolve to one id; if the
                    // table holds such variants, the row read last wins.
                    using (var cmdCat = new SQLiteCommand("SELECT Id, Name FROM Categories;", conn, tx))
                    using (var r = cmdCat.ExecuteReader())
                        while (r.Read())
                            catMap[r.GetString(1)] = r.GetInt32(0);

                    foreach (var item in serverItems)
                    {
                        string name = (string)item.name;
                        // Items without a name are skipped because the name is the only key used
                        // to find an existing product.
                        if (string.IsNullOrEmpty(name)) continue;

                        // Kategoriya
                        string catName = (string)item.category_name ?? "Asosiy taomlar";
                        // Covers both a missing field and an empty string, so every product gets a
                        // named category.
                        if (string.IsNullOrEmpty(catName)) catName = "Asosiy taomlar";

                        int catId = 1;
                        if (catMap.ContainsKey(catName)) catId = catMap[catName];
                        else
                        {
                            // The new category takes the next SortOrder after the current maximum
                            // (1 when the table is empty), and returns its id through
                            // last_insert_rowid in the same command. Caching that id in catMap
                            // lets later items with this category reuse it instead of inserting a
                            // duplicate.
                            using (var cmdInsCat = new SQLiteCommand(
                                "INSERT INTO Categories (Name, Color, PrinterId, SortOrder) VALUES (@n, '#00A9AB', 0, (SELECT COALESCE(MAX(SortOrder),0)+1 FROM Categories)); SELECT last_insert_rowid();",
                                conn, tx))
                            {
                                cmdInsCat.Parameters.AddWithValue("@n", catName);
                                catId = Convert.ToInt32(cmdInsCat.ExecuteScalar());
                                catMap[catName] = catId;
                            }
                        }

                        decimal price = 0;
                        // When the text does not parse, TryParse sets price to 0, so "abc" stores
                        // 0; parsing follows the current culture.
                        if (item.price != null) decimal.TryParse(item.price.ToString(), out price);

                        string unit = (string)item.unit ?? "dona";
                        bool isAvail = item.is_available != null ? (bool)item.is_available : true;
                        string ikpu = (string)item.ikpu_code ?? FiscalService.DefaultIkpuCode;
                        string pkg = (string)item.package_code ?? FiscalService.DefaultPackageCode;
                        decimal vat = FiscalService.DefaultVatRate;
                        // Unlike price, a failed VAT parse keeps the FiscalService default instead
                        // of zero.
                        if (item.vat_percent != null) vat = decimal.TryParse(item.vat_percent.ToString(), out decimal parsedVat) ? parsedVat : vat;

                        // Avval shu nom bilan mavjudmi? - tekshiramiz
                        int existingId = 0;
                        // Because this lookup sees earlier inserts from this run, a list holding
                        // "Tea" twice inserts it on the first item and updates that same row on
                        // the second.
                        using (var cmdCheck = new SQLiteCommand("SELECT Id FROM Products WHERE LOWER(Name) = LOWER(@n) LIMIT 1;", conn, tx))
                        {
                            cmdCheck.Parameters.AddWithValue("@n", name);
                            var res = cmdCheck.ExecuteScalar();
                            if (res != null && res != DBNull.Value) existingId = Convert.ToInt32(res);
                        }

                        // The update leaves Name and SortOrder untouched, so an existing product
                        // keeps its stored spelling and position.
                        if (existingId > 0)
                        {
                            // UPDATE
                            using (var cmdUpd = new SQLiteCommand(
                                "UPDATE Products SET Price=@p, CategoryId=@c, Unit=@u, IsAvailable=@a, IkpuCode=@i, PackageCode=@pkg, VatPercent=@v WHERE Id=@id;",
                                conn, tx))
                            {
                                cmdUpd.Parameters.AddWithValue("@p", price);
                                cmdUpd.Parameters.AddWithValue("@c", catId);
                                cmdUpd.Parameters.AddWithValue("@u", unit);
                                cmdUpd.Parameters.AddWithValue("@a", isAvail ? 1 : 0);
                                cmdUpd.Parameters.AddWithValue("@i", ikpu);
                                cmdUpd.Parameters.AddWithValue("@pkg", pkg);
                                cmdUpd.Parameters.AddWithValue("@v", vat);
                                cmdUpd.Parameters.AddWithValue("@id", existingId);
                                cmdUpd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // INSERT
                            using (var cmdIns = new SQLiteCommand(
                                "INSERT INTO Products (CategoryId, Name, Price, Unit, IsAvailable, SortOrder, IkpuCode, PackageCode, VatPercent) " +
                                "VALUES (@c, @n, @p, @u, @a, (SELECT COALESCE(MAX(SortOrder),0)+1 FROM Products), @i, @pkg, @v);",
                                conn, tx))
                            {
                                cmdIns.Parameters.AddWithValue("@c", catId);
                                cmdIns.Parameters.AddWithValue("@n", name);
                                cmdIns.Parameters.AddWithValue("@p", price);
                                cmdIns.Parameters.AddWithValue("@u", unit);
                                cmdIns.Parameters.AddWithValue("@a", isAvail ? 1 : 0);
                                cmdIns.Parameters.AddWithValue("@i", ikpu);
                                cmdIns.Parameters.AddWithValue("@pkg", pkg);
                                cmdIns.Parameters.AddWithValue("@v", vat);
                                cmdIns.ExecuteNonQuery();
                            }
                        }
                        added++;
                    }

                    // Reached only after every item has been written without error.
                    tx.Commit();
                }
                catch (Exception)
                {
                    // Undoes the categories and products written so far, then rethrows the
                    // original exception to the caller.
                    tx.Rollback();
                    throw;
                }
            }
            return added;
        }
    }
}
