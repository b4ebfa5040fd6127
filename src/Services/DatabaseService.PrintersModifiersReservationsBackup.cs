/*
 * Stores and reads point-of-sale settings and records kept in one SQLite database: printers and
 * the routing of categories to printers, product modifiers, table reservations and payment
 * methods. It also backs up and restores the whole database and lists the backup files. Most
 * public methods call Initialize first, then run one or more parameterized statements on a
 * connection from GetConn, and map rows to model objects through small reader helpers. Booleans
 * are stored as 1 or 0 and reservation times as fixed-format text, and each reader converts them
 * back. Backups use the SQLite online backup API and can also copy the file into the folder named
 * by the ExternalBackupFolder setting, which the backup listing scans as well.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AlteDex.Models;

namespace AlteDex.Services
{
    public static partial class DatabaseService
    {
        // --- PRINTERS CRUD ---
        private static void InsertPrinterInternal(PrinterDevice p, SQLiteConnection conn)
        {
            // Uses the caller's connection and does not call Initialize, so the caller owns
            // connection setup and lifetime. Null text fields are replaced with defaults here so
            // that ReadPrinterDevice, which reads Name, StationType and ConnectionType without a
            // null check, can read the row back.
            using (var c = new SQLiteCommand(@"
                INSERT INTO Printers (
                    Name, StationType, ConnectionType, DriverPrinterName,
                    IpAddress, Port, PaperWidth, AutoCut, OpenDrawer,
                    BuzzerBeep, IsEnabled, IsDefaultCashier
                ) VALUES (
                    @name, @st, @ct, @dpn,
                    @ip, @port, @pw, @ac, @od,
                    @bb, @ie, @idc
                );", conn))
            {
                c.Parameters.AddWithValue("@name", p.Name ?? "Printer");
                // StationType defaults to KITCHEN, so a printer saved without one is a candidate
                // for the kitchen fallback in GetPrinterForCategory once it is enabled.
                c.Parameters.AddWithValue("@st", p.StationType ?? "KITCHEN");
                c.Parameters.AddWithValue("@ct", p.ConnectionType ?? "DRIVER");
                c.Parameters.AddWithValue("@dpn", p.DriverPrinterName ?? "");
                c.Parameters.AddWithValue("@ip", p.IpAddress ?? "");
                c.Parameters.AddWithValue("@port", p.Port);
                c.Parameters.AddWithValue("@pw", p.PaperWidth);
                // Flags are stored as 1 or 0; ReadPrinterDevice turns them back into bools by
                // comparing with 1, so any other stored value reads as false.
                c.Parameters.AddWithValue("@ac", p.AutoCut ? 1 : 0);
                c.Parameters.AddWithValue("@od", p.OpenDrawer ? 1 : 0);
                c.Parameters.AddWithValue("@bb", p.BuzzerBeep ? 1 : 0);
                c.Parameters.AddWithValue("@ie", p.IsEnabled ? 1 : 0);
                c.Parameters.AddWithValue("@idc", p.IsDefaultCashier ? 1 : 0);
                c.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the printer first and then detaches every category that routed to it, both on
        /// the same connection.
        /// </summary>
        public static void DeletePrinter(int id)
        {
            Initialize();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("DELETE FROM Printers WHERE Id = @id;", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }

                // Setting PrinterId to 0 marks a category as having no assigned printer.
                // GetPrinterForCategory only looks up ids above 0, so these categories fall
                // through to its kitchen and cashier fallbacks instead of pointing at a row that
                // no longer exists.
                using (var cmd = new SQLiteCommand("UPDATE Categories SET PrinterId = 0 WHERE PrinterId = @id;", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the printer id as given, without checking that the printer exists; passing 0
        /// clears the assignment. An unknown category id updates no rows and raises no error.
        /// </summary>
        public static void UpdateCategoryPrinter(int categoryId, int printerId)
        {
            Initialize();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("UPDATE Categories SET PrinterId = @pid WHERE Id = @cid;", conn))
                {
                    cmd.Parameters.AddWithValue("@pid", printerId);
                    cmd.Parameters.AddWithValue("@cid", categoryId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Picks the printer for a category's items from three sources in order: the category's own
        /// printer if it exists and is enabled, then an enabled printer with StationType KITCHEN,
        /// then the result of GetDefaultCashierPrinter. For example, a category with PrinterId 3
        /// whose printer 3 is disabled skips the first source and gets an enabled kitchen printer
        /// if one exists.
        /// </summary>
        public static PrinterDevice GetPrinterForCategory(int categoryId)
        {
            Initialize();
            using (var conn = GetConn())
            {
                int printerId = 0;
                using (var cmd = new SQLiteCommand("SELECT PrinterId FROM Categories WHERE Id = @cid LIMIT 1;", conn))
                {
                    cmd.Parameters.AddWithValue("@cid", categoryId);
                    object o = cmd.ExecuteScalar();
                    // A missing category makes ExecuteScalar return null and a NULL column returns
                    // DBNull; both leave printerId at 0, which skips the direct lookup.
                    if (o != null && o != DBNull.Value)
                    {
                        printerId = Convert.ToInt32(o);
                    }
                }

                if (printerId > 0)
                {
                    PrinterDevice dev = GetPrinterById(printerId);
                    // A printer that exists but is disabled is treated like no assignment, and the
                    // search moves on.
                    if (dev != null && dev.IsEnabled) return dev;
                }

                // With several enabled kitchen printers, this query does not fix which one is
                // returned.
                using (var cmd = new SQLiteCommand("SELECT * FROM Printers WHERE StationType = 'KITCHEN' AND IsEnabled = 1 LIMIT 1;", conn))
                {
                    using (SQLiteDataReader rd = cmd.ExecuteReader())
                    {
                        if (rd.Read()) return ReadPrinterDevice(rd);
                    }
                }

                // Reached when there is neither an enabled assigned printer nor an enabled kitchen
                // printer.
                return GetDefaultCashierPrinter();
            }
        }

        /// <summary>
        /// Maps the current row of a Printers result by column name, so it works with SELECT *
        /// whatever the column order. DriverPrinterName and IpAddress become empty strings when
        /// NULL; the other columns are read directly and must be non-NULL values of the types read.
        /// </summary>
        private static PrinterDevice ReadPrinterDevice(SQLiteDataReader r)
        {
            return new PrinterDevice
            {
                Id = r.GetInt32(r.GetOrdinal("Id")),
                Name = r.GetString(r.GetOrdinal("Name")),
                StationType = r.GetString(r.GetOrdinal("StationType")),
                ConnectionType = r.GetString(r.GetOrdinal("ConnectionType")),
                DriverPrinterName = r.IsDBNull(r.GetOrdinal("DriverPrinterName")) ? "" : r.GetString(r.GetOrdinal("DriverPrinterName")),
                IpAddress = r.IsDBNull(r.GetOrdinal("IpAddress")) ? "" : r.GetString(r.GetOrdinal("IpAddress")),
                Port = r.GetInt32(r.GetOrdinal("Port")),
                PaperWidth = r.GetInt32(r.GetOrdinal("PaperWidth")),
                AutoCut = r.GetInt32(r.GetOrdinal("AutoCut")) == 1,
                OpenDrawer = r.GetInt32(r.GetOrdinal("OpenDrawer")) == 1,
                BuzzerBeep = r.GetInt32(r.GetOrdinal("BuzzerBeep")) == 1,
                IsEnabled = r.GetInt32(r.GetOrdinal("IsEnabled")) == 1,
                IsDefaultCashier = r.GetInt32(r.GetOrdinal("IsDefaultCashier")) == 1
            };
        }

        // --- MODIFIERS CRUD ---
        public static List<ProductModifier> GetAllModifiers()
        {
            // Returns only modifiers marked available, cheapest first and by name when prices are
            // equal; unavailable ones are listed only by GetAllModifiersAdmin.
            Initialize();
            List<ProductModifier> list = new List<ProductModifier>();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("SELECT * FROM Modifiers WHERE IsAvailable = 1 ORDER BY Price ASC, Name ASC;", conn))
                {
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Price is read as a double and converted to decimal, so the column is
                            // expected to hold a REAL value; SaveModifier writes it from the
                            // model's decimal Price.
                            list.Add(new ProductModifier
                            {
                                Id = rd.GetInt32(rd.GetOrdinal("Id")),
                                Name = rd.GetString(rd.GetOrdinal("Name")),
                                Price = Convert.ToDecimal(rd.GetDouble(rd.GetOrdinal("Price"))),
                                CategoryId = rd.GetInt32(rd.GetOrdinal("CategoryId")),
                                IsAvailable = rd.GetInt32(rd.GetOrdinal("IsAvailable")) == 1
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Filters the available-modifier list in memory: a modifier with CategoryId 0 applies to
        /// every category, and any other must match exactly. For categoryId 5 and modifiers with
        /// CategoryId 0, 5 and 7, the first two are returned, still in price-then-name order.
        /// Initialize is reached through GetAllModifiers.
        /// </summary>
        public static List<ProductModifier> GetModifiersForCategory(int categoryId)
        {
            var all = GetAllModifiers();
            var filtered = new List<ProductModifier>();
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].CategoryId == 0 || all[i].CategoryId == categoryId)
                {
                    filtered.Add(all[i]);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Id 0 means a new modifier and inserts a row; any other id updates that row, and an id
        /// with no row changes nothing. The new row's id is not written back into m, so saving the
        /// same object again inserts another row.
        /// </summary>
        public static void SaveModifier(ProductModifier m)
        {
            Initialize();
            using (var conn = GetConn())
            {
                if (m.Id == 0)
                {
                    using (var cmd = new SQLiteCommand("INSERT INTO Modifiers (Name, Price, CategoryId, IsAvailable) VALUES (@n, @p, @c, @a);", conn))
                    {
                        cmd.Parameters.AddWithValue("@n", m.Name);
                        cmd.Parameters.AddWithValue("@p", m.Price);
                        cmd.Parameters.AddWithValue("@c", m.CategoryId);
                        cmd.Parameters.AddWithValue("@a", m.IsAvailable ? 1 : 0);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (var cmd = new SQLiteCommand("UPDATE Modifiers SET Name = @n, Price = @p, CategoryId = @c, IsAvailable = @a WHERE Id = @id;", conn))
                    {
                        cmd.Parameters.AddWithValue("@n", m.Name);
                        cmd.Parameters.AddWithValue("@p", m.Price);
                        cmd.Parameters.AddWithValue("@c", m.CategoryId);
                        cmd.Parameters.AddWithValue("@a", m.IsAvailable ? 1 : 0);
                        cmd.Parameters.AddWithValue("@id", m.Id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Lists every modifier, available or not, with the name of its category attached. The LEFT
        /// JOIN keeps modifiers whose CategoryId matches no category, such as 0 for modifiers
        /// shared by all categories, and their CategoryName stays empty.
        /// </summary>
        public static List<ProductModifier> GetAllModifiersAdmin()
        {
            Initialize();
            List<ProductModifier> list = new List<ProductModifier>();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("SELECT m.*, c.Name as CategoryName FROM Modifiers m LEFT JOIN Categories c ON m.CategoryId = c.Id ORDER BY m.Price ASC, m.Name ASC;", conn))
                {
                    using (var rd = cmd.ExecuteReader())
                    {
                        // The position of the CategoryName column is looked up once before the
                        // loop; if the lookup throws, the index stays -1 and every CategoryName is
                        // set to an empty string.
                        int catNameIdx = -1;
                        try { catNameIdx = rd.GetOrdinal("CategoryName"); } catch { }

                        while (rd.Read())
                        {
                            list.Add(new ProductModifier
                            {
                                Id = rd.GetInt32(rd.GetOrdinal("Id")),
                                Name = rd.GetString(rd.GetOrdinal("Name")),
                                Price = Convert.ToDecimal(rd.GetDouble(rd.GetOrdinal("Price"))),
                                CategoryId = rd.GetInt32(rd.GetOrdinal("CategoryId")),
                                IsAvailable = rd.GetInt32(rd.GetOrdinal("IsAvailable")) == 1,
                                CategoryName = (catNameIdx >= 0 && !rd.IsDBNull(catNameIdx)) ? rd.GetString(catNameIdx) : ""
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Removes the row outright, unlike ToggleModifierAvailability, which keeps it and only
        /// hides it.
        /// </summary>
        public static void DeleteModifier(int id)
        {
            Initialize();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("DELETE FROM Modifiers WHERE Id = @id;", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// IsAvailable 0 removes the modifier from GetAllModifiers and GetModifiersForCategory,
        /// while GetAllModifiersAdmin still lists it, so it can be switched back on.
        /// </summary>
        public static void ToggleModifierAvailability(int id, bool isAvailable)
        {
            Initialize();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("UPDATE Modifiers SET IsAvailable = @a WHERE Id = @id;", conn))
                {
                    cmd.Parameters.AddWithValue("@a", isAvailable ? 1 : 0);
                    cmd.Parameters.AddWithValue("@id", id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // --- TABLE RESERVATIONS ---
        public static List<TableReservation> GetActiveReservations()
        {
            Initialize();
            List<TableReservation> list = new List<TableReservation>();
            using (var conn = GetConn())
            {
                // Only rows whose Status is exactly 'Active' are returned. SaveReservation stores
                // ReservedFor as fixed-width, year-first text, so sorting that text ascending puts
                // the earliest reservation first.
                using (var cmd = new SQLiteCommand("SELECT * FROM TableReservations WHERE Status = 'Active' ORDER BY ReservedFor ASC;", conn))
                {
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            list.Add(ReadReservation(rd));
                        }
                    }
                }
            }
            return list;
        }

        public static TableReservation GetReservationForTable(int tableId)
        {
            Initialize();
            using (var conn = GetConn())
            {
                // Returns the earliest active reservation for the table, or null when there is
                // none; later active reservations for the same table are not returned.
                using (var cmd = new SQLiteCommand("SELECT * FROM TableReservations WHERE TableId = @tid AND Status = 'Active' ORDER BY ReservedFor ASC LIMIT 1;", conn))
                {
                    cmd.Parameters.AddWithValue("@tid", tableId);
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (rd.Read()) return ReadReservation(rd);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Id 0 inserts a new reservation together with its creator and creation time; any other id
        /// updates the booking details but leaves CreatedBy and CreatedAt as first stored. Status
        /// defaults to Active when null, so a new reservation without a status appears in the
        /// active lists.
        /// </summary>
        public static void SaveReservation(TableReservation res)
        {
            Initialize();
            using (var conn = GetConn())
            {
                if (res.Id == 0)
                {
                    using (var cmd = new SQLiteCommand(@"
                        INSERT INTO TableReservations 
                        (TableId, TableNumber, GuestName, Phone, GuestCount, ReservedFor, DepositAmount, Notes, Status, CreatedBy, CreatedAt)
                        VALUES (@tid, @tnum, @gn, @ph, @gc, @rf, @da, @nt, @st, @cb, @ca);", conn))
                    {
                        cmd.Parameters.AddWithValue("@tid", res.TableId);
                        cmd.Parameters.AddWithValue("@tnum", res.TableNumber ?? "");
                        cmd.Parameters.AddWithValue("@gn", res.GuestName ?? "");
                        cmd.Parameters.AddWithValue("@ph", res.Phone ?? "");
                        cmd.Parameters.AddWithValue("@gc", res.GuestCount);
                        // Times are written as text: four-digit year, month and day, then 24-hour
                        // time to the second. Fractions of a second are dropped, and
                        // ReadReservation parses this text back with DateTime.Parse.
                        cmd.Parameters.AddWithValue("@rf", res.ReservedFor.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.Parameters.AddWithValue("@da", res.DepositAmount);
                        cmd.Parameters.AddWithValue("@nt", res.Notes ?? "");
                        cmd.Parameters.AddWithValue("@st", res.Status ?? "Active");
                        cmd.Parameters.AddWithValue("@cb", res.CreatedBy ?? "");
                        cmd.Parameters.AddWithValue("@ca", res.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (var cmd = new SQLiteCommand(@"
                        UPDATE TableReservations SET 
                        TableId = @tid, TableNumber = @tnum, GuestName = @gn, Phone = @ph, GuestCount = @gc,
                        ReservedFor = @rf, DepositAmount = @da, Notes = @nt, Status = @st
                        WHERE Id = @id;", conn))
                    {
                        cmd.Parameters.AddWithValue("@tid", res.TableId);
                        cmd.Parameters.AddWithValue("@tnum", res.TableNumber ?? "");
                        cmd.Parameters.AddWithValue("@gn", res.GuestName ?? "");
                        cmd.Parameters.AddWithValue("@ph", res.Phone ?? "");
                        cmd.Parameters.AddWithValue("@gc", res.GuestCount);
                        cmd.Parameters.AddWithValue("@rf", res.ReservedFor.ToString("yyyy-MM-dd HH:mm:ss"));
                        cmd.Parameters.AddWithValue("@da", res.DepositAmount);
                        cmd.Parameters.AddWithValue("@nt", res.Notes ?? "");
                        cmd.Parameters.AddWithValue("@st", res.Status ?? "Active");
                        cmd.Parameters.AddWithValue("@id", res.Id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Writes whatever status string is given; any value other than 'Active' drops the
        /// reservation from GetActiveReservations and GetReservationForTable.
        /// </summary>
        public static void UpdateReservationStatus(int reservationId, string status)
        {
            Initialize();
            using (var conn = GetConn())
            {
                using (var cmd = new SQLiteCommand("UPDATE TableReservations SET Status = @st WHERE Id = @id;", conn))
                {
                    cmd.Parameters.AddWithValue("@st", status);
                    cmd.Parameters.AddWithValue("@id", reservationId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps the current TableReservations row. Phone, Notes and CreatedBy may be NULL and
        /// become empty strings; TableNumber, GuestName and Status are read directly, and
        /// SaveReservation never writes NULL into them.
        /// </summary>
        private static TableReservation ReadReservation(SQLiteDataReader r)
        {
            return new TableReservation
            {
                Id = r.GetInt32(r.GetOrdinal("Id")),
                TableId = r.GetInt32(r.GetOrdinal("TableId")),
                TableNumber = r.GetString(r.GetOrdinal("TableNumber")),
                GuestName = r.GetString(r.GetOrdinal("GuestName")),
                Phone = r.IsDBNull(r.GetOrdinal("Phone")) ? "" : r.GetString(r.GetOrdinal("Phone")),
                GuestCount = r.GetInt32(r.GetOrdinal("GuestCount")),
                ReservedFor = DateTime.Parse(r.GetString(r.GetOrdinal("ReservedFor"))),
                DepositAmount = Convert.ToDecimal(r.GetDouble(r.GetOrdinal("DepositAmount"))),
                Notes = r.IsDBNull(r.GetOrdinal("Notes")) ? "" : r.GetString(r.GetOrdinal("Notes")),
                Status = r.GetString(r.GetOrdinal("Status")),
                CreatedBy = r.IsDBNull(r.GetOrdinal("CreatedBy")) ? "" : r.GetString(r.GetOrdinal("CreatedBy")),
                CreatedAt = DateTime.Parse(r.GetString(r.GetOrdinal("CreatedAt")))
            };
        }

        // ==================== DATABASE BACKUP & RESTORE ====================

        public static string GetBackupFolderPath()
        {
            // The folder sits under the current user's roaming application-data folder and is
            // created if missing, so callers can write into the returned path at once.
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string backupFolder = Path.Combine(appData, "DEPOS", "Backups");
            if (!Directory.Exists(backupFolder))
            {
                Directory.CreateDirectory(backupFolder);
            }
            return backupFolder;
        }

        /// <summary>
        /// Creates a live backup using the SQLite BackupDatabase API even while the POS is open.
        /// If customDestPath is provided (e.g. from SaveFileDialog), it saves directly to that exact path.
        /// </summary>
        public static string BackupDatabase(string customDestPath = null)
        {
            string backupFolder = GetBackupFolderPath();
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // Without a custom path, the file goes to the local backup folder with a timestamp of
            // year, month, day, an underscore, then hours, minutes and seconds. Names therefore
            // sort in time order, and two backups made in the same second get the same name.
            string destPath = !string.IsNullOrEmpty(customDestPath) ? customDestPath : Path.Combine(backupFolder, $"depos_backup_{timestamp}.db");

            // Ensure the target directory exists (if custom path from dialog)
            string dir = Path.GetDirectoryName(destPath);
            // GetDirectoryName returns an empty string for a bare file name; then no folder is
            // created.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            using (var conn = GetConn())
            {
                using (var dest = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = destPath, Version = 3 }.ConnectionString))
                {
                    dest.Open();
                    // Copies the live main database into the destination's main database with the
                    // SQLite online backup API; -1 pages copies everything in a single step. The
                    // destination connection is disposed before the file is copied anywhere else.
                    conn.BackupDatabase(dest, "main", "main", -1, null, 0);
                }
            }

            // Also push a copy to the external configured backup folder if set
            try
            {
                // The external copy is best effort: any failure, such as an unreachable folder, is
                // swallowed and the local path is still returned. The copy keeps the backup's file
                // name and overwrites a file of that name. A custom path whose name does not match
                // the backup name pattern is copied but not listed later by GetBackupFiles.
                string ext = GetSetting("ExternalBackupFolder", "");
                if (!string.IsNullOrEmpty(ext))
                {
                    if (!Directory.Exists(ext)) Directory.CreateDirectory(ext);
                    string fname = Path.GetFileName(destPath);
                    string extPath = Path.Combine(ext, fname);
                    File.Copy(destPath, extPath, true);
                }
            }
            catch { }

            return destPath;
        }

        /// <summary>
        /// Overwrites the live database from a backup file using the SQLite BackupDatabase API.
        /// </summary>
        public static bool RestoreDatabase(string backupFilePath)
        {
            // Returns false without touching the live database when the path is empty or the file
            // is missing.
            if (string.IsNullOrEmpty(backupFilePath) || !File.Exists(backupFilePath)) return false;

            try
            {
                // Close currently pooled connections so file is not locked
                SQLiteConnection.ClearAllPools();

                // FailIfMissing keeps SQLite from creating an empty database at the path, which
                // would otherwise be copied over the live data.
                using (var source = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = backupFilePath, Version = 3, FailIfMissing = true }.ConnectionString))
                {
                    using (var currentConn = GetConn())
                    {
                        source.Open();
                        // The direction is the reverse of BackupDatabase: the backup file is the
                        // source and the live database the destination, so all current contents
                        // are replaced by the backup's. Any exception, including a file that is
                        // not a valid database, is caught and reported only as false.
                        source.BackupDatabase(currentConn, "main", "main", -1, null, 0);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns all saved .db backup files sorted by newest first.
        /// Scans both local AppData\Backups and the configured external backup folder.
        /// </summary>
        public static List<BackupFileInfo> GetBackupFiles()
        {
            List<BackupFileInfo> list = new List<BackupFileInfo>();
            // Paths are compared without regard to case, so when the external folder is the local
            // folder each file is listed once, under its local entry.
            HashSet<string> addedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 1. Scan local AppData backups
            string localFolder = GetBackupFolderPath();
            if (Directory.Exists(localFolder))
            {
                try
                {
                    var dirInfo = new DirectoryInfo(localFolder);
                    // Only files matching the backup name pattern are picked up. A failure while
                    // scanning this folder is swallowed, and the external folder is still scanned.
                    var files = dirInfo.GetFiles("depos_backup_*.db").OrderByDescending(f => f.CreationTime).ToList();
                    foreach (var f in files)
                    {
                        if (addedPaths.Add(f.FullName))
                        {
                            list.Add(new BackupFileInfo
                            {
                                FileName = f.Name,
                                FullPath = f.FullName,
                                FileSizeBytes = f.Length,
                                CreatedAt = f.CreationTime
                            });
                        }
                    }
                }
                catch { }
            }

            // 2. Scan external configured backup folder
            try
            {
                string ext = GetSetting("ExternalBackupFolder", "");
                if (!string.IsNullOrEmpty(ext) && Directory.Exists(ext))
                {
                    var extDirInfo = new DirectoryInfo(ext);
                    var extFiles = extDirInfo.GetFiles("depos_backup_*.db").OrderByDescending(f => f.CreationTime).ToList();
                    foreach (var f in extFiles)
                    {
                        if (addedPaths.Add(f.FullName))
                        {
                            // External entries get a fixed suffix on the display name so the two
                            // sources can be told apart; FullPath stays the real file path, which
                            // RestoreDatabase needs.
                            list.Add(new BackupFileInfo
                            {
                                FileName = f.Name + " (Tashqi)",
                                FullPath = f.FullName,
                                FileSizeBytes = f.Length,
                                CreatedAt = f.CreationTime
                            });
                        }
                    }
                }
            }
            catch { }

            // The two per-folder orderings are merged by sorting the combined list again by
            // creation time, newest first.
            return list.OrderByDescending(x => x.CreatedAt).ToList();
        }

        /// <summary>
        /// Tests if a database file exists and can be opened. Can point to a local file or UNC network share path.
        /// </summary>
        public static bool TestDatabaseConnection(string dbPathOrUnc)
        {
            // Checks only the path it is given and never the configured database. Empty input or a
            // missing file returns false before any connection is made.
            if (string.IsNullOrEmpty(dbPathOrUnc)) return false;
            try
            {
                if (!File.Exists(dbPathOrUnc)) return false;

                // FailIfMissing keeps Open from creating a new file; the path goes into the
                // connection string unchanged.
                using (var conn = new SQLiteConnection($"Data Source={dbPathOrUnc};Version=3;FailIfMissing=True;"))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // COUNT(*) always returns one row, so a result means the file opened and
                        // its schema table could be read. A file SQLite cannot read as a database
                        // throws instead, and the catch turns that into false.
                        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
                        object qVal = cmd.ExecuteScalar();
                        return qVal != null;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns payment methods ordered by SortOrder, with ties broken by Id; onlyActive limits
        /// the list to rows with IsActive 1.
        /// </summary>
        public static List<PaymentMethodItem> GetAllPaymentMethods(bool onlyActive = false)
        {
            List<PaymentMethodItem> list = new List<PaymentMethodItem>();
            using (var conn = GetConn())
            {
                // The seeding step runs on the same connection before the query, so the returned
                // list includes anything it adds.
                SeedDefaultPaymentMethodsInternal(conn);
                string q = onlyActive 
                    ? "SELECT * FROM PaymentMethods WHERE IsActive = 1 ORDER BY SortOrder ASC, Id ASC;" 
                    : "SELECT * FROM PaymentMethods ORDER BY SortOrder ASC, Id ASC;";
                
                using (var cmd = new SQLiteCommand(q, conn))
                {
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            list.Add(new PaymentMethodItem
                            {
                                Id = rd.GetInt32(rd.GetOrdinal("Id")),
                                Name = rd.GetString(rd.GetOrdinal("Name")),
                                CategoryType = rd.GetString(rd.GetOrdinal("CategoryType")),
                                IsActive = rd.GetInt32(rd.GetOrdinal("IsActive")) == 1,
                                SortOrder = rd.GetInt32(rd.GetOrdinal("SortOrder"))
                            });
                        }
                    }
                }
            }
            return list;
        }
    }
}
