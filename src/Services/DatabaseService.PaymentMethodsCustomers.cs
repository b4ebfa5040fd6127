/*
 * Stores and reads the point-of-sale payment methods and the loyalty customers in SQLite, as part
 * of the static DatabaseService. Every method opens its own connection through GetConn and
 * disposes it before returning. Only SeedDefaultPaymentMethodsInternal uses a connection handed in
 * by its caller. The customer methods call EnsureCustomerTables first, so the Customers and
 * CustomerBonusTransactions tables exist before any query runs. The methods that change customer
 * data afterwards queue a JSON sync event through EnqueueSyncEvent, and a failure there never
 * changes their result. ApplyBonusTransaction is the only method that groups its writes in one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AlteDex.Models;
using Newtonsoft.Json;
using System.Data.SQLite;

namespace AlteDex.Services
{
    public static partial class DatabaseService
    {
        #region Dynamic Payment Methods Management

        /// <summary>To'lov turini qo'shish yoki yangilash</summary>
        public static bool SavePaymentMethod(PaymentMethodItem item)
        {
            // A null item or an empty Name is rejected before any connection is opened, so nothing
            // is written and the caller gets false.
            if (item == null || string.IsNullOrEmpty(item.Name)) return false;
            using var conn = GetConn();
            // Id decides the branch: a positive Id means an existing row to update, and zero or a
            // negative Id means a new row to insert.
            if (item.Id > 0)
            {
                using var cmd = new SQLiteCommand(@"
                        UPDATE PaymentMethods 
                        SET Name = @name, CategoryType = @cat, IsActive = @act, SortOrder = @sort
                        WHERE Id = @id;", conn);
                cmd.Parameters.AddWithValue("@name", item.Name.Trim());
                // A null CategoryType is stored as "Card". The same default is repeated in the
                // insert branch, so both branches store identical values.
                cmd.Parameters.AddWithValue("@cat", item.CategoryType ?? "Card");
                // The bool is written as 1 or 0 because the column is filled as an integer flag.
                // The seed rows use the same encoding.
                cmd.Parameters.AddWithValue("@act", item.IsActive ? 1 : 0);
                cmd.Parameters.AddWithValue("@sort", item.SortOrder);
                cmd.Parameters.AddWithValue("@id", item.Id);
                // The update reports success only when a row with this Id existed. A stale Id
                // returns false rather than inserting a new row.
                return cmd.ExecuteNonQuery() > 0;
            }
            else
            {
                // The INSERT and the SELECT last_insert_rowid() run in one command on the same
                // connection. That lets ExecuteScalar return the rowid SQLite just generated for
                // this insert.
                using var cmd = new SQLiteCommand(@"
                        INSERT INTO PaymentMethods (Name, CategoryType, IsActive, SortOrder)
                        VALUES (@name, @cat, @act, @sort);
                        SELECT last_insert_rowid();", conn);
                cmd.Parameters.AddWithValue("@name", item.Name.Trim());
                cmd.Parameters.AddWithValue("@cat", item.CategoryType ?? "Card");
                cmd.Parameters.AddWithValue("@act", item.IsActive ? 1 : 0);
                cmd.Parameters.AddWithValue("@sort", item.SortOrder);
                // The generated key is written back into the caller's item. A second
                // SavePaymentMethod call on the same object then takes the update branch instead
                // of inserting a duplicate.
                item.Id = Convert.ToInt32(cmd.ExecuteScalar());
                return item.Id > 0;
            }
        }

        /// <summary>To'lov turini o'chirish</summary>
        public static bool DeletePaymentMethod(int id)
        {
            // Ids of zero or below are rejected without touching the database. The deletion itself
            // returns false when no row had the given Id.
            if (id <= 0) return false;
            using var conn = GetConn();
            using var cmd = new SQLiteCommand("DELETE FROM PaymentMethods WHERE Id = @id;", conn);
            cmd.Parameters.AddWithValue("@id", id);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>Boshlang'ich to'lov turlarini jadvalga aniqlash (agar bazada bo'lmasa avtomatik yaratadi)</summary>
        private static void SeedDefaultPaymentMethodsInternal(SQLiteConnection conn)
        {
            // The seed runs only when the table is completely empty. Once any payment method
            // exists, even an inactive one, the four defaults are not added again.
            using var cmdCount = new SQLiteCommand("SELECT COUNT(*) FROM PaymentMethods;", conn);
            long count = Convert.ToInt64(cmdCount.ExecuteScalar());
            // Because the test is on the row count, deleting every payment method makes the
            // defaults reappear the next time this seed runs.
            if (count == 0)
            {
                using var cmd = new SQLiteCommand(@"
                        INSERT INTO PaymentMethods (Name, CategoryType, IsActive, SortOrder) VALUES
                        ('Naqd pul', 'Cash', 1, 1),
                        ('Uzcard / Humo (Terminal)', 'Card', 1, 2),
                        ('Click / Payme (QR)', 'Online', 1, 3),
                        ('Xodim hisobiga (Maoshdan)', 'Staff', 1, 4);", conn);
                // The four rows go in as one multi-row INSERT, with SortOrder 1 to 4 fixing their
                // display order.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Xodim hisobiga yozilgan qarzlarni hisobotga olish (Maoshdan ushlab qolish uchun)</summary>
        public static List<KeyValuePair<string, decimal>> GetStaffDeductionsSummary()
        {
            var list = new List<KeyValuePair<string, decimal>>();
            using (var conn = GetConn())
            {
                // Receipts paid on staff account are summed per employee. SQLite's LIKE ignores
                // ASCII case by default, so the prefix also matches the seeded 'Xodim hisobiga
                // (Maoshdan)' name. Cancelled receipts are excluded. The != '' test drops both
                // empty and NULL names, because a comparison with NULL is not true.
                using (var cmd = new SQLiteCommand(@"
                SELECT StaffEmployeeName, SUM(GrandTotal) as TotalAmount
                FROM Receipts 
                WHERE PaymentMethod LIKE 'XODIM HISOBIGA%' 
                  AND Status != 'Bekor qilingan' 
                  AND StaffEmployeeName != ''
                GROUP BY StaffEmployeeName
                ORDER BY TotalAmount DESC;", conn))
                {
                    // Each row holds one employee name and that employee's total, with the largest
                    // total first. For example, receipts of 50000 and 30000 for the same name
                    // produce a single pair with 80000.
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var name = reader.GetString(0);
                            // The total is read by alias and converted to decimal, whichever
                            // numeric type SQLite returns for the SUM.
                            var amt = Convert.ToDecimal(reader["TotalAmount"]);
                            list.Add(new KeyValuePair<string, decimal>(name, amt));
                        }
                    }
                }
            }
            // When no matching receipts exist, the list comes back empty rather than null.
            return list;
        }

        /// <summary>
        /// Creates both customer tables only if they are missing, so calling it before every
        /// customer query is harmless.
        /// </summary>
        public static void EnsureCustomerTables()
        {
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Phone is UNIQUE NOT NULL, so an insert with a phone that already exists
                    // raises an error from SQLite. New customers get a CashbackPercent of 5.0 when
                    // no value is supplied. Dates are stored as TEXT.
                    cmd.CommandText = @"
                        CREATE TABLE IF NOT EXISTS Customers (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            Name TEXT NOT NULL,
                            Phone TEXT UNIQUE NOT NULL,
                            CardNumber TEXT,
                            BonusBalance REAL DEFAULT 0,
                            CashbackPercent REAL DEFAULT 5.0,
                            TotalSpent REAL DEFAULT 0,
                            VisitsCount INTEGER DEFAULT 0,
                            LastVisit TEXT,
                            Notes TEXT,
                            IsBlocked INTEGER DEFAULT 0,
                            CreatedAt TEXT NOT NULL
                        );

                        CREATE TABLE IF NOT EXISTS CustomerBonusTransactions (
                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                            CustomerId INTEGER NOT NULL,
                            ReceiptId INTEGER,
                            Amount REAL NOT NULL,
                            Type TEXT NOT NULL,
                            BalanceAfter REAL NOT NULL,
                            CashierName TEXT,
                            Notes TEXT,
                            CreatedAt TEXT NOT NULL
                        );
                    ";
                    // Both CREATE statements run in one ExecuteNonQuery call, because the command
                    // text holds the two statements separated by semicolons.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Karta (Barcode yoki NFC orqali) bo'yicha mijozni topish</summary>
        public static Customer FindCustomerByCardOrBarcode(string identifier)
        {
            // A null or empty identifier returns null, and leading and trailing spaces are trimmed
            // off a scanned code before matching.
            if (string.IsNullOrEmpty(identifier)) return null;
            identifier = identifier.Trim();

            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // An exact card match sorts first, then an exact phone match, then a phone
                    // ending with the identifier. The comparisons yield 1 or 0, and DESC puts the
                    // 1 on top. The suffix search runs only for identifiers of 9 or more
                    // characters. For example, "901234567" finds a stored "+998901234567".
                    cmd.CommandText = @"
                        SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                        FROM Customers 
                        WHERE CardNumber = @id OR Phone = @id OR (LENGTH(@id) >= 9 AND Phone LIKE @like)
                        ORDER BY CardNumber = @id DESC, Phone = @id DESC LIMIT 1";
                    cmd.Parameters.AddWithValue("@id", identifier);
                    // The leading % turns the LIKE into an "ends with" test, and it is used only
                    // by the LENGTH guard in the query.
                    cmd.Parameters.AddWithValue("@like", "%" + identifier);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the single best-ranked row is returned, because the query ends
                            // with LIMIT 1.
                            return ReadCustomerFromReader(reader);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>Telefon raqami bo'yicha mijoz izlash (skidka/cashback muhokamasida)</summary>
        public static Customer FindCustomerByPhone(string rawPhone)
        {
            if (string.IsNullOrEmpty(rawPhone)) return null;

            // Faqat raqamlarni qoldiramiz, 998 mamlakat kodi bo'lsa olib tashlanadi
            string cleanPhone = Regex.Replace(rawPhone, @"\D", "");
            // For example, "+998 90 123 45 67" becomes "998901234567", which is 12 digits starting
            // with 998. It is then cut to "901234567", nine digits.
            if (cleanPhone.Length == 12 && cleanPhone.StartsWith("998"))
            {
                cleanPhone = cleanPhone.Substring(3);
            }
            if (cleanPhone.Length < 9) return null; // to'liq bo'lmagan raqam har xil mijozga mos kelib qoladi

            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // The query has no ORDER BY, so when several stored phones match, the row
                    // returned is whichever SQLite produces first.
                    cmd.CommandText = @"
                        SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                        FROM Customers 
                        WHERE Phone LIKE @p OR Phone LIKE @raw LIMIT 1";
                    // Matching on the ending digits finds phones stored with or without a country
                    // code or a plus sign.
                    cmd.Parameters.AddWithValue("@p", "%" + cleanPhone);
                    // The second pattern looks for the text exactly as typed, trimmed, anywhere in
                    // the stored phone. That covers phones saved in the same formatted style as
                    // the input.
                    cmd.Parameters.AddWithValue("@raw", "%" + rawPhone.Trim() + "%");
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return ReadCustomerFromReader(reader);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>ID bo'yicha mijozni olish</summary>
        public static Customer GetCustomerById(int id)
        {
            // An Id that does not exist returns null rather than throwing an error.
            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                        FROM Customers WHERE Id = @id";
                    cmd.Parameters.AddWithValue("@id", id);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) return ReadCustomerFromReader(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>Mijozlarni qidirish (Ism, Telefon, Brelok)</summary>
        public static List<Customer> SearchCustomers(string query)
        {
            EnsureCustomerTables();
            var list = new List<Customer>();
            // A null query is treated as empty. The pattern then becomes "%%", which lists
            // customers by name up to the limit.
            query = (query ?? "").Trim();

            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // A row matches when the text appears anywhere in the name, phone or card
                    // number. The results are sorted by name and capped at 30 rows.
                    cmd.CommandText = @"
                        SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                        FROM Customers
                        WHERE Name LIKE @q OR Phone LIKE @q OR CardNumber LIKE @q
                        ORDER BY Name ASC LIMIT 30";
                    cmd.Parameters.AddWithValue("@q", "%" + query + "%");
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(ReadCustomerFromReader(reader));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>Mijoz qo'shish yoki yangilash</summary>
        public static bool SaveCustomer(Customer c)
        {
            // Phone is required because the table defines it as NOT NULL and UNIQUE. A customer
            // without one is rejected before any SQL runs.
            if (c == null || string.IsNullOrEmpty(c.Phone)) return false;

            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // A missing Id means a new customer: the insert returns the new rowid through
                    // last_insert_rowid(). Otherwise every editable column is overwritten by Id,
                    // but CreatedAt is left unchanged.
                    if (c.Id <= 0)
                    {
                        cmd.CommandText = @"
                            INSERT INTO Customers (Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt)
                            VALUES (@name, @phone, @card, @bonus, @cashback, @spent, @visits, @lastVisit, @notes, @blocked, @created);
                            SELECT last_insert_rowid();";
                    }
                    else
                    {
                        cmd.CommandText = @"
                            UPDATE Customers SET 
                                Name = @name, Phone = @phone, CardNumber = @card, BonusBalance = @bonus,
                                CashbackPercent = @cashback, TotalSpent = @spent, VisitsCount = @visits,
                                LastVisit = @lastVisit, Notes = @notes, IsBlocked = @blocked
                            WHERE Id = @id";
                        cmd.Parameters.AddWithValue("@id", c.Id);
                    }

                    // A null name is stored as "Hurmatli Mijoz", and a null card or null notes as
                    // an empty string. Only LastVisit can be stored as NULL.
                    cmd.Parameters.AddWithValue("@name", c.Name ?? "Hurmatli Mijoz");
                    cmd.Parameters.AddWithValue("@phone", c.Phone.Trim());
                    cmd.Parameters.AddWithValue("@card", c.CardNumber ?? "");
                    // The decimal values are cast to double because the columns are REAL. Values
                    // with many decimal places can come back slightly rounded.
                    cmd.Parameters.AddWithValue("@bonus", (double)c.BonusBalance);
                    cmd.Parameters.AddWithValue("@cashback", (double)c.CashbackPercent);
                    cmd.Parameters.AddWithValue("@spent", (double)c.TotalSpent);
                    cmd.Parameters.AddWithValue("@visits", c.VisitsCount);
                    // LastVisit is written in the same "yyyy-MM-dd HH:mm:ss" text format as the
                    // other dates in this file. An unset value becomes SQL NULL.
                    cmd.Parameters.AddWithValue("@lastVisit", c.LastVisit.HasValue ? c.LastVisit.Value.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value);
                    cmd.Parameters.AddWithValue("@notes", c.Notes ?? "");
                    cmd.Parameters.AddWithValue("@blocked", c.IsBlocked ? 1 : 0);
                    cmd.Parameters.AddWithValue("@created", c.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss"));

                    if (c.Id <= 0)
                    {
                        object result = cmd.ExecuteScalar();
                        // The new key is copied into the caller's object, so the sync payload
                        // built below carries the real Id.
                        if (result != null) c.Id = Convert.ToInt32(result);
                    }
                    else
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // The sync event is queued after the database connection has been disposed, and it is
            // passed no transaction. If serialization or queuing fails, the error is swallowed and
            // the save still counts as successful.
            try
            {
                string payload = JsonConvert.SerializeObject(new {
                    Id = c.Id, Name = c.Name, Phone = c.Phone, CardNumber = c.CardNumber,
                    BonusBalance = c.BonusBalance, CashbackPercent = c.CashbackPercent,
                    TotalSpent = c.TotalSpent, VisitsCount = c.VisitsCount,
                    CreatedAt = c.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss")
                });
                EnqueueSyncEvent("CustomerUpserted", payload, null);
            }
            catch { }

            // True is returned even when an update matched no row, so a true result only means no
            // exception was thrown.
            return true;
        }

        /// <summary>Keshbek balansiga o'zgaritsh kiritish (+ tushum, - chiqim/ishlatish)</summary>
        public static decimal ApplyBonusTransaction(int customerId, int? receiptId, decimal amount, string type, string cashier, string notes)
        {
            // The balance read, the balance update, the journal insert and the sync event all
            // share one transaction. Either everything is committed or everything is rolled back.
            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Joriy balansni olish
                        decimal currentBal = 0;
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText = "SELECT BonusBalance FROM Customers WHERE Id = @id";
                            cmd.Parameters.AddWithValue("@id", customerId);
                            var res = cmd.ExecuteScalar();
                            // A missing customer row or a NULL balance is treated as a starting
                            // balance of zero.
                            if (res != null && res != DBNull.Value) currentBal = Convert.ToDecimal(res);
                        }

                        decimal newBal = currentBal + amount;
                        // The balance is clamped at zero. For example, a balance of 3000 with
                        // amount -5000 gives -2000, so 0 is stored. The journal still records
                        // Amount -5000 with BalanceAfter 0.
                        if (newBal < 0) newBal = 0;

                        // Balansni yangilash
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            // LastVisit is also set to the current local time, so any bonus
                            // movement counts as a visit.
                            cmd.CommandText = "UPDATE Customers SET BonusBalance = @bal, LastVisit = @now WHERE Id = @id";
                            cmd.Parameters.AddWithValue("@bal", (double)newBal);
                            cmd.Parameters.AddWithValue("@now", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            cmd.Parameters.AddWithValue("@id", customerId);
                            cmd.ExecuteNonQuery();
                        }

                        // Tranzaksiya jurnaliga yozish
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.Transaction = tx;
                            cmd.CommandText = @"
                                INSERT INTO CustomerBonusTransactions (CustomerId, ReceiptId, Amount, Type, BalanceAfter, CashierName, Notes, CreatedAt)
                                VALUES (@cid, @rid, @amt, @type, @balAfter, @cashier, @notes, @created)";
                            cmd.Parameters.AddWithValue("@cid", customerId);
                            // ReceiptId is optional and stored as NULL when absent, so manual
                            // adjustments can be logged without a receipt.
                            cmd.Parameters.AddWithValue("@rid", receiptId.HasValue ? receiptId.Value : DBNull.Value);
                            cmd.Parameters.AddWithValue("@amt", (double)amount);
                            // Null values are replaced with "BONUS" for the type, "Kassir" for the
                            // cashier and "" for the notes. The sync payload below, however,
                            // carries the raw arguments, including any nulls.
                            cmd.Parameters.AddWithValue("@type", type ?? "BONUS");
                            cmd.Parameters.AddWithValue("@balAfter", (double)newBal);
                            cmd.Parameters.AddWithValue("@cashier", cashier ?? "Kassir");
                            cmd.Parameters.AddWithValue("@notes", notes ?? "");
                            cmd.Parameters.AddWithValue("@created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            cmd.ExecuteNonQuery();
                        }

                        try
                        {
                            string p = JsonConvert.SerializeObject(new {
                                CustomerId = customerId, ReceiptId = receiptId, Amount = amount, Type = type,
                                BalanceAfter = newBal, CashierName = cashier, Notes = notes,
                                CreatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                            });
                            // Unlike the other sync calls in this file, this one receives the open
                            // transaction. Its local catch means a sync failure does not roll back
                            // the balance change.
                            EnqueueSyncEvent("CustomerBonusTx", p, tx);
                        }
                        catch { }

                        // The balance is committed only after the journal row exists, so each
                        // stored balance change has a matching log entry.
                        tx.Commit();
                        return newBal;
                    }
                    catch
                    {
                        // Any failure in the SQL steps undoes the partial writes, and the
                        // exception is rethrown to the caller.
                        tx.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>Mijozning so'nggi bonus shaxsi tranzaksiyalari</summary>
        public static List<CustomerBonusTransaction> GetCustomerTransactions(int customerId)
        {
            EnsureCustomerTables();
            var list = new List<CustomerBonusTransaction>();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Newest entries come first because the Id is autoincremented. The list is
                    // capped at the 50 most recent rows.
                    cmd.CommandText = @"
                        SELECT Id, CustomerId, ReceiptId, Amount, Type, BalanceAfter, CashierName, Notes, CreatedAt
                        FROM CustomerBonusTransactions
                        WHERE CustomerId = @cid
                        ORDER BY Id DESC LIMIT 50";
                    cmd.Parameters.AddWithValue("@cid", customerId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var t = new CustomerBonusTransaction
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                CustomerId = Convert.ToInt32(reader["CustomerId"]),
                                ReceiptId = reader["ReceiptId"] == DBNull.Value ? null : Convert.ToInt32(reader["ReceiptId"]),
                                Amount = Convert.ToDecimal(reader["Amount"]),
                                Type = reader["Type"] != DBNull.Value ? reader["Type"].ToString() : "",
                                BalanceAfter = Convert.ToDecimal(reader["BalanceAfter"]),
                                CashierName = reader["CashierName"] != DBNull.Value ? reader["CashierName"].ToString() : "",
                                Notes = reader["Notes"] != DBNull.Value ? reader["Notes"].ToString() : "",
                                CreatedAt = DateTime.Parse(reader["CreatedAt"].ToString())
                            };
                            list.Add(t);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>Mijozga kartaniktarini biriktirish / bog'lash</summary>
        public static bool AssignCardToCustomer(int customerId, string cardNumber, out string errorMessage)
        {
            errorMessage = "";
            // The error text is returned through errorMessage so the caller can show it. A success
            // always leaves it as an empty string.
            if (customerId <= 0) { errorMessage = "Noto'g'ri mijoz ID"; return false; }
            
            // A null or blank card number becomes an empty string, and the update below then
            // clears the customer's card.
            cardNumber = (cardNumber ?? "").Trim();
            EnsureCustomerTables();

            using (var conn = GetConn())
            {
                // Shu kartaa/brelok boshqa birovga berilmaganligini tekshirish
                if (!string.IsNullOrEmpty(cardNumber))
                {
                    // The check excludes the customer's own row, so reassigning the card a
                    // customer already holds succeeds. The duplicate check is skipped for an empty
                    // card, so clearing a card never conflicts with anyone.
                    using (var cmdChk = conn.CreateCommand())
                    {
                        cmdChk.CommandText = "SELECT Id, Name FROM Customers WHERE CardNumber = @card AND Id != @cid LIMIT 1";
                        cmdChk.Parameters.AddWithValue("@card", cardNumber);
                        cmdChk.Parameters.AddWithValue("@cid", customerId);
                        using (var reader = cmdChk.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                string belongs = reader["Name"] != DBNull.Value ? reader["Name"].ToString() : "Boshqa mijoz";
                                // The message names the customer who already holds the card, or
                                // "Boshqa mijoz" when that name is NULL. The method then returns
                                // without changing anything.
                                errorMessage = $"Ushbu brelok / karta ({cardNumber}) allaqachon '{belongs}' ga biriktirilgan!";
                                return false;
                            }
                        }
                    }
                }

                // Yangilash
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE Customers SET CardNumber = @card WHERE Id = @cid";
                    cmd.Parameters.AddWithValue("@card", cardNumber);
                    cmd.Parameters.AddWithValue("@cid", customerId);
                    // The number of rows affected is not checked, so an Id with no row still
                    // reaches the sync event and returns true.
                    cmd.ExecuteNonQuery();
                }
            }

            try
            {
                string p = JsonConvert.SerializeObject(new { CustomerId = customerId, CardNumber = cardNumber, UpdatedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                EnqueueSyncEvent("CustomerCardAssigned", p, null);
            }
            catch { }

            return true;
        }

        /// <summary>Bazadagi mijozlar jami statistikasi</summary>
        public static void GetCustomersStats(out int totalCount, out decimal totalSpent, out decimal totalBonusBalance, out int cardsCount)
        {
            totalCount = 0;
            totalSpent = 0;
            totalBonusBalance = 0;
            cardsCount = 0;

            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // One aggregate query computes all four figures. COALESCE makes an empty table
                    // report zeros instead of NULL sums. A card counts only when it is non-NULL
                    // and not blank after trimming.
                    cmd.CommandText = @"
                        SELECT 
                            COUNT(*) as Cnt,
                            COALESCE(SUM(TotalSpent), 0) as SumSpent,
                            COALESCE(SUM(BonusBalance), 0) as SumBonus,
                            COALESCE(SUM(CASE WHEN CardNumber IS NOT NULL AND TRIM(CardNumber) != '' THEN 1 ELSE 0 END), 0) as CardsCnt
                        FROM Customers";
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The DBNull checks leave the zero defaults set above in place
                            // whenever a column comes back NULL.
                            if (reader["Cnt"] != DBNull.Value) totalCount = Convert.ToInt32(reader["Cnt"]);
                            if (reader["SumSpent"] != DBNull.Value) totalSpent = Convert.ToDecimal(reader["SumSpent"]);
                            if (reader["SumBonus"] != DBNull.Value) totalBonusBalance = Convert.ToDecimal(reader["SumBonus"]);
                            if (reader["CardsCnt"] != DBNull.Value) cardsCount = Convert.ToInt32(reader["CardsCnt"]);
                        }
                    }
                }
            }
        }

        /// <summary>Adminlar uchun barcha mijozlarni (eng ko'p xarid qilganlardan boshlab) olish</summary>
        public static List<Customer> GetAllCustomersAdmin(string query = "")
        {
            EnsureCustomerTables();
            var list = new List<Customer>();
            query = (query ?? "").Trim();

            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    // With no search text, the method lists the top spenders, with newer Ids first
                    // among equal totals. A search uses the same ordering. Both paths return at
                    // most 200 rows.
                    if (string.IsNullOrEmpty(query))
                    {
                        cmd.CommandText = @"
                            SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                            FROM Customers
                            ORDER BY TotalSpent DESC, Id DESC LIMIT 200";
                    }
                    else
                    {
                        cmd.CommandText = @"
                            SELECT Id, Name, Phone, CardNumber, BonusBalance, CashbackPercent, TotalSpent, VisitsCount, LastVisit, Notes, IsBlocked, CreatedAt
                            FROM Customers
                            WHERE Name LIKE @q OR Phone LIKE @q OR CardNumber LIKE @q
                            ORDER BY TotalSpent DESC, Id DESC LIMIT 200";
                        cmd.Parameters.AddWithValue("@q", "%" + query + "%");
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(ReadCustomerFromReader(reader));
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>Mijozning jami xaridi asosida keshback darajasini yangilash / ko'tarish</summary>
        public static void UpdateCustomerTierAndCashback(int customerId, decimal totalSpent)
        {
            // Only the cashback percent is changed. The tier name that LoyaltyService computes is
            // discarded, and the totalSpent argument is not written back to the customer.
            if (customerId <= 0) return;

            // LoyaltyService maps the total spent to a cashback percent, and that percent is
            // written as is, with no comparison against the current value.
            LoyaltyService.DetermineCustomerTier(totalSpent, out _, out decimal newCashbackPercent);

            EnsureCustomerTables();
            using (var conn = GetConn())
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE Customers SET CashbackPercent = @cb WHERE Id = @id";
                    cmd.Parameters.AddWithValue("@cb", (double)newCashbackPercent);
                    cmd.Parameters.AddWithValue("@id", customerId);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
