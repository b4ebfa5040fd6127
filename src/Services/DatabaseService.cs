/*
 * Finds or migrates the SQLite database file under the user's application-data folder, builds a
 * connection string for it, and creates or upgrades the schema before the rest of the class reads
 * data. The static constructor calls Initialize. Under a lock, Initialize resolves the path,
 * enables WAL, creates tables, adds columns, seeds data and hashes PINs in that order, and each
 * step opens its own short-lived connection through GetConn. _dbPath and _connStr are shared
 * static state: GetConnStr fills them once, SetCustomDatabasePath replaces them, and every later
 * connection reads them. The schema steps can run again on each start: tables use IF NOT EXISTS, a
 * column addition that fails is ignored, and seeding first checks for existing rows.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Data.SQLite;           // NuGet: System.Data.SQLite.Core

namespace AlteDex.Services
{
    /// <summary>
    /// SQLite via System.Data.SQLite.
    ///
    /// NuGet required:
    ///   1. System.Data.SQLite.Core   (Version 1.0.x)
    ///   OR install via VS: Tools → NuGet → Search "System.Data.SQLite.Core" → Install
    /// </summary>
    public static partial class DatabaseService
    {
        // ---- path & connection -------------------------------------------
        private static string _dbPath;
        /// <summary>
        /// Cached connection string. Once it is non-empty, GetConnStr returns it without touching
        /// the file system, so together with _dbPath it marks the path as resolved.
        /// </summary>
        private static string _connStr;
        /// <summary>
        /// Only Initialize uses this lock, to keep the first run of the schema steps to one thread.
        /// </summary>
        private static readonly object _initLock = new object();
        /// <summary>
        /// Set to true inside the lock before the steps run, so any later call to Initialize
        /// returns at once, including a nested call made from inside those steps.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Runs on first access to any static member, so callers get a prepared database without
        /// calling Initialize themselves.
        /// </summary>
        static DatabaseService()
        {
            Initialize();
        }

        /// <summary>
        /// Resolves the path on the first call. Example: if only &lt;AppData&gt;\AlteDex exists,
        /// that folder is renamed to &lt;AppData&gt;\DEPOS. Then, if DEPOS\depos.db is missing but
        /// DEPOS\altedex.db exists, that file is renamed too. The result is "Data
        /// Source=&lt;AppData&gt;\DEPOS\depos.db;Version=3;BusyTimeout=5000;". If either move
        /// throws, the old folder or old file name is used instead.
        /// </summary>
        private static string GetConnStr()
        {
            if (string.IsNullOrEmpty(_connStr))
            {
                string appData  = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string newDir   = Path.Combine(appData, "DEPOS");
                string legacyDir = Path.Combine(appData, "AlteDex");
                // One-time migration: if legacy folder exists and new one does not, rename.
                if (!Directory.Exists(newDir) && Directory.Exists(legacyDir))
                {
                    try { Directory.Move(legacyDir, newDir); }
                    catch { newDir = legacyDir; /* если не удалось — остаёмся в старой папке */ }
                }
                // Creates the folder when neither folder existed and does nothing when it already
                // exists, so the file path below always has a parent directory.
                Directory.CreateDirectory(newDir);
                _dbPath = Path.Combine(newDir, "depos.db");
                // Migrate individual legacy db file as well
                string legacyDb = Path.Combine(newDir, "altedex.db");
                // The file is renamed only when depos.db is absent, so an existing depos.db is
                // never replaced by the legacy file.
                if (!File.Exists(_dbPath) && File.Exists(legacyDb))
                {
                    // When the rename fails, _dbPath points at the legacy file name, so data is
                    // still opened where it already lies.
                    try { File.Move(legacyDb, _dbPath); } catch { _dbPath = legacyDb; }
                }
                _connStr = $"Data Source={_dbPath};Version=3;BusyTimeout=5000;";
            }
            return _connStr;
        }

        /// <summary>Returns the absolute path of the active SQLite database file.</summary>
        public static string GetDatabasePath()
        {
            // GetConnStr sets _dbPath as a side effect. If a custom path was set earlier, _dbPath
            // is already non-empty and is returned as it is.
            if (string.IsNullOrEmpty(_dbPath)) GetConnStr(); // ensures _dbPath is set
            return _dbPath;
        }

        /// <summary>Overrides the default db path.</summary>
        public static void SetCustomDatabasePath(string customPath)
        {
            // Null or empty input is ignored and the current path stays active.
            if (string.IsNullOrEmpty(customPath)) return;
            // Close connections in pool to allow file replacement
            SQLiteConnection.ClearAllPools();
            // Both fields are replaced together. Because _connStr is now non-empty, GetConnStr
            // will not resolve the default folder again, and every later GetConn opens the custom
            // file.
            _dbPath  = customPath;
            _connStr = $"Data Source={_dbPath};Version=3;BusyTimeout=5000;";
        }

        public static void Initialize()
        {
            // Once the first run has finished, this check returns without taking the lock.
            if (_initialized) return;
            // Prevent parallel first-time table creation.
            lock (_initLock)
            {
                // Second check inside the lock: a thread that waited while another thread ran the
                // steps sees the flag and leaves.
                if (_initialized) return;
                _initialized = true;

                // Resolves the folder and file, and migrates them if needed, before any step below
                // opens a connection.
                GetConnStr(); // sets _dbPath
                EnableWalMode();
                // Order matters here. CreateTables makes the tables that MigrateSchema alters and
                // that the later steps read. MigrateSchema must run before MigrateLegacyPins,
                // because older files only gain the PinSalt column there.
                CreateTables();
                MigrateSchema();
                SeedIfEmpty();
                GetAllPrinters(); // seeds the default printers on a clean database
                // Migration of plaintext PINs to salted hashes. Runs on every launch.
                MigrateLegacyPins();
            }
        }

        // ---- WAL mode + concurrency-safe connection factory ----------

        /// <summary>
        /// Sets WAL journal mode once at startup. WAL allows concurrent readers
        /// while a single writer holds a transaction, reducing
        /// "database is locked" errors when other work runs in parallel
        /// with the UI thread.
        /// </summary>
        private static void EnableWalMode()
        {
            try
            {
                using var conn = GetConn();
                // SQLite stores WAL mode in the database file, so later connections pick it up.
                // The synchronous and busy_timeout settings apply per connection, so they affect
                // only this one.
                Exec("PRAGMA journal_mode=WAL;", conn);
                Exec("PRAGMA synchronous=NORMAL;", conn); // faster and still safe with WAL
                Exec("PRAGMA busy_timeout=5000;", conn);   // 5s before SQLITE_BUSY
            }
            catch { /* non-fatal: WAL is an optimisation, plain journal still works */ }
        }

        /// <summary>
        /// Every connection in this file should be created through here so we
        /// never forget to set busy_timeout (otherwise concurrent writes throw
        /// instant "database is locked" instead of waiting briefly for the lock).
        /// </summary>
        private static SQLiteConnection GetConn()
        {
            // Returns an open connection that the caller owns and must dispose. Every method in
            // this file wraps it in using.
            var conn = new SQLiteConnection(GetConnStr());
            conn.Open();
            // busy_timeout is per-connection in SQLite — must be set on every new connection.
            try { using (var c = new SQLiteCommand("PRAGMA busy_timeout=5000;", conn)) c.ExecuteNonQuery(); }
            catch { }
            return conn;
        }

        // ---- helpers -------------------------------------------------------
        private static void Exec(string sql, SQLiteConnection conn)
        {
            // Runs a statement without parameters and discards the affected-row count. It is used
            // only for fixed SQL text in this file.
            using var cmd = new SQLiteCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        // Migrate existing DB — add new columns if missing
        private static void MigrateSchema()
        {
            // One connection serves every ALTER. SQLite rejects ADD COLUMN for a column that
            // already exists, so each statement has its own try and an existing column is just
            // skipped while the next ALTER still runs. On a fresh file some of these fail in that
            // way, because CreateTables already declares PinSalt, IsSentToKitchen, WeightKg,
            // Category and the receipt payment and staff columns.
            using var conn = GetConn();
            // ADD COLUMN with NOT NULL needs a default, so existing rows get a value. Older
            // employees get '', which MigrateLegacyPins treats as not yet hashed.
            try { Exec("ALTER TABLE Employees ADD COLUMN PinSalt TEXT NOT NULL DEFAULT '';", conn); } catch { }
            try { Exec("ALTER TABLE Receipts ADD COLUMN CancelReason TEXT NOT NULL DEFAULT '';", conn); } catch { }
            try { Exec("ALTER TABLE Receipts ADD COLUMN CancelledBy TEXT NOT NULL DEFAULT '';", conn); } catch { }
            // Order lines that existed before this column get 0 in IsSentToKitchen.
            try { Exec("ALTER TABLE ActiveOrderItems ADD COLUMN IsSentToKitchen INTEGER NOT NULL DEFAULT 0;", conn); } catch { }
            try { Exec("ALTER TABLE Shifts ADD COLUMN DeclaredCash REAL NOT NULL DEFAULT 0;", conn); } catch { }
            try { Exec("ALTER TABLE Shifts ADD COLUMN DifferenceCash REAL NOT NULL DEFAULT 0;", conn); } catch { }
            // Categories that existed before this column get PrinterId 0.
            try { Exec("ALTER TABLE Categories ADD COLUMN PrinterId INTEGER NOT NULL DEFAULT 0;", conn); } catch { }
            // Fiscal IKPU / MXIK package code per product
            try { Exec("ALTER TABLE Products ADD COLUMN IkpuCode TEXT DEFAULT '05610001001000000';", conn); } catch { }
            // These Products columns are nullable with defaults, so existing rows, and inserts
            // that leave them out, receive the values shown.
            try { Exec("ALTER TABLE Products ADD COLUMN PackageCode TEXT DEFAULT '796';", conn); } catch { }
            try { Exec("ALTER TABLE Products ADD COLUMN VatPercent REAL DEFAULT 12.0;", conn); } catch { }
            // Modifier / аддонс (прибавки) support
            try { Exec("ALTER TABLE ActiveOrderItems ADD COLUMN ModifierExtraPrice REAL NOT NULL DEFAULT 0;", conn); } catch { }
            // Per-guest modifier splitting in split-bill mode
            try { Exec("ALTER TABLE ActiveOrderItems ADD COLUMN GuestNumber INTEGER NOT NULL DEFAULT 1;", conn); } catch { }
            // Weight (kg) of weight-sold items
            try { Exec("ALTER TABLE ActiveOrderItems ADD COLUMN WeightKg REAL NOT NULL DEFAULT 0;", conn); } catch { }
            // Category of cash movements
            try { Exec("ALTER TABLE CashMovements ADD COLUMN Category TEXT NOT NULL DEFAULT '';", conn); } catch { }
            // Last error of a failed sync event
            try { Exec("ALTER TABLE SyncQueue ADD COLUMN LastError TEXT NOT NULL DEFAULT '';", conn); } catch { }
            // Split payment amounts per receipt
            try { Exec("ALTER TABLE Receipts ADD COLUMN CashAmount REAL NOT NULL DEFAULT 0;", conn); } catch { }
            // Existing receipts get 0 in each split amount, whatever their PaymentMethod says.
            try { Exec("ALTER TABLE Receipts ADD COLUMN CardAmount REAL NOT NULL DEFAULT 0;", conn); } catch { }
            try { Exec("ALTER TABLE Receipts ADD COLUMN OnlineAmount REAL NOT NULL DEFAULT 0;", conn); } catch { }
            // Service staff attribution per receipt
            try { Exec("ALTER TABLE Receipts ADD COLUMN StaffEmployeeId INTEGER NOT NULL DEFAULT 0;", conn); } catch { }
            // Receipts created before these columns carry 0 and '' as the staff id and name.
            try { Exec("ALTER TABLE Receipts ADD COLUMN StaffEmployeeName TEXT NOT NULL DEFAULT '';", conn); } catch { }
            // PaymentMethods lookup table
            try { Exec(@"CREATE TABLE IF NOT EXISTS PaymentMethods (
                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                        Name TEXT NOT NULL,
                        CategoryType TEXT NOT NULL,
                        IsActive INTEGER NOT NULL DEFAULT 1,
                        SortOrder INTEGER NOT NULL DEFAULT 0
                    );", conn); } catch { }
        }

        /// <summary>
        /// Migrates active employees' PINs from the legacy plaintext format to a
        /// salted hash. Runs on every app start; rows already in the new format
        /// are skipped.
        /// Behaviour:
        ///   * PIN looks like legacy plaintext or PinSalt = ''  → migrate.
        ///   * Otherwise the row is already migrated.
        /// </summary>
        private static void MigrateLegacyPins()
        {
            // The read and all the updates share this one connection.
            using var conn = GetConn();
            // 1. Collect rows that need migration
            var legacy = new List<KeyValuePair<int, string>>(); // (id, plaintextPin)
            // Only active employees are selected, so inactive rows keep whatever PIN format they
            // have.
            using (var sel = new SQLiteCommand(
                    "SELECT Id, PinCode, PinSalt FROM Employees WHERE IsActive=1;", conn))
            using (var r = sel.ExecuteReader())
            {
                while (r.Read())
                {
                    int id  = r.GetInt32(0);
                    string pin  = r.GetString(1);
                    // PinSalt is declared NOT NULL, but a NULL is still read as ''. The row then
                    // counts as unmigrated instead of the read throwing.
                    string salt = r.IsDBNull(2) ? "" : r.GetString(2);
                    // Either condition alone marks the row. A row with a non-empty salt and a PIN
                    // the check does not treat as plaintext is left alone, which stops later
                    // launches from hashing it again.
                    if (SecurityService.IsLegacyPlaintextPin(pin) || string.IsNullOrEmpty(salt))
                        legacy.Add(new KeyValuePair<int, string>(id, pin));
                }
            }
            // 2. Hash + persist each legacy row
            foreach (var kv in legacy)
            {
                // Each row gets a fresh salt of length 16, so employees who share a PIN are hashed
                // with different salts.
                string salt = SecurityService.GenerateSalt(16);
                string hash = SecurityService.HashPin(kv.Value, salt);
                // The reader block above has already closed, so these writes don't overlap an open
                // reader on the same connection. Each UPDATE commits on its own. If one fails
                // partway, earlier rows stay hashed and the rest still qualify on the next launch.
                using var upd = new SQLiteCommand(
                    "UPDATE Employees SET PinCode=@h, PinSalt=@s WHERE Id=@id;", conn);
                upd.Parameters.AddWithValue("@h",  hash);
                upd.Parameters.AddWithValue("@s",  salt);
                upd.Parameters.AddWithValue("@id", kv.Key);
                upd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Every statement uses IF NOT EXISTS, so on an existing file nothing changes. That
        /// includes columns later added to these definitions; MigrateSchema adds those.
        /// </summary>
        private static void CreateTables()
        {
            using var conn = GetConn();
            // PinSalt defaults to '', so an employee inserted without a salt is picked up by
            // MigrateLegacyPins on the next start.
            Exec(@"CREATE TABLE IF NOT EXISTS Employees (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    Role TEXT NOT NULL,
                    RoleType INTEGER NOT NULL,
                    PinCode TEXT NOT NULL,
                    PinSalt TEXT NOT NULL DEFAULT '',
                    AvatarBg TEXT NOT NULL,
                    IsActive INTEGER NOT NULL DEFAULT 1
                );", conn);

            Exec(@"CREATE TABLE IF NOT EXISTS Categories (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    Color TEXT NOT NULL,
                    SortOrder INTEGER NOT NULL DEFAULT 0
                );", conn);

            Exec(@"CREATE TABLE IF NOT EXISTS Products (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    CategoryId INTEGER NOT NULL,
                    Name TEXT NOT NULL,
                    Price REAL NOT NULL,
                    Unit TEXT NOT NULL,
                    IsAvailable INTEGER NOT NULL DEFAULT 1,
                    SortOrder INTEGER NOT NULL DEFAULT 0
                );", conn);

            Exec(@"CREATE TABLE IF NOT EXISTS Zones (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    SortOrder INTEGER NOT NULL DEFAULT 0
                );", conn);

            // Zone holds the zone's text rather than an Id from Zones, so renaming a zone does not
            // update existing tables.
            Exec(@"CREATE TABLE IF NOT EXISTS Tables (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Number TEXT NOT NULL,
                    Zone TEXT NOT NULL,
                    Capacity INTEGER NOT NULL DEFAULT 4
                );", conn);

            // The doubled apostrophe in the Status default is the SQL escape for a single quote
            // inside a string literal. ShiftId is nullable.
            Exec(@"CREATE TABLE IF NOT EXISTS Receipts (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    ReceiptNumber TEXT NOT NULL,
                    TableNumber TEXT NOT NULL,
                    WaiterName TEXT,
                    CashierName TEXT,
                    PaymentMethod TEXT NOT NULL,
                    Subtotal REAL NOT NULL,
                    ServiceFee REAL NOT NULL,
                    GrandTotal REAL NOT NULL,
                    CreatedAt TEXT NOT NULL,
                    Status TEXT NOT NULL DEFAULT 'To''langan',
                    ShiftId INTEGER,
                    DiscountAmount REAL NOT NULL DEFAULT 0,
                    GuestCount INTEGER NOT NULL DEFAULT 0,
                    CashAmount REAL NOT NULL DEFAULT 0,
                    CardAmount REAL NOT NULL DEFAULT 0,
                    OnlineAmount REAL NOT NULL DEFAULT 0,
                    StaffEmployeeId INTEGER NOT NULL DEFAULT 0,
                    StaffEmployeeName TEXT NOT NULL DEFAULT ''
                );", conn);

            // ClosedAt is nullable, while the totals start at 0 and Status has a text default.
            Exec(@"CREATE TABLE IF NOT EXISTS Shifts (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    EmployeeId INTEGER NOT NULL,
                    EmployeeName TEXT NOT NULL,
                    StartedAt TEXT NOT NULL,
                    ClosedAt TEXT,
                    TotalCash REAL NOT NULL DEFAULT 0,
                    TotalCard REAL NOT NULL DEFAULT 0,
                    TotalOnline REAL NOT NULL DEFAULT 0,
                    TotalServiceFee REAL NOT NULL DEFAULT 0,
                    TotalReceipts INTEGER NOT NULL DEFAULT 0,
                    Status TEXT NOT NULL DEFAULT 'Ochiq'
                );", conn);

            // Key is the primary key, so each setting name holds exactly one value, and a plain
            // INSERT of an existing key fails.
            Exec(@"CREATE TABLE IF NOT EXISTS TenantSettings (
                    Key TEXT PRIMARY KEY,
                    Value TEXT NOT NULL
                );", conn);

            // ShiftId is nullable; Amount, Reason and EmployeeName must be supplied.
            Exec(@"CREATE TABLE IF NOT EXISTS CashMovements (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    ShiftId INTEGER,
                    Type TEXT NOT NULL,
                    Amount REAL NOT NULL,
                    Reason TEXT NOT NULL,
                    Category TEXT NOT NULL DEFAULT '',
                    EmployeeName TEXT NOT NULL,
                    CreatedAt TEXT NOT NULL
                );", conn);

            // Items reach their receipt only through the ReceiptId value, and there is no
            // foreign-key constraint.
            Exec(@"CREATE TABLE IF NOT EXISTS ReceiptItems (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    ReceiptId INTEGER NOT NULL,
                    ProductName TEXT NOT NULL,
                    Price REAL NOT NULL,
                    Quantity INTEGER NOT NULL,
                    Total REAL NOT NULL
                );", conn);

            // New events start as 'Pending' with RetryCount 0, and SyncedAt stays NULL until it is
            // set.
            Exec(@"CREATE TABLE IF NOT EXISTS SyncQueue (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    TenantId TEXT NOT NULL,
                    BranchId TEXT NOT NULL,
                    EventType TEXT NOT NULL,
                    PayloadJson TEXT NOT NULL,
                    Status TEXT NOT NULL DEFAULT 'Pending',
                    RetryCount INTEGER NOT NULL DEFAULT 0,
                    CreatedAt TEXT NOT NULL,
                    SyncedAt TEXT
                );", conn);

            // ---- Live active-order persistence ---------------
            // Open orders are kept in these tables so they survive a restart.
            Exec(@"CREATE TABLE IF NOT EXISTS ActiveOrders (
                    TableId INTEGER PRIMARY KEY,
                    Status INTEGER NOT NULL DEFAULT 1,
                    WaiterName TEXT,
                    GuestCount INTEGER NOT NULL DEFAULT 1,
                    TotalAmount REAL NOT NULL DEFAULT 0,
                    OpenedAt TEXT
                );", conn);
            // Child rows of an active order. ModifierExtraPrice and GuestNumber
            // are added by MigrateSchema.
            Exec(@"CREATE TABLE IF NOT EXISTS ActiveOrderItems (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    TableId INTEGER NOT NULL,
                    ProductId INTEGER NOT NULL,
                    ProductName TEXT NOT NULL,
                    Price REAL NOT NULL,
                    Quantity INTEGER NOT NULL,
                    Notes TEXT NOT NULL DEFAULT '',
                    IsSentToKitchen INTEGER NOT NULL DEFAULT 0,
                    WeightKg REAL NOT NULL DEFAULT 0
                );", conn);

            // TableNumber, Reason and AuthorizedBy are nullable. The other columns must be
            // supplied on every insert.
            Exec(@"CREATE TABLE IF NOT EXISTS AuditLogs (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    CreatedAt TEXT NOT NULL,
                    EmployeeName TEXT NOT NULL,
                    Role TEXT NOT NULL,
                    ActionType TEXT NOT NULL,
                    TableNumber TEXT,
                    Details TEXT NOT NULL,
                    Reason TEXT,
                    AuthorizedBy TEXT
                );", conn);

            // Most printer options are nullable with defaults. An insert that names only Name,
            // StationType and ConnectionType gets the defaults shown.
            Exec(@"CREATE TABLE IF NOT EXISTS Printers (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    StationType TEXT NOT NULL,
                    ConnectionType TEXT NOT NULL,
                    DriverPrinterName TEXT,
                    IpAddress TEXT,
                    Port INTEGER DEFAULT 9100,
                    PaperWidth INTEGER DEFAULT 40,
                    AutoCut INTEGER DEFAULT 1,
                    OpenDrawer INTEGER DEFAULT 0,
                    BuzzerBeep INTEGER DEFAULT 0,
                    IsEnabled INTEGER DEFAULT 1,
                    IsDefaultCashier INTEGER DEFAULT 0
                );", conn);

            // Status defaults to 'Active'. ReservedFor and CreatedAt are stored as TEXT.
            Exec(@"CREATE TABLE IF NOT EXISTS TableReservations (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    TableId INTEGER NOT NULL,
                    TableNumber TEXT NOT NULL,
                    GuestName TEXT NOT NULL,
                    Phone TEXT,
                    GuestCount INTEGER NOT NULL DEFAULT 2,
                    ReservedFor TEXT NOT NULL,
                    DepositAmount REAL NOT NULL DEFAULT 0,
                    Notes TEXT,
                    Status TEXT NOT NULL DEFAULT 'Active',
                    CreatedBy TEXT,
                    CreatedAt TEXT NOT NULL
                );", conn);

            // CategoryId defaults to 0, as it is in every seeded row below.
            Exec(@"CREATE TABLE IF NOT EXISTS Modifiers (
                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                    Name TEXT NOT NULL,
                    Price REAL NOT NULL DEFAULT 0,
                    CategoryId INTEGER NOT NULL DEFAULT 0,
                    IsAvailable INTEGER NOT NULL DEFAULT 1
                );", conn);

            // Seed default modifiers only when the table is empty.
            long modifierCount = 0;
            // If the count query throws, modifierCount stays 0 and the defaults are inserted.
            try
            {
                using var cnt = new SQLiteCommand("SELECT COUNT(*) FROM Modifiers;", conn);
                modifierCount = Convert.ToInt64(cnt.ExecuteScalar());
            }
            catch { }
            // The test looks only at the row count. If every modifier has been deleted, the
            // defaults return on the next start.
            if (modifierCount == 0)
            {
                // Each row is {name, price, category id}. Prices are written as doubles (0d,
                // 5000d), so they bind as REAL values.
                var defaults = new object[][]
                {
                    new object[] { "Piyozsiz",           0d,    0 },
                    new object[] { "Qalampirsiz",        0d,    0 },
                    new object[] { "Muzsiz",             0d,    0 },
                    new object[] { "O'tkir achchiq",     0d,    0 },
                    new object[] { "Kam yog'li",         0d,    0 },
                    new object[] { "Yaxshi qovurilgan",  0d,    0 },
                    new object[] { "Qo'shimcha pishloq", 5000d, 0 },
                    new object[] { "Qaymoq",             4000d, 0 },
                    new object[] { "Maxsus sous",        3000d, 0 },
                    new object[] { "Limon",              2000d, 0 },
                    new object[] { "Non",                3000d, 0 },
                };
                // Inserts run one at a time on the shared connection, without a transaction.
                foreach (var m in defaults)
                {
                    using var ins = new SQLiteCommand(
                        "INSERT INTO Modifiers (Name, Price, CategoryId, IsAvailable) VALUES (@n, @p, @c, 1);", conn);
                    // m[0], m[1] and m[2] map by position to @n, @p and @c, so any new default row
                    // must keep that order.
                    ins.Parameters.AddWithValue("@n", m[0]);
                    ins.Parameters.AddWithValue("@p", m[1]);
                    ins.Parameters.AddWithValue("@c", m[2]);
                    ins.ExecuteNonQuery();
                }
            }

            // Runs last, on the same path, after every table above exists and the modifiers are
            // seeded.
            EnsureCustomerTables();
        }
    }
}
