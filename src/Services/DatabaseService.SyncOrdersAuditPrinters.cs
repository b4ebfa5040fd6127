/*
 * Persistence helpers on the static DatabaseService, backed by SQLite, covering five areas:
 * terminal activation settings, an offline sync queue, open restaurant table orders, an audit log,
 * and printer records. Most methods open their own connection through GetConn and dispose it
 * before returning. EnqueueSyncEvent is the exception: when given a transaction, it writes on that
 * transaction's connection. Sync queue rows start as Pending, become Synced on success, or become
 * Failed after repeated failures, and old Synced rows can be purged later. A table order is stored
 * as one ActiveOrders header row plus ActiveOrderItems rows; each save rewrites both, and the load
 * pass copies them back onto in-memory RestaurantTable objects.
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
        /// Marks the terminal activated by writing settings through SetSetting. A null code is
        /// stored as an empty string. A null token makes each of the two token lines call
        /// Guid.NewGuid separately, so ActivationToken and ApiKey then hold two different random
        /// values. Tenant, branch and terminal name are written only when non-empty, so earlier
        /// values survive a call that leaves them blank.
        /// </summary>
        public static void ActivateTerminal(string code, string token, string tenantName, string branch, string terminalName)
        {
            SetSetting("IsActivated", "true");
            SetSetting("ActivationCode", code ?? "");
            SetSetting("ActivationToken", token ?? Guid.NewGuid().ToString("N"));
            SetSetting("ApiKey", token ?? Guid.NewGuid().ToString("N")); // ApiKey sifatida ham saqlaymiz
            SetSetting("ActivatedAt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            SetSetting("HardwareId", GetHardwareId());
            if (!string.IsNullOrEmpty(tenantName)) SetSetting("TenantName", tenantName);
            if (!string.IsNullOrEmpty(branch)) SetSetting("Branch", branch);
            if (!string.IsNullOrEmpty(terminalName)) SetSetting("TerminalId", terminalName);
        }

        /// <summary>
        /// Clears the activation flag and both token values. ActivationCode, ActivatedAt,
        /// HardwareId and the tenant, branch and terminal settings are left as they were.
        /// </summary>
        public static void DeactivateTerminal()
        {
            SetSetting("IsActivated", "false");
            SetSetting("ActivationToken", "");
            SetSetting("ApiKey", "");
        }

        // ---------------- OFFLINE SYNC EVENTS QUEUE METHODS ----------------

        public static void EnqueueSyncEvent(string eventType, string payloadJson, SQLiteTransaction tx = null)
        {
            // Tenant and branch are taken from TenantContext.Current when the event is enqueued,
            // not when it is sent. CreatedAt uses local time as a fixed-width text string.
            string tenant = TenantContext.Current.TenantId;
            string branch = TenantContext.Current.BranchId;
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // With a caller transaction, the insert runs on tx.Connection inside tx. The queued
            // event is then committed or rolled back together with the caller's own writes.
            // Without one, the insert uses its own connection and commits immediately.
            if (tx != null)
            {
                using (var cmd = new SQLiteCommand(@"
                INSERT INTO SyncQueue (TenantId, BranchId, EventType, PayloadJson, Status, RetryCount, CreatedAt)
                VALUES (@t, @b, @e, @p, 'Pending', 0, @c);", tx.Connection, tx))
                {
                    cmd.Parameters.AddWithValue("@t", tenant);
                    cmd.Parameters.AddWithValue("@b", branch);
                    cmd.Parameters.AddWithValue("@e", eventType);
                    cmd.Parameters.AddWithValue("@p", payloadJson);
                    cmd.Parameters.AddWithValue("@c", time);
                    cmd.ExecuteNonQuery();
                }
            }
            else
            {
                using (SQLiteConnection conn = GetConn())
                using (var cmd = new SQLiteCommand(@"
                INSERT INTO SyncQueue (TenantId, BranchId, EventType, PayloadJson, Status, RetryCount, CreatedAt)
                VALUES (@t, @b, @e, @p, 'Pending', 0, @c);", conn))
                {
                    cmd.Parameters.AddWithValue("@t", tenant);
                    cmd.Parameters.AddWithValue("@b", branch);
                    cmd.Parameters.AddWithValue("@e", eventType);
                    cmd.Parameters.AddWithValue("@p", payloadJson);
                    cmd.Parameters.AddWithValue("@c", time);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns up to limit Pending events, oldest first by Id, so a sender replays them in
        /// enqueue order. Rows marked Synced or Failed are never returned. CreatedAt is parsed back
        /// with DateTime.Parse from the stored text.
        /// </summary>
        public static List<SyncQueueItem> GetPendingSyncEvents(int limit = 20)
        {
            var list = new List<SyncQueueItem>();
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("SELECT * FROM SyncQueue WHERE Status='Pending' ORDER BY Id ASC LIMIT @lim;", conn))
            {
                cmd.Parameters.AddWithValue("@lim", limit);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new SyncQueueItem
                        {
                            Id = reader.GetInt32(reader.GetOrdinal("Id")),
                            TenantId = reader.GetString(reader.GetOrdinal("TenantId")),
                            BranchId = reader.GetString(reader.GetOrdinal("BranchId")),
                            EventType = reader.GetString(reader.GetOrdinal("EventType")),
                            PayloadJson = reader.GetString(reader.GetOrdinal("PayloadJson")),
                            Status = reader.GetString(reader.GetOrdinal("Status")),
                            RetryCount = reader.GetInt32(reader.GetOrdinal("RetryCount")),
                            CreatedAt = DateTime.Parse(reader.GetString(reader.GetOrdinal("CreatedAt")))
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Moves the row out of the Pending set so GetPendingSyncEvents no longer returns it, and
        /// stamps SyncedAt, which CleanupOldSyncedEvents later compares against its cutoff. An
        /// unknown id updates nothing.
        /// </summary>
        public static void MarkSyncEventComplete(int id)
        {
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("UPDATE SyncQueue SET Status='Synced', SyncedAt=@now WHERE Id=@id;", conn))
            {
                cmd.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// In an SQL UPDATE, every SET expression sees the row's old values, so the CASE tests
        /// RetryCount before the increment. Example: starting at 0, failures one to five see an old
        /// count of 0 to 4 and leave the row Pending. The sixth failure sees 5, sets Status to
        /// Failed, and leaves RetryCount at 6. A null error is stored as an empty string.
        /// </summary>
        public static void MarkSyncEventFailed(int id, string error)
        {
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("UPDATE SyncQueue SET RetryCount = RetryCount + 1, Status = CASE WHEN RetryCount >= 5 THEN 'Failed' ELSE 'Pending' END, LastError = @err WHERE Id=@id;", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@err", error ?? "");
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts only Pending rows, so Failed rows are not included. A null scalar result is
        /// reported as 0.
        /// </summary>
        public static int GetPendingSyncCount()
        {
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM SyncQueue WHERE Status='Pending';", conn))
            {
                var val = cmd.ExecuteScalar();
                return val != null ? Convert.ToInt32(val) : 0;
            }
        }

        public static void CleanupOldSyncedEvents(int keepDays = 7)
        {
            // Yuz milliard navbatlar qotib qolmasligi uchun muvaffaqiyatli sinxronlashganlarni 7 kundan keyin o'chiramiz
            string cutoff = DateTime.Now.AddDays(-keepDays).ToString("yyyy-MM-dd HH:mm:ss");
            // The cutoff is compared as text. This matches chronological order because both sides
            // use the same zero-padded yyyy-MM-dd HH:mm:ss layout. With keepDays 7, a row synced
            // eight days ago has a smaller SyncedAt string and is deleted. Pending and Failed rows
            // are never removed here.
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("DELETE FROM SyncQueue WHERE Status='Synced' AND SyncedAt < @cut;", conn))
            {
                cmd.Parameters.AddWithValue("@cut", cutoff);
                cmd.ExecuteNonQuery();
            }
        }

        // ---------------- ACTIVE RESTAURANT TABLE ORDERS CRUD ----------------

        public static void SaveActiveTableOrder(RestaurantTable table)
        {
            // Tables without a positive Id are ignored. A free table, or one with a null or empty
            // cart, has its stored order removed instead of saved.
            if (table == null || table.Id <= 0) return;

            if (table.Status == TableStatus.Free || table.CartItems == null || table.CartItems.Count == 0)
            {
                ClearActiveTableOrder(table.Id);
                return;
            }

            using (SQLiteConnection conn = GetConn())
            using (var tran = conn.BeginTransaction())
            {
                // The header upsert, item delete and item inserts share one transaction, so a
                // failure part-way leaves the previous stored order intact. INSERT OR REPLACE
                // removes a row that conflicts on a unique constraint before inserting the new
                // header. A missing OpenedAt is stored as the current time, and a GuestCount of
                // zero or less is stored as 1.
                try
                {
                    // 1. Asosiy buyurtma holatini saqlash yoki yangilash (UPSERT)
                    using (var hdrCmd = new SQLiteCommand(@"
                        INSERT OR REPLACE INTO ActiveOrders 
                        (TableId, Status, WaiterName, GuestCount, TotalAmount, OpenedAt)
                        VALUES (@tid, @st, @wn, @gc, @tot, @op);", conn, tran))
                    {
                        hdrCmd.Parameters.AddWithValue("@tid", table.Id);
                        hdrCmd.Parameters.AddWithValue("@st", (int)table.Status);
                        hdrCmd.Parameters.AddWithValue("@wn", table.WaiterName ?? "");
                        hdrCmd.Parameters.AddWithValue("@gc", table.GuestCount > 0 ? table.GuestCount : 1);
                        hdrCmd.Parameters.AddWithValue("@tot", table.TotalAmount);
                        hdrCmd.Parameters.AddWithValue("@op", table.OpenedAt.HasValue ? table.OpenedAt.Value.ToString("yyyy-MM-dd HH:mm:ss") : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        hdrCmd.ExecuteNonQuery();
                    }

                    // 2. Ushbu stolning eski cycle itemlarini tozalash
                    using (var delCmd = new SQLiteCommand("DELETE FROM ActiveOrderItems WHERE TableId = @tid;", conn, tran))
                    {
                        // All stored items for the table are deleted before the cart is written
                        // again. Items removed from the in-memory cart therefore disappear from
                        // the database too.
                        delCmd.Parameters.AddWithValue("@tid", table.Id);
                        delCmd.ExecuteNonQuery();
                    }

                    // 3. Mijoz savatchasini qayta ingichka saqlash
                    foreach (var item in table.CartItems)
                    {
                        // Null items and items with zero or negative quantity are skipped. An item
                        // without a Product is stored with ProductId 0, and a GuestNumber of zero
                        // or less is stored as 1.
                        if (item == null || item.Quantity <= 0) continue;

                        using (var itmCmd = new SQLiteCommand(@"
                            INSERT INTO ActiveOrderItems (TableId, ProductId, ProductName, Price, Quantity, Notes, IsSentToKitchen, ModifierExtraPrice, GuestNumber, WeightKg)
                            VALUES (@tid, @pid, @pname, @pr, @qty, @notes, @isk, @mep, @gn, @wkg);", conn, tran))
                        {
                            itmCmd.Parameters.AddWithValue("@tid", table.Id);
                            itmCmd.Parameters.AddWithValue("@pid", item.Product != null ? item.Product.Id : 0);
                            itmCmd.Parameters.AddWithValue("@pname", item.Name ?? "");
                            itmCmd.Parameters.AddWithValue("@pr", item.Price);
                            itmCmd.Parameters.AddWithValue("@qty", item.Quantity);
                            itmCmd.Parameters.AddWithValue("@notes", item.Notes ?? "");
                            itmCmd.Parameters.AddWithValue("@isk", item.IsSentToKitchen ? 1 : 0);
                            itmCmd.Parameters.AddWithValue("@mep", item.ModifierExtraPrice);
                            itmCmd.Parameters.AddWithValue("@gn", item.GuestNumber > 0 ? item.GuestNumber : 1);
                            itmCmd.Parameters.AddWithValue("@wkg", item.WeightKg);
                            itmCmd.ExecuteNonQuery();
                        }
                    }

                    // Commit happens only after every item insert succeeds. The catch rolls back
                    // and rethrows, so the caller still sees the error.
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rebuilds open orders onto the supplied table objects in two passes over one connection:
        /// headers first, then items. Tables with no header row keep their current state. Database
        /// rows for table ids not in the list are ignored.
        /// </summary>
        public static void LoadActiveTableOrders(List<RestaurantTable> tables)
        {
            if (tables == null || tables.Count == 0) return;

            var mapTables = new Dictionary<int, RestaurantTable>();
            // Tables are keyed by Id. If two entries share an Id, the later one wins and only that
            // object receives the stored order.
            for (int i = 0; i < tables.Count; i++)
            {
                mapTables[tables[i].Id] = tables[i];
            }

            // Mahsulotlarni global lug'atga keshlab olamiz (performance oshiradi)
            var prodList = GetAllProducts();
            // The catalog is read once into a dictionary so each item row looks up its product
            // without another query.
            var prodDict = new Dictionary<int, Product>();
            for (int i = 0; i < prodList.Count; i++)
            {
                prodDict[prodList[i].Id] = prodList[i];
            }

            using (SQLiteConnection conn = GetConn())
            {
                // Asosiy sarlavhalarni olish
                using (var hdrCmd = new SQLiteCommand("SELECT * FROM ActiveOrders;", conn))
                using (var reader = hdrCmd.ExecuteReader())
                {
                    // Each header found overwrites status, waiter, guest count and total, and
                    // starts a fresh CartItems list that the item pass then fills. A null
                    // GuestCount becomes 1.
                    while (reader.Read())
                    {
                        int tableId = Convert.ToInt32(reader["TableId"]);
                        if (mapTables.ContainsKey(tableId))
                        {
                            var t = mapTables[tableId];
                            t.Status = (TableStatus)Convert.ToInt32(reader["Status"]);
                            t.WaiterName = reader["WaiterName"] != DBNull.Value ? reader["WaiterName"].ToString() : "";
                            t.GuestCount = reader["GuestCount"] != DBNull.Value ? Convert.ToInt32(reader["GuestCount"]) : 1;
                            t.TotalAmount = Convert.ToDecimal(reader["TotalAmount"]);

                            string openTimeStr = reader["OpenedAt"] != DBNull.Value ? reader["OpenedAt"].ToString() : "";
                            DateTime tempDate;
                            // OpenedAt is set only when the stored text parses, so an empty or
                            // unparseable value leaves the table's existing OpenedAt unchanged.
                            if (DateTime.TryParse(openTimeStr, out tempDate))
                                t.OpenedAt = tempDate;
                                
                            t.CartItems = new List<OrderItem>();
                        }
                    }
                }

                // Buyurtma itemlarini olish
                using (var itmCmd = new SQLiteCommand("SELECT * FROM ActiveOrderItems ORDER BY Id ASC;", conn))
                using (var reader = itmCmd.ExecuteReader())
                {
                    // Items are read in ascending Id order, which is the order
                    // SaveActiveTableOrder inserted them, so the cart order is kept.
                    while (reader.Read())
                    {
                        int tableId = Convert.ToInt32(reader["TableId"]);
                        if (mapTables.ContainsKey(tableId))
                        {
                            var t = mapTables[tableId];
                            int pId = Convert.ToInt32(reader["ProductId"]);
                            string pName = reader["ProductName"].ToString();
                            decimal pPrice = Convert.ToDecimal(reader["Price"]);
                            int qty = Convert.ToInt32(reader["Quantity"]);
                            string notes = reader["Notes"] != DBNull.Value ? reader["Notes"].ToString() : "";
                            bool isSent = false;
                            // The optional columns are read inside try blocks. If a column is
                            // missing or holds an unconvertible value, the read falls back to a
                            // default instead of aborting the load: false here, 0 for the extra
                            // price, 1 for the guest number and 0 for the weight.
                            try { if (reader["IsSentToKitchen"] != DBNull.Value) isSent = Convert.ToInt32(reader["IsSentToKitchen"]) == 1; } catch { }

                            // Itemga bog'langan mahsulot obyektini lug'atdan izla, bo'lmasa yaratib ol
                            Product productObj;
                            // A product id absent from the catalog gets a placeholder Product
                            // built from the stored name and price, with unit "pors" and marked
                            // available.
                            if (prodDict.ContainsKey(pId))
                            {
                                productObj = prodDict[pId];
                            }
                            else
                            {
                                productObj = new Product { Id = pId, Name = pName, Price = pPrice, Unit = "pors", IsAvailable = true };
                            }

                            decimal modifierExtraPrice = 0;
                            // The stored Price includes the modifier extra, so the base price is
                            // recovered by subtracting it. Example: stored 25000 with
                            // ModifierExtraPrice 5000 gives a base of 20000. If the catalog
                            // product differs from that name or base price, a new Product is built
                            // instead of editing the shared catalog object; it keeps the catalog's
                            // category, unit and availability.
                            try { if (reader["ModifierExtraPrice"] != DBNull.Value) modifierExtraPrice = Convert.ToDecimal(reader["ModifierExtraPrice"]); } catch { }
                            // Saqlangan nom va narx (modifikatorsiz) buyurtma olingan paytdagisi: katalog keyin o'zgargan bo'lsa ham shu qoladi
                            if (productObj.Name != pName || productObj.Price != pPrice - modifierExtraPrice)
                                productObj = new Product { Id = pId, CategoryId = productObj.CategoryId, Name = pName, Price = pPrice - modifierExtraPrice, Unit = productObj.Unit, IsAvailable = productObj.IsAvailable };
                            
                            int guestNumber = 1;
                            try { if (reader["GuestNumber"] != DBNull.Value) guestNumber = Convert.ToInt32(reader["GuestNumber"]); } catch { }

                            decimal weightKg = 0;
                            try { if (reader["WeightKg"] != DBNull.Value) weightKg = Convert.ToDecimal(reader["WeightKg"]); } catch { }

                            var oi = new OrderItem
                            {
                                Product = productObj,
                                Quantity = qty,
                                Notes = notes,
                                IsSentToKitchen = isSent,
                                ModifierExtraPrice = modifierExtraPrice,
                                GuestNumber = guestNumber,
                                WeightKg = weightKg
                            };
                            t.CartItems.Add(oi);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids of zero or less are ignored. The header and the item rows are deleted in one
        /// transaction, so neither remains without the other. Rollback then rethrow passes failures
        /// to the caller.
        /// </summary>
        public static void ClearActiveTableOrder(int tableId)
        {
            if (tableId <= 0) return;
            using (SQLiteConnection conn = GetConn())
            using (var tran = conn.BeginTransaction())
            {
                try
                {
                    using (var hdr = new SQLiteCommand("DELETE FROM ActiveOrders WHERE TableId = @tid;", conn, tran))
                    {
                        hdr.Parameters.AddWithValue("@tid", tableId);
                        hdr.ExecuteNonQuery();
                    }
                    using (var it = new SQLiteCommand("DELETE FROM ActiveOrderItems WHERE TableId = @tid;", conn, tran))
                    {
                        it.Parameters.AddWithValue("@tid", tableId);
                        it.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes one audit row stamped with local time. Null arguments are replaced with fixed
        /// placeholder text. Any exception is caught and only written to debug output, so a failed
        /// audit write never interrupts the calling operation.
        /// </summary>
        public static void LogSecurityEvent(string employeeName, string role, string actionType, string tableNumber, string details, string reason, string authorizedBy)
        {
            try
            {
                using (SQLiteConnection conn = GetConn())
                using (var cmd = new SQLiteCommand(@"
                    INSERT INTO AuditLogs 
                    (CreatedAt, EmployeeName, Role, ActionType, TableNumber, Details, Reason, AuthorizedBy)
                    VALUES (@ca, @en, @ro, @at, @tn, @dt, @re, @ab);", conn))
                {
                    cmd.Parameters.AddWithValue("@ca", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@en", employeeName ?? "Noma'lum");
                    cmd.Parameters.AddWithValue("@ro", role ?? "Xodim");
                    cmd.Parameters.AddWithValue("@at", actionType ?? "SECURITY");
                    cmd.Parameters.AddWithValue("@tn", tableNumber ?? "-");
                    cmd.Parameters.AddWithValue("@dt", details ?? "");
                    cmd.Parameters.AddWithValue("@re", reason ?? "");
                    cmd.Parameters.AddWithValue("@ab", authorizedBy ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Audit Log Error: " + ex.Message);
            }
        }

        public static List<AuditLogItem> GetAuditLogs(string actionFilter = null, int limit = 100)
        {
            var list = new List<AuditLogItem>();
            using (SQLiteConnection conn = GetConn())
            {
                string sql = "SELECT * FROM AuditLogs";
                // A null, empty or "ALL" filter returns every action type. The same test guards
                // adding the parameter below, so @filter is bound only when the WHERE clause uses
                // it.
                if (!string.IsNullOrEmpty(actionFilter) && actionFilter != "ALL")
                {
                    sql += " WHERE ActionType = @filter";
                }
                sql += " ORDER BY Id DESC LIMIT @limit;";

                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    if (!string.IsNullOrEmpty(actionFilter) && actionFilter != "ALL")
                    {
                        cmd.Parameters.AddWithValue("@filter", actionFilter);
                    }
                    // A limit of zero or less falls back to 100. Rows come newest first by Id.
                    cmd.Parameters.AddWithValue("@limit", limit > 0 ? limit : 100);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Nullable columns are read with defaults: an empty string, or "-" for
                            // the table number. CreatedAt is parsed from its stored text with
                            // DateTime.Parse.
                            var item = new AuditLogItem
                            {
                                Id = Convert.ToInt64(reader["Id"]),
                                CreatedAt = DateTime.Parse(Convert.ToString(reader["CreatedAt"])),
                                EmployeeName = Convert.ToString(reader["EmployeeName"]),
                                Role = reader["Role"] != DBNull.Value ? Convert.ToString(reader["Role"]) : "",
                                ActionType = Convert.ToString(reader["ActionType"]),
                                TableNumber = reader["TableNumber"] != DBNull.Value ? Convert.ToString(reader["TableNumber"]) : "-",
                                Details = Convert.ToString(reader["Details"]),
                                Reason = reader["Reason"] != DBNull.Value ? Convert.ToString(reader["Reason"]) : "",
                                AuthorizedBy = reader["AuthorizedBy"] != DBNull.Value ? Convert.ToString(reader["AuthorizedBy"]) : ""
                            };
                            list.Add(item);
                        }
                    }
                }
            }
            return list;
        }

        // ---------------- PRINTER DEVICES CRUD ----------------

        public static List<PrinterDevice> GetAllPrinters()
        {
            // Initialize runs before any query. If the Printers table is empty, the default
            // printers are seeded on the same connection before the read, so a fresh database
            // never returns an empty list.
            Initialize();
            var list = new List<PrinterDevice>();
            using (SQLiteConnection conn = GetConn())
            {
                // Tabula rasa boshlanganda default 4 ta printer yozuvini yaratib qo'yamiz
                long cnt = 0;
                using (var cmdChk = new SQLiteCommand("SELECT COUNT(*) FROM Printers;", conn))
                {
                    cnt = Convert.ToInt64(cmdChk.ExecuteScalar());
                }
                if (cnt == 0)
                {
                    SeedDefaultPrinters(conn);
                }

                // Sorting on IsDefaultCashier descending puts the default cashier printer first;
                // the others follow in Id order.
                using (var cmd = new SQLiteCommand("SELECT * FROM Printers ORDER BY IsDefaultCashier DESC, Id ASC;", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(ReadPrinterDevice(reader));
                    }
                }
            }
            return list;
        }

        private static void SeedDefaultPrinters(SQLiteConnection conn)
        {
            // Four default records are created: cashier, kitchen, bar and grill. Only the cashier
            // entry is the default cashier and opens the drawer. The kitchen and grill entries
            // have the buzzer enabled. All use the DRIVER connection type with an empty driver
            // printer name and the shared default port.
            var defaults = new List<PrinterDevice>
            {
                new PrinterDevice
                {
                    Name = "Asosiy Kassa Printeri",
                    StationType = "CASHIER",
                    ConnectionType = "DRIVER",
                    DriverPrinterName = "",
                    IpAddress = "127.0.0.1",
                    Port = DeviceDiscoveryService.DefaultPrinterPort,
                    PaperWidth = 40,
                    AutoCut = true,
                    OpenDrawer = true,
                    BuzzerBeep = false,
                    IsEnabled = true,
                    IsDefaultCashier = true
                },
                new PrinterDevice
                {
                    Name = "Oshxona Printeri (Issiq Taomlar)",
                    StationType = "KITCHEN",
                    ConnectionType = "DRIVER",
                    DriverPrinterName = "",
                    IpAddress = "192.168.1.200",
                    Port = DeviceDiscoveryService.DefaultPrinterPort,
                    PaperWidth = 40,
                    AutoCut = true,
                    OpenDrawer = false,
                    BuzzerBeep = true,
                    IsEnabled = true,
                    IsDefaultCashier = false
                },
                new PrinterDevice
                {
                    Name = "Bar Printeri (Ichimliklar)",
                    StationType = "BAR",
                    ConnectionType = "DRIVER",
                    DriverPrinterName = "",
                    IpAddress = "192.168.1.201",
                    Port = DeviceDiscoveryService.DefaultPrinterPort,
                    PaperWidth = 40,
                    AutoCut = true,
                    OpenDrawer = false,
                    BuzzerBeep = false,
                    IsEnabled = true,
                    IsDefaultCashier = false
                },
                new PrinterDevice
                {
                    Name = "Mangal / Tandir Printeri",
                    StationType = "GRILL",
                    ConnectionType = "DRIVER",
                    DriverPrinterName = "",
                    IpAddress = "192.168.1.202",
                    Port = DeviceDiscoveryService.DefaultPrinterPort,
                    PaperWidth = 40,
                    AutoCut = true,
                    OpenDrawer = false,
                    BuzzerBeep = true,
                    IsEnabled = true,
                    IsDefaultCashier = false
                }
            };

            // Each default is inserted through InsertPrinterInternal on the caller's connection.
            foreach (var p in defaults)
            {
                InsertPrinterInternal(p, conn);
            }
        }

        /// <summary>
        /// Returns null when no printer has the given id.
        /// </summary>
        public static PrinterDevice GetPrinterById(int id)
        {
            Initialize();
            using (SQLiteConnection conn = GetConn())
            using (var cmd = new SQLiteCommand("SELECT * FROM Printers WHERE Id = @id LIMIT 1;", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return ReadPrinterDevice(reader);
                    }
                }
            }
            return null;
        }

        public static PrinterDevice GetDefaultCashierPrinter()
        {
            Initialize();
            using (SQLiteConnection conn = GetConn())
            {
                // 1) Field si IsDefaultCashier = 1
                using (var cmd = new SQLiteCommand("SELECT * FROM Printers WHERE IsDefaultCashier = 1 AND IsEnabled = 1 LIMIT 1;", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // The first choice is an enabled printer flagged as default cashier. Disabled
                    // printers are skipped in every step.
                    if (reader.Read()) return ReadPrinterDevice(reader);
                }

                // 2) StationType = 'CASHIER'
                using (var cmd = new SQLiteCommand("SELECT * FROM Printers WHERE StationType = 'CASHIER' AND IsEnabled = 1 LIMIT 1;", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // The second choice is any enabled printer whose station type is CASHIER. Each
                    // query uses LIMIT 1 without ORDER BY, so when several rows match, SQLite
                    // returns whichever it reaches first.
                    if (reader.Read()) return ReadPrinterDevice(reader);
                }

                // 3) Birinchi ochiq printer
                using (var cmd = new SQLiteCommand("SELECT * FROM Printers WHERE IsEnabled = 1 LIMIT 1;", conn))
                using (var reader = cmd.ExecuteReader())
                {
                    // The last choice is any enabled printer at all. With no enabled printers, the
                    // method falls through and returns null.
                    if (reader.Read()) return ReadPrinterDevice(reader);
                }
            }
            return null;
        }

        public static void SavePrinter(PrinterDevice p)
        {
            Initialize();
            using (SQLiteConnection conn = GetConn())
            {
                // When the saved printer is the default cashier, the flag is first cleared on
                // every row. The insert or update then sets it only on this printer, so saving
                // here leaves a single default.
                if (p.IsDefaultCashier)
                {
                    // Boshqalarini kassa hujjati sifatida o'chirib tashlaymiz
                    using (var cmdDef = new SQLiteCommand("UPDATE Printers SET IsDefaultCashier = 0;", conn))
                    {
                        cmdDef.ExecuteNonQuery();
                    }
                }

                // An Id of 0 means a new printer and goes through InsertPrinterInternal. Any other
                // Id updates that row, and an Id with no matching row changes nothing.
                if (p.Id == 0)
                {
                    InsertPrinterInternal(p, conn);
                }
                else
                {
                    using (var cmd = new SQLiteCommand(@"
                        UPDATE Printers SET
                            Name = @name,
                            StationType = @st,
                            ConnectionType = @ct,
                            DriverPrinterName = @dpn,
                            IpAddress = @ip,
                            Port = @port,
                            PaperWidth = @pw,
                            AutoCut = @ac,
                            OpenDrawer = @od,
                            BuzzerBeep = @bb,
                            IsEnabled = @ie,
                            IsDefaultCashier = @idc
                        WHERE Id = @id;", conn))
                    {
                        // Null text fields are stored with defaults: "Printer" for the name,
                        // "KITCHEN" for the station and "DRIVER" for the connection type. Booleans
                        // are stored as 1 or 0.
                        cmd.Parameters.AddWithValue("@name", p.Name ?? "Printer");
                        cmd.Parameters.AddWithValue("@st", p.StationType ?? "KITCHEN");
                        cmd.Parameters.AddWithValue("@ct", p.ConnectionType ?? "DRIVER");
                        cmd.Parameters.AddWithValue("@dpn", p.DriverPrinterName ?? "");
                        cmd.Parameters.AddWithValue("@ip", p.IpAddress ?? "");
                        cmd.Parameters.AddWithValue("@port", p.Port);
                        cmd.Parameters.AddWithValue("@pw", p.PaperWidth);
                        cmd.Parameters.AddWithValue("@ac", p.AutoCut ? 1 : 0);
                        cmd.Parameters.AddWithValue("@od", p.OpenDrawer ? 1 : 0);
                        cmd.Parameters.AddWithValue("@bb", p.BuzzerBeep ? 1 : 0);
                        cmd.Parameters.AddWithValue("@ie", p.IsEnabled ? 1 : 0);
                        cmd.Parameters.AddWithValue("@idc", p.IsDefaultCashier ? 1 : 0);
                        cmd.Parameters.AddWithValue("@id", p.Id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
