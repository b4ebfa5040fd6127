/*
 * Stores and reads receipts, shifts, cash-drawer movements and key/value settings in SQLite. Each
 * method opens its own connection through GetConn and disposes it before returning. Saving or
 * cancelling a receipt runs in one transaction that also queues a JSON sync event through
 * EnqueueSyncEvent, so the row change and its outgoing message commit or roll back together.
 * Timestamps are written as "yyyy-MM-dd HH:mm:ss" text, so range filters and StartedAt ordering
 * can compare strings in time order. Shift status, receipt cancellation and cash-movement
 * direction are matched by fixed string literals, so the values written here and the values
 * filtered on must stay identical.
 */
namespace AlteDex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Data.SQLite;
    using AlteDex.Models;
    using Microsoft.Win32;

    public static partial class DatabaseService
    {
        /// <summary>
        /// Inserts the receipt, its line items and an "OrderCreated" sync event in one transaction,
        /// then writes the new row Id back into rec.Id. Items may be null, which saves a receipt
        /// with no lines. Any failure rolls back all three inserts and rethrows.
        /// </summary>
        public static void SaveReceipt(Receipt rec, int shiftId, IEnumerable<OrderItem> items = null)
        {
            using var c = GetConn();
            // Every command below is bound to this transaction, so a failing item insert or
            // enqueue also removes the receipt row.
            using var tx = c.BeginTransaction();
            try
            {
                long recId = 0;
                // The INSERT and the last_insert_rowid() query run as one batch on the same
                // connection, so ExecuteScalar returns the Id SQLite just assigned to this
                // receipt.
                using (var cmd = new SQLiteCommand(@"
                        INSERT INTO Receipts 
                        (ReceiptNumber,TableNumber,WaiterName,CashierName,PaymentMethod,
                         Subtotal,ServiceFee,GrandTotal,CreatedAt,Status,ShiftId,DiscountAmount,GuestCount,
                         CashAmount,CardAmount,OnlineAmount,StaffEmployeeId,StaffEmployeeName)
                        VALUES 
                        (@rn,@tn,@wn,@cn,@pm,@sub,@fee,@grand,@cat,@st,@sid,@disc,@gc,@csh,@crd,@onl,@seid,@sename);
                        SELECT last_insert_rowid();", c, tx))
                {
                    cmd.Parameters.AddWithValue("@rn", rec.ReceiptNumber);
                    cmd.Parameters.AddWithValue("@tn", rec.TableNumber);
                    // Null waiter, cashier and staff names are stored as empty strings rather than
                    // NULL. GetBusinessDayReceipts reads these columns with GetString.
                    cmd.Parameters.AddWithValue("@wn", rec.WaiterName ?? "");
                    cmd.Parameters.AddWithValue("@cn", rec.CashierName ?? "");
                    cmd.Parameters.AddWithValue("@pm", rec.PaymentMethod);
                    cmd.Parameters.AddWithValue("@sub", rec.Subtotal);
                    cmd.Parameters.AddWithValue("@fee", rec.ServiceFee);
                    cmd.Parameters.AddWithValue("@grand", rec.GrandTotal);
                    // The fixed "yyyy-MM-dd HH:mm:ss" text is what the CreatedAt range comparison
                    // in GetBusinessDayReceipts relies on, because this pattern sorts as text in
                    // time order.
                    cmd.Parameters.AddWithValue("@cat", rec.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@st", rec.Status);
                    cmd.Parameters.AddWithValue("@sid", shiftId);
                    cmd.Parameters.AddWithValue("@disc", rec.DiscountAmount);
                    cmd.Parameters.AddWithValue("@gc", rec.GuestCount);
                    cmd.Parameters.AddWithValue("@csh", rec.CashAmount);
                    cmd.Parameters.AddWithValue("@crd", rec.CardAmount);
                    cmd.Parameters.AddWithValue("@onl", rec.OnlineAmount);
                    cmd.Parameters.AddWithValue("@seid", rec.StaffEmployeeId);
                    cmd.Parameters.AddWithValue("@sename", rec.StaffEmployeeName ?? "");
                    recId = Convert.ToInt64(cmd.ExecuteScalar());
                    // rec.Id is assigned before Commit, so it already holds the new Id if a later
                    // step throws and the insert is rolled back.
                    rec.Id = (int)recId;
                }

                if (items != null)
                {
                    foreach (var it in items)
                    {
                        // Null entries in the sequence are skipped instead of throwing, and the
                        // remaining items are still saved.
                        if (it == null) continue;
                        using var itemCmd = new SQLiteCommand(@"
                                INSERT INTO ReceiptItems (ReceiptId, ProductName, Price, Quantity, Total)
                                VALUES (@rid, @pn, @pr, @qty, @tot);", c, tx);
                        // Each line item gets the receipt's new Id as its foreign key. Total is
                        // stored as supplied and is not recomputed from Price and Quantity.
                        itemCmd.Parameters.AddWithValue("@rid", recId);
                        itemCmd.Parameters.AddWithValue("@pn", it.Name ?? "");
                        itemCmd.Parameters.AddWithValue("@pr", it.Price);
                        itemCmd.Parameters.AddWithValue("@qty", it.Quantity);
                        itemCmd.Parameters.AddWithValue("@tot", it.Total);
                        itemCmd.ExecuteNonQuery();
                    }
                }

                // The JSON is built by hand. Text fields go through SecurityService.EscapeJson and
                // numbers are inserted unquoted. InvariantCulture keeps decimals written with a
                // dot, so a subtotal of 12.5 becomes "subtotal":12.5 in any system locale.
                string payload = string.Format(CultureInfo.InvariantCulture, 
                    "{{\"receipt_id\":{0},\"receipt_number\":\"{1}\",\"table_number\":\"{2}\",\"waiter\":\"{3}\",\"cashier\":\"{4}\",\"payment_method\":\"{5}\",\"subtotal\":{6},\"service_fee\":{7},\"grand_total\":{8},\"discount\":{9},\"created_at\":\"{10}\"}}", 
                    recId, 
                    SecurityService.EscapeJson(rec.ReceiptNumber), 
                    SecurityService.EscapeJson(rec.TableNumber), 
                    SecurityService.EscapeJson(rec.WaiterName ?? ""), 
                    SecurityService.EscapeJson(rec.CashierName ?? ""), 
                    SecurityService.EscapeJson(rec.PaymentMethod), 
                    rec.Subtotal, 
                    rec.ServiceFee, 
                    rec.GrandTotal, 
                    rec.DiscountAmount, 
                    rec.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss"));

                // Queuing the event with the same transaction ties the outgoing message to the
                // receipt: both exist after Commit or neither does.
                EnqueueSyncEvent("OrderCreated", payload, tx);

                tx.Commit();
            }
            catch
            {
                tx.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns the lines of one receipt in insertion order, because Id grows with each insert.
        /// An unknown receipt Id yields an empty list.
        /// </summary>
        public static List<ReceiptItem> GetReceiptItems(int receiptId)
        {
            var items = new List<ReceiptItem>();
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT * FROM ReceiptItems WHERE ReceiptId=@rid ORDER BY Id;", c);
            cmd.Parameters.AddWithValue("@rid", receiptId);
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                items.Add(new ReceiptItem
                {
                    Id = r.GetInt32(r.GetOrdinal("Id")),
                    ReceiptId = r.GetInt32(r.GetOrdinal("ReceiptId")),
                    ProductName = r.GetString(r.GetOrdinal("ProductName")),
                    Price = Convert.ToDecimal(r["Price"]),
                    Quantity = r.GetInt32(r.GetOrdinal("Quantity")),
                    Total = Convert.ToDecimal(r["Total"])
                });
            }
            return items;
        }

        /// <summary>
        /// Returns receipts whose CreatedAt text lies between the two bounds, both inclusive,
        /// newest first. Bounds are formatted like the stored values, so the comparison is a string
        /// comparison that matches time order.
        /// </summary>
        public static List<Receipt> GetBusinessDayReceipts(DateTime rangeStart, DateTime rangeEnd)
        {
            var list = new List<Receipt>();
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT * FROM Receipts WHERE CreatedAt >= @st AND CreatedAt <= @en ORDER BY CreatedAt DESC;", c);
            cmd.Parameters.AddWithValue("@st", rangeStart.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("@en", rangeEnd.ToString("yyyy-MM-dd HH:mm:ss"));
            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                list.Add(new Receipt
                {
                    Id = r.GetInt32(r.GetOrdinal("Id")),
                    ReceiptNumber = r.GetString(r.GetOrdinal("ReceiptNumber")),
                    TableNumber = r.GetString(r.GetOrdinal("TableNumber")),
                    WaiterName = r.GetString(r.GetOrdinal("WaiterName")),
                    CashierName = r.GetString(r.GetOrdinal("CashierName")),
                    PaymentMethod = r.GetString(r.GetOrdinal("PaymentMethod")),
                    Subtotal = Convert.ToDecimal(r["Subtotal"]),
                    ServiceFee = Convert.ToDecimal(r["ServiceFee"]),
                    GrandTotal = Convert.ToDecimal(r["GrandTotal"]),
                    DiscountAmount = r["DiscountAmount"] != DBNull.Value ? Convert.ToDecimal(r["DiscountAmount"]) : 0m,
                    GuestCount = r["GuestCount"] != DBNull.Value ? Convert.ToInt32(r["GuestCount"]) : 0,
                    CreatedAt = DateTime.Parse(r.GetString(r.GetOrdinal("CreatedAt"))),
                    Status = r.GetString(r.GetOrdinal("Status")),
                    ShiftId = r["ShiftId"] != DBNull.Value ? Convert.ToInt32(r["ShiftId"]) : 0,
                    CashAmount = HasColumn(r, "CashAmount") && r["CashAmount"] != DBNull.Value ? Convert.ToDecimal(r["CashAmount"]) : 0m,
                    CardAmount = HasColumn(r, "CardAmount") && r["CardAmount"] != DBNull.Value ? Convert.ToDecimal(r["CardAmount"]) : 0m,
                    OnlineAmount = HasColumn(r, "OnlineAmount") && r["OnlineAmount"] != DBNull.Value ? Convert.ToDecimal(r["OnlineAmount"]) : 0m,
                    StaffEmployeeId = HasColumn(r, "StaffEmployeeId") && r["StaffEmployeeId"] != DBNull.Value ? Convert.ToInt32(r["StaffEmployeeId"]) : 0,
                    StaffEmployeeName = HasColumn(r, "StaffEmployeeName") && r["StaffEmployeeName"] != DBNull.Value ? r["StaffEmployeeName"].ToString() : "",
                    CancelReason = HasColumn(r, "CancelReason") && r["CancelReason"] != DBNull.Value ? r["CancelReason"].ToString() : "",
                    CancelledBy = HasColumn(r, "CancelledBy") && r["CancelledBy"] != DBNull.Value ? r["CancelledBy"].ToString() : ""
                });
            }
            return list;
        }

        /// <summary>
        /// The business-day bounds come from ShiftManager, and the query is delegated to
        /// GetBusinessDayReceipts.
        /// </summary>
        public static List<Receipt> GetTodayReceipts()
        {
            ShiftManager.GetCurrentBusinessDayRange(out DateTime start, out DateTime end);
            return GetBusinessDayReceipts(start, end);
        }

        /// <summary>
        /// Case-insensitive linear search over the reader's column names. It is called once per
        /// optional column for every row read.
        /// </summary>
        private static bool HasColumn(SQLiteDataReader r, string columnName)
        {
            for (int i = 0; i < r.FieldCount; i++)
            {
                if (r.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Marks a receipt as cancelled, records the reason and who cancelled it, and queues an
        /// "OrderCancelled" event, all in one transaction. Returns false when the Id is not
        /// positive or matches no row. Database errors roll back and rethrow.
        /// </summary>
        public static bool CancelReceipt(int receiptId, string reason, string managerName)
        {
            // Ids of zero or below are rejected before any connection is opened.
            if (receiptId <= 0) return false;
            using var c = GetConn();
            using var tx = c.BeginTransaction();
            try
            {
                using var cmd = new SQLiteCommand(@"
                        UPDATE Receipts 
                        SET Status = 'Bekor qilingan', 
                            CancelReason = @cr, 
                            CancelledBy = @cb 
                        WHERE Id = @id;", c, tx);
                // Null reason and name get default text in the table, but the sync payload below
                // sends empty strings for them instead.
                cmd.Parameters.AddWithValue("@cr", reason ?? "Mijoz rad etdi");
                cmd.Parameters.AddWithValue("@cb", managerName ?? "Menejer");
                cmd.Parameters.AddWithValue("@id", receiptId);
                int rows = cmd.ExecuteNonQuery();

                // No matching receipt means nothing changed, so the transaction is discarded and
                // no sync event is queued.
                if (rows == 0)
                {
                    tx.Rollback();
                    return false;
                }

                string payload = string.Format(CultureInfo.InvariantCulture, 
                    "{{\"receipt_id\":{0},\"reason\":\"{1}\",\"cancelled_by\":\"{2}\",\"cancelled_at\":\"{3}\"}}", 
                    receiptId, 
                    SecurityService.EscapeJson(reason ?? ""), 
                    SecurityService.EscapeJson(managerName ?? ""), 
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                EnqueueSyncEvent("OrderCancelled", payload, tx);

                tx.Commit();
                return true;
            }
            catch
            {
                tx.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Derives the next number from the largest row Id plus 1001: an empty table gives 1001,
        /// and a highest Id of 57 gives 1058. Nothing is reserved, so the value is only known when
        /// the receipt is inserted.
        /// </summary>
        public static int GetNextReceiptNumber()
        {
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT COALESCE(MAX(Id),0) + 1001 FROM Receipts;", c);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Closes any open shift of this employee, then inserts a fresh open shift and returns its
        /// Id. Afterwards the new row is the employee's only shift in 'Ochiq' status.
        /// </summary>
        public static int OpenShift(int employeeId, string employeeName)
        {
            using var c = GetConn();
            // The automatic close only sets status and ClosedAt. The totals columns that
            // CloseShift fills are left untouched for that shift.
            using var cmd = new SQLiteCommand("UPDATE Shifts SET Status='Yopilgan', ClosedAt=@now WHERE EmployeeId=@eid AND Status='Ochiq';", c);
            cmd.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("@eid", employeeId);
            cmd.ExecuteNonQuery();

            using var ins = new SQLiteCommand("INSERT INTO Shifts (EmployeeId,EmployeeName,StartedAt,Status) VALUES (@eid,@en,@sa,'Ochiq');", c);
            ins.Parameters.AddWithValue("@eid", employeeId);
            ins.Parameters.AddWithValue("@en", employeeName);
            ins.Parameters.AddWithValue("@sa", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            ins.ExecuteNonQuery();

            // last_insert_rowid() is per connection, so it must run on the same connection c that
            // executed the insert to return the new shift's Id.
            using var idCmd = new SQLiteCommand("SELECT last_insert_rowid();", c);
            return Convert.ToInt32(idCmd.ExecuteScalar());
        }

        /// <summary>
        /// Writes the final totals supplied by the caller into the shift and marks it closed.
        /// Nothing is computed here. An unknown shiftId updates zero rows without error.
        /// declaredCash and diffCash default to 0 when omitted.
        /// </summary>
        public static void CloseShift(int shiftId, decimal cash, decimal card, decimal online, decimal fee, int receipts, decimal declaredCash = 0, decimal diffCash = 0)
        {
            using (var c = GetConn())
            using (var cmd = new SQLiteCommand(@"
                UPDATE Shifts SET
                    Status='Yopilgan', ClosedAt=@now,
                    TotalCash=@cash, TotalCard=@card, TotalOnline=@online,
                    TotalServiceFee=@fee, TotalReceipts=@rec,
                    DeclaredCash=@dc, DifferenceCash=@df
                WHERE Id=@id;", c))
            {
                cmd.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                cmd.Parameters.AddWithValue("@cash", cash);
                cmd.Parameters.AddWithValue("@card", card);
                cmd.Parameters.AddWithValue("@online", online);
                cmd.Parameters.AddWithValue("@fee", fee);
                cmd.Parameters.AddWithValue("@rec", receipts);
                cmd.Parameters.AddWithValue("@dc", declaredCash);
                cmd.Parameters.AddWithValue("@df", diffCash);
                cmd.Parameters.AddWithValue("@id", shiftId);
                cmd.ExecuteNonQuery();
            }

            // Back up after closing shift
            try
            {
                // Backup errors are swallowed, so a failed backup never undoes or reports against
                // a shift close that has already been written.
                BackupDatabase(null);
            }
            catch {}
        }

        /// <summary>
        /// Returns the employee's most recently started open shift, or null. StartedAt ordering
        /// works because the stored text sorts in time order. ClosedAt is not read.
        /// </summary>
        public static Shift GetActiveShift(int employeeId)
        {
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT * FROM Shifts WHERE EmployeeId=@eid AND Status='Ochiq' ORDER BY StartedAt DESC LIMIT 1;", c);
            cmd.Parameters.AddWithValue("@eid", employeeId);
            using var r = cmd.ExecuteReader();
            if (r.Read()) return new Shift
            {
                Id = r.GetInt32(r.GetOrdinal("Id")),
                EmployeeId = r.GetInt32(r.GetOrdinal("EmployeeId")),
                EmployeeName = r.GetString(r.GetOrdinal("EmployeeName")),
                StartedAt = DateTime.Parse(r.GetString(r.GetOrdinal("StartedAt"))),
                Status = r.GetString(r.GetOrdinal("Status"))
            };
            return null;
        }

        /// <summary>
        /// Returns any shift by Id whatever its status, or null for a non-positive or unknown Id.
        /// </summary>
        public static Shift GetShiftById(int shiftId)
        {
            if (shiftId <= 0) return null;
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT * FROM Shifts WHERE Id=@id LIMIT 1;", c);
            cmd.Parameters.AddWithValue("@id", shiftId);
            using var r = cmd.ExecuteReader();
            if (r.Read())
            {
                return new Shift
                {
                    Id = r.GetInt32(r.GetOrdinal("Id")),
                    EmployeeId = r.GetInt32(r.GetOrdinal("EmployeeId")),
                    EmployeeName = r.GetString(r.GetOrdinal("EmployeeName")),
                    StartedAt = DateTime.Parse(r.GetString(r.GetOrdinal("StartedAt"))),
                    ClosedAt = r["ClosedAt"] != DBNull.Value && !string.IsNullOrEmpty(r["ClosedAt"].ToString()) ? DateTime.Parse(r["ClosedAt"].ToString()) : null,
                    Status = r.GetString(r.GetOrdinal("Status"))
                };
            }
            return null;
        }

        /// <summary>
        /// Records one cash-drawer movement stamped with the current time. Type is stored as given,
        /// but the totals and balance methods only count the exact values 'Kirim' (added) and
        /// 'Chiqim' (subtracted). Amount is therefore expected to be positive, because direction
        /// comes from Type.
        /// </summary>
        public static void AddCashMovement(int shiftId, string type, decimal amount, string reason, string employeeName, string category = "")
        {
            using var c = GetConn();
            using var cmd = new SQLiteCommand("INSERT INTO CashMovements (ShiftId, Type, Amount, Reason, Category, EmployeeName, CreatedAt) VALUES (@s, @t, @a, @r, @cat, @e, @c);", c);
            cmd.Parameters.AddWithValue("@s", shiftId);
            cmd.Parameters.AddWithValue("@t", type);
            cmd.Parameters.AddWithValue("@a", amount);
            cmd.Parameters.AddWithValue("@r", reason ?? "");
            cmd.Parameters.AddWithValue("@cat", category ?? "");
            cmd.Parameters.AddWithValue("@e", employeeName ?? "");
            cmd.Parameters.AddWithValue("@c", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// With a shift Id, returns every movement of that shift. Without one, returns the 50
        /// newest movements across all shifts. Both are newest first by Id.
        /// </summary>
        public static List<CashMovement> GetCashMovements(int? shiftId = null)
        {
            var list = new List<CashMovement>();
            using var c = GetConn();
            string query = shiftId.HasValue ? "SELECT * FROM CashMovements WHERE ShiftId = @s ORDER BY Id DESC;" : "SELECT * FROM CashMovements ORDER BY Id DESC LIMIT 50;";
            using var cmd = new SQLiteCommand(query, c);
            if (shiftId.HasValue) cmd.Parameters.AddWithValue("@s", shiftId.Value);

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                list.Add(new CashMovement
                {
                    Id = Convert.ToInt32(r["Id"]),
                    ShiftId = r["ShiftId"] != DBNull.Value ? Convert.ToInt32(r["ShiftId"]) : 0,
                    Type = Convert.ToString(r["Type"]),
                    Amount = Convert.ToDecimal(r["Amount"]),
                    Reason = Convert.ToString(r["Reason"]),
                    Category = r["Category"] != DBNull.Value ? Convert.ToString(r["Category"]) : "",
                    EmployeeName = Convert.ToString(r["EmployeeName"]),
                    CreatedAt = DateTime.Parse(Convert.ToString(r["CreatedAt"]))
                });
            }
            return list;
        }

        /// <summary>
        /// Sums inbound and outbound movements of a shift separately. SUM over no matching rows
        /// returns NULL, which leaves the total at 0.
        /// </summary>
        public static void GetCashMovementTotals(int shiftId, out decimal totalIn, out decimal totalOut)
        {
            totalIn = 0;
            totalOut = 0;
            using var c = GetConn();
            using var cmdIn = new SQLiteCommand("SELECT SUM(Amount) FROM CashMovements WHERE ShiftId = @s AND Type = 'Kirim';", c);
            cmdIn.Parameters.AddWithValue("@s", shiftId);
            var objIn = cmdIn.ExecuteScalar();
            if (objIn != null && objIn != DBNull.Value) totalIn = Convert.ToDecimal(objIn);

            using var cmdOut = new SQLiteCommand("SELECT SUM(Amount) FROM CashMovements WHERE ShiftId = @s AND Type = 'Chiqim';", c);
            cmdOut.Parameters.AddWithValue("@s", shiftId);
            var objOut = cmdOut.ExecuteScalar();
            if (objOut != null && objOut != DBNull.Value) totalOut = Convert.ToDecimal(objOut);
        }

        /// <summary>
        /// Computes the cash expected in the drawer as cash sales plus cash added minus cash
        /// removed. Example: a cash receipt of 100, a split-payment receipt with CashAmount 40, a
        /// 'Kirim' of 20 and a 'Chiqim' of 30 give 100 + 40 + 20 - 30 = 130.
        /// </summary>
        public static decimal GetCurrentShiftCashBalance(int shiftId)
        {
            decimal sales = 0;
            decimal ins = 0;
            decimal outs = 0;
            using var c = GetConn();

            // Full-cash receipts count their GrandTotal, split-payment receipts count only their
            // CashAmount, and every other payment method adds 0. UPPER makes the cancelled-status
            // exclusion ignore letter case.
            using var cmdSales = new SQLiteCommand(@"SELECT SUM(CASE 
                    WHEN PaymentMethod = 'NAQD PUL' THEN GrandTotal 
                    WHEN PaymentMethod = 'BO''LIB TO''LASH' THEN CashAmount 
                    ELSE 0 END) FROM Receipts WHERE ShiftId = @s AND UPPER(Status) != 'BEKOR QILINGAN';", c);
            cmdSales.Parameters.AddWithValue("@s", shiftId);
            var objSales = cmdSales.ExecuteScalar();
            // Each SUM yields DBNull when no rows match, so each part defaults to 0 rather than
            // failing the conversion.
            if (objSales != null && objSales != DBNull.Value) sales = Convert.ToDecimal(objSales);

            using var cmdIn = new SQLiteCommand("SELECT SUM(Amount) FROM CashMovements WHERE ShiftId = @s AND Type = 'Kirim';", c);
            cmdIn.Parameters.AddWithValue("@s", shiftId);
            var objIn = cmdIn.ExecuteScalar();
            if (objIn != null && objIn != DBNull.Value) ins = Convert.ToDecimal(objIn);

            using var cmdOut = new SQLiteCommand("SELECT SUM(Amount) FROM CashMovements WHERE ShiftId = @s AND Type = 'Chiqim';", c);
            cmdOut.Parameters.AddWithValue("@s", shiftId);
            var objOut = cmdOut.ExecuteScalar();
            if (objOut != null && objOut != DBNull.Value) outs = Convert.ToDecimal(objOut);

            return sales + ins - outs;
        }

        /// <summary>
        /// Reports whether the drawer balance has reached the MaxCashLimit setting and returns both
        /// values. A missing, zero or unparseable limit disables the check. Reaching the limit
        /// counts: a balance of 500 against a limit of 500 returns true.
        /// </summary>
        public static bool IsCashDrawerLimitExceeded(int shiftId, out decimal currentCash, out decimal maxLimit)
        {
            currentCash = GetCurrentShiftCashBalance(shiftId);
            maxLimit = 0;
            string limitStr = GetSetting("MaxCashLimit", "0");
            // TryParse uses the current culture and sets maxLimit to 0 on failure, which the check
            // below treats as no limit.
            decimal.TryParse(limitStr, out maxLimit);
            if (maxLimit > 0 && currentCash >= maxLimit)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored value, or defaultVal only when no row has the key. A row whose Value
        /// is NULL comes back as DBNull text rather than the default.
        /// </summary>
        public static string GetSetting(string key, string defaultVal = "")
        {
            using var c = GetConn();
            using var cmd = new SQLiteCommand("SELECT Value FROM TenantSettings WHERE Key=@k;", c);
            cmd.Parameters.AddWithValue("@k", key);
            var v = cmd.ExecuteScalar();
            return v != null ? v.ToString() : defaultVal;
        }

        public static void SetSetting(string key, string value)
        {
            using var c = GetConn();
            // INSERT OR REPLACE overwrites the existing row only if Key carries a unique or
            // primary-key constraint in the table. Otherwise each call adds another row.
            using var cmd = new SQLiteCommand("INSERT OR REPLACE INTO TenantSettings (Key,Value) VALUES (@k,@v);", c);
            cmd.Parameters.AddWithValue("@k", key);
            cmd.Parameters.AddWithValue("@v", value);
            cmd.ExecuteNonQuery();
        }

        public static bool IsActivated()
        {
            // The comparison is exact and case-sensitive, so a stored "True" or "1" counts as not
            // activated.
            return GetSetting("IsActivated", "false") == "true";
        }

        /// <summary>
        /// Builds an identifier from the registry MachineGuid: hyphens are removed, letters are
        /// upper-cased, and the first eight characters become two groups of four after the prefix,
        /// so "1a2b3c4d-…" gives "OBTETRO-1A2B-3C4D". A missing key or value, a value shorter than
        /// eight characters, or any exception falls through to the fixed string at the end.
        /// </summary>
        public static string GetHardwareId()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography");
                if (key != null)
                {
                    object val = key.GetValue("MachineGuid");
                    if (val != null)
                    {
                        string guid = val.ToString().Replace("-", "").ToUpper();
                        if (guid.Length >= 8)
                        {
                            return $"OBTETRO-{guid.Substring(0, 4)}-{guid.Substring(4, 4)}";
                        }
                    }
                }
            }
            catch { }
            return "OBTETRO-82F1-99A0";
        }
    }
}
