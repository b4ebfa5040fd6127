/*
 * Fills an empty database with starter staff, menu, seating and settings rows, and provides
 * reading, saving and deleting of employees and menu categories on SQLite. Each database access
 * gets a fresh connection from GetConn and uses parameterised commands, so nothing is kept between
 * calls. Employee PINs are stored as salted hashes: seeding and SaveEmployee hash through
 * SecurityService, and the PIN lookups load the active employees through GetAllEmployees and test
 * each one with VerifyPin. Employees are switched off with an IsActive flag, while a category row
 * is deleted outright, and only when no product refers to it. Reads look up optional columns such
 * as PinSalt and PrinterId by name and fall back to defaults when the column is absent.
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
        /// Seeds every table in one pass, but only when the Employees table holds no rows at all.
        /// The test counts inactive employees too, so a database whose staff were all deactivated
        /// is not seeded again.
        /// </summary>
        private static void SeedIfEmpty()
        {
            using var conn = GetConn();
            long count = 0;
            using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM Employees;", conn))
                count = Convert.ToInt64(cmd.ExecuteScalar());
            // Any existing employee row skips every seed block below, including categories,
            // products, zones, tables and settings.
            if (count > 0) return;

            // === Тестовые сотрудники ===
            var employees = new[] {
                new[]{"Jasur Toshev","Kassir","1","1111","#0F9D9A"},
                new[]{"Otabek Nurmatov","Ofitsiant","0","2222","#10B981"},
                new[]{"Dilshod Ergashev","Ofitsiant","0","3333","#F59E0B"},
                new[]{"Farrux Saidov","Ofitsiant","0","4444","#8B5CF6"},
                new[]{"Sherzod Olimov","Menejer","2","9999","#DC2626"},
            };
            // Each row holds name, role label, role type as text, plain PIN and avatar colour. The
            // PIN is hashed before insert, so the plain value never reaches the table.
            foreach (var e in employees)
            {
                // A new salt per employee means two seeded employees with the same PIN would still
                // get different stored hashes.
                var salt = SecurityService.GenerateSalt(16);
                var hash = SecurityService.HashPin(e[3], salt);
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Employees (Name,Role,RoleType,PinCode,PinSalt,AvatarBg) VALUES (@n,@r,@rt,@p,@s,@bg);", conn);
                cmd.Parameters.AddWithValue("@n", e[0]);
                cmd.Parameters.AddWithValue("@r", e[1]);
                // The role type is written as a number. The seed values 0, 1 and 2 are the same
                // integers that GetAllEmployees later casts to EmployeeRole.
                cmd.Parameters.AddWithValue("@rt", int.Parse(e[2]));
                cmd.Parameters.AddWithValue("@p", hash);
                cmd.Parameters.AddWithValue("@s", salt);
                cmd.Parameters.AddWithValue("@bg", e[4]);
                cmd.ExecuteNonQuery();
            }

            // === Категории ===
            var cats = new[] {
                new[]{"Barchasi","#0F9D9A"},
                new[]{"Issiq taomlar","#EF4444"},
                new[]{"Kaboblar","#F97316"},
                new[]{"Salatlar","#10B981"},
                new[]{"Sho'rvalar","#F59E0B"},
                new[]{"Ichimliklar","#06B6D4"},
                new[]{"Non va Shirinliklar","#8B5CF6"},
            };
            // SortOrder starts at 0 and follows array order, so the first category gets 0 and the
            // seventh gets 6. A category added later through SaveCategory then gets 7 from its
            // MAX+1 rule.
            int si = 0;
            foreach (var c in cats)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Categories (Name,Color,SortOrder) VALUES (@n,@c,@s);", conn);
                cmd.Parameters.AddWithValue("@n", c[0]);
                cmd.Parameters.AddWithValue("@c", c[1]);
                cmd.Parameters.AddWithValue("@s", si++);
                cmd.ExecuteNonQuery();
            }

            // === Продукты ===
            var products = new object[][] {
                new object[]{2,"To'y Oshi (Choyxona)",45000m,"pors"},
                new object[]{2,"Qozon Kabob",65000m,"pors"},
                new object[]{2,"Qovurma Lag'mon",42000m,"pors"},
                new object[]{2,"Uyg'ur Lag'mon",40000m,"pors"},
                new object[]{2,"Go'shtli Manti (5 dona)",38000m,"pors"},
                new object[]{2,"Tandir Somsa",15000m,"dona"},
                new object[]{3,"Qo'y Go'shti Kabob",24000m,"six"},
                new object[]{3,"Mol Go'shti Qiyma",20000m,"six"},
                new object[]{3,"Tovuq Qanotlari",18000m,"six"},
                new object[]{3,"Napoleon Kabob",28000m,"six"},
                new object[]{5,"Choyxona Sho'rva",35000m,"kosa"},
                new object[]{5,"Mastava",30000m,"kosa"},
                new object[]{4,"Achchiq-Chuchuk",18000m,"tarelka"},
                new object[]{4,"Bahor Salati",22000m,"tarelka"},
                new object[]{4,"Suzma (Ko'katli)",12000m,"pors"},
                new object[]{6,"Ko'k Choy (Choynak)",8000m,"choynak"},
                new object[]{6,"Qora Choy (Limonli)",14000m,"choynak"},
                new object[]{6,"Coca-Cola 1.5L",18000m,"dona"},
                new object[]{6,"Gazsiz Suv 0.5L",5000m,"dona"},
                new object[]{7,"Tandir Non",6000m,"dona"},
                new object[]{7,"Patir Non",12000m,"dona"},
            };
            // The first column of each product is a CategoryId. It matches the seeded categories
            // only if they received Ids 1 through 7 in insertion order, which would make 2 the
            // second category and 7 the last. Products get a running SortOrder from 0 across all
            // categories, not per category.
            int pi = 0;
            foreach (var p in products)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Products (CategoryId,Name,Price,Unit,SortOrder) VALUES (@ci,@n,@pr,@u,@s);", conn);
                // Rows are object arrays, so each cell is converted to the column's type before
                // binding. Prices are decimal literals, so Convert.ToDecimal keeps the exact
                // amount.
                cmd.Parameters.AddWithValue("@ci", Convert.ToInt32(p[0]));
                cmd.Parameters.AddWithValue("@n", Convert.ToString(p[1]));
                cmd.Parameters.AddWithValue("@pr", Convert.ToDecimal(p[2]));
                cmd.Parameters.AddWithValue("@u", Convert.ToString(p[3]));
                cmd.Parameters.AddWithValue("@s", pi++);
                cmd.ExecuteNonQuery();
            }

            // === Зоны ===
            var zones = new[] { "Asosiy Zal", "Terassa", "VIP Xonalar" };
            // Zones get SortOrder 0, 1, 2 in array order.
            int zi = 0;
            foreach (var z in zones)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Zones (Name,SortOrder) VALUES (@n,@s);", conn);
                cmd.Parameters.AddWithValue("@n", z);
                cmd.Parameters.AddWithValue("@s", zi++);
                cmd.ExecuteNonQuery();
            }

            // === Столы ===
            var tables = new object[][] {
                new object[]{"Stol 1","Asosiy Zal",4},
                new object[]{"Stol 2","Asosiy Zal",4},
                new object[]{"Stol 3","Asosiy Zal",6},
                new object[]{"Stol 4","Asosiy Zal",6},
                new object[]{"Stol 5","Asosiy Zal",2},
                new object[]{"Stol 6","Asosiy Zal",8},
                new object[]{"Terassa 1","Terassa",4},
                new object[]{"Terassa 2","Terassa",4},
                new object[]{"Terassa 3","Terassa",6},
                new object[]{"VIP Chorbog'","VIP Xonalar",12},
                new object[]{"VIP Samarqand","VIP Xonalar",10},
                new object[]{"VIP Buxoro","VIP Xonalar",10},
            };
            // A table refers to its zone by the zone's name text, not by a zone Id. The names here
            // must match the zone strings above exactly.
            foreach (var t in tables)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Tables (Number,Zone,Capacity) VALUES (@n,@z,@c);", conn);
                cmd.Parameters.AddWithValue("@n", Convert.ToString(t[0]));
                cmd.Parameters.AddWithValue("@z", Convert.ToString(t[1]));
                cmd.Parameters.AddWithValue("@c", Convert.ToInt32(t[2]));
                cmd.ExecuteNonQuery();
            }

            // === Настройки арендатора ===
            var sets = new[] {
                new[]{"SystemBrandName","OBTETRO"},
                new[]{"TenantName","Restoran"},
                new[]{"Branch","Asosiy filial"},
                new[]{"ServiceChargeRate","10"},
                new[]{"Currency","so'm"},
                new[]{"TerminalId","Kassa #1"},
                new[]{"CloudDomain","cloud.example"},
                new[]{"CloudApiUrl","https://api.cloud.example"},
            };
            // INSERT OR IGNORE skips a row that would break a uniqueness constraint rather than
            // failing, so a setting key that already exists keeps its value.
            foreach (var s in sets)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT OR IGNORE INTO TenantSettings (Key,Value) VALUES (@k,@v);", conn);
                cmd.Parameters.AddWithValue("@k", s[0]);
                cmd.Parameters.AddWithValue("@v", s[1]);
                cmd.ExecuteNonQuery();
            }
        }

        // ============================================================
        // EMPLOYEES
        // ============================================================
        public static List<Employee> GetAllEmployees()
        {
            var list = new List<Employee>();
            using var conn = GetConn();
            // Only active employees are returned. RoleType DESC puts the highest role number
            // first, so the seeded role types come out as 2, then 1, then 0, with names ordered
            // inside each group.
            using var cmd = new SQLiteCommand("SELECT * FROM Employees WHERE IsActive=1 ORDER BY RoleType DESC, Name;", conn);
            using var r = cmd.ExecuteReader();
            int saltOrd = -1;
            // GetOrdinal throws when a column is missing. Catching it leaves -1, so a table
            // without a PinSalt column still loads, with every salt empty.
            try { saltOrd = r.GetOrdinal("PinSalt"); } catch { }
            while (r.Read())
            {
                // A NULL or missing salt becomes an empty string, never null. That empty salt
                // makes SaveEmployee re-hash the PIN on the next save.
                string salt = (saltOrd >= 0 && !r.IsDBNull(saltOrd)) ? r.GetString(saltOrd) : "";
                list.Add(new Employee
                {
                    Id = r.GetInt32(r.GetOrdinal("Id")),
                    Name = r.GetString(r.GetOrdinal("Name")),
                    Role = r.GetString(r.GetOrdinal("Role")),
                    RoleType = (EmployeeRole)r.GetInt32(r.GetOrdinal("RoleType")),
                    PinCode = r.GetString(r.GetOrdinal("PinCode")),
                    PinSalt = salt,
                    AvatarBg = r.GetString(r.GetOrdinal("AvatarBg"))
                });
            }
            return list;
        }

        /// <summary>
        /// Inserts when Id is 0 and updates otherwise. The caller's object is changed in place when
        /// its PIN gets hashed here.
        /// </summary>
        public static void SaveEmployee(Employee emp)
        {
            // Защита PIN: если передан legacy-формат или нет соли — пересоздаём хеш,
            // чтобы вход по PIN работал даже после изменений.
            string pinValue = emp.PinCode;
            string salt = emp.PinSalt;
            // Hashing happens when the PIN looks like legacy plain text or there is no salt. A PIN
            // that is already hashed and has a salt is written back unchanged. Passing a new plain
            // PIN together with an old salt is hashed only if IsLegacyPlaintextPin recognises it.
            if (SecurityService.IsLegacyPlaintextPin(emp.PinCode) || string.IsNullOrEmpty(salt))
            {
                salt = SecurityService.GenerateSalt(16);
                pinValue = SecurityService.HashPin(emp.PinCode, salt);
                // Writing the hash and salt back onto emp keeps the in-memory object in step with
                // the row. Saving the same object twice therefore does not hash an already hashed
                // value.
                emp.PinSalt = salt;
                emp.PinCode = pinValue;
            }

            using var conn = GetConn();
            if (emp.Id == 0)
            {
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Employees (Name,Role,RoleType,PinCode,PinSalt,AvatarBg) VALUES (@n,@r,@rt,@p,@s,@bg);", conn);
                cmd.Parameters.AddWithValue("@n", emp.Name);
                cmd.Parameters.AddWithValue("@r", emp.Role);
                cmd.Parameters.AddWithValue("@rt", (int)emp.RoleType);
                cmd.Parameters.AddWithValue("@p", pinValue);
                cmd.Parameters.AddWithValue("@s", salt);
                cmd.Parameters.AddWithValue("@bg", emp.AvatarBg);
                cmd.ExecuteNonQuery();
            }
            else
            {
                // Updates every editable column, including PinCode and PinSalt. If no row has this
                // Id, nothing changes and no error is raised.
                using var cmd = new SQLiteCommand(
                    "UPDATE Employees SET Name=@n,Role=@r,RoleType=@rt,PinCode=@p,PinSalt=@s,AvatarBg=@bg WHERE Id=@id;", conn);
                cmd.Parameters.AddWithValue("@n", emp.Name);
                cmd.Parameters.AddWithValue("@r", emp.Role);
                cmd.Parameters.AddWithValue("@rt", (int)emp.RoleType);
                cmd.Parameters.AddWithValue("@p", pinValue);
                cmd.Parameters.AddWithValue("@s", salt);
                cmd.Parameters.AddWithValue("@bg", emp.AvatarBg);
                cmd.Parameters.AddWithValue("@id", emp.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A soft delete: the row stays but drops out of GetAllEmployees, PinExists and
        /// FindEmployeeByPin, while still counting toward the seed check.
        /// </summary>
        public static void DeleteEmployee(int id)
        {
            using var conn = GetConn();
            using var cmd = new SQLiteCommand("UPDATE Employees SET IsActive=0 WHERE Id=@id;", conn);
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Проверка: задан ли такой PIN уже хоть у кого-то? excludeId — id текущего
        /// сотрудника (при редактировании), чтобы его собственный PIN не считался конфликтом.
        /// </summary>
        public static bool PinExists(string pin, int excludeId)
        {
            // Reloads all active employees and verifies the PIN against each salted hash in turn.
            // This costs one hash check per employee, because a salted hash cannot be matched with
            // a single SQL lookup.
            var employees = GetAllEmployees();
            foreach (var e in employees)
            {
                // With excludeId 0, as for an employee that has not been saved yet, every active
                // row is checked unless some row has Id 0.
                if (e.Id == excludeId) continue;
                if (SecurityService.VerifyPin(pin, e.PinCode, e.PinSalt)) return true;
            }
            return false;
        }

        /// <summary>
        /// Возвращает сотрудника по PIN, либо null.
        /// </summary>
        public static Employee FindEmployeeByPin(string pin)
        {
            // Null or empty input returns null without touching the database.
            if (string.IsNullOrEmpty(pin)) return null;
            var employees = GetAllEmployees();
            foreach (var e in employees)
            {
                // Returns the first match in GetAllEmployees order. If two active employees share
                // a PIN, the one with the higher RoleType wins, and then the one whose name sorts
                // first.
                if (SecurityService.VerifyPin(pin, e.PinCode, e.PinSalt))
                    return e;
            }
            return null;
        }

        // ============================================================
        // CATEGORIES
        // ============================================================
        public static List<Category> GetAllCategories()
        {
            var list = new List<Category>();
            using var conn = GetConn();
            using var cmd = new SQLiteCommand("SELECT * FROM Categories ORDER BY SortOrder, Id;", conn);
            using var r = cmd.ExecuteReader();
            int printerIdOrd = -1;
            // PrinterId is optional. A missing column or a NULL value both give 0.
            try { printerIdOrd = r.GetOrdinal("PrinterId"); } catch { }
            while (r.Read()) list.Add(new Category
            {
                Id = r.GetInt32(r.GetOrdinal("Id")),
                Name = r.GetString(r.GetOrdinal("Name")),
                Color = r.GetString(r.GetOrdinal("Color")),
                PrinterId = (printerIdOrd >= 0 && !r.IsDBNull(printerIdOrd))
                            ? r.GetInt32(printerIdOrd) : 0
            });
            return list;
        }

        /// <summary>
        /// Категории вместе с количеством блюд и названием принтера.
        /// </summary>
        public static List<Category> GetAllCategoriesAdmin()
        {
            var list = new List<Category>();
            using var conn = GetConn();
            // The correlated subquery counts every product of the category, and the LEFT JOIN
            // keeps categories that have no matching printer. Inside the subquery p names
            // Products, while outside it names the joined Printers row.
            using var cmd = new SQLiteCommand(@"
                SELECT c.*, 
                       (SELECT COUNT(*) FROM Products p WHERE p.CategoryId = c.Id) AS ProductCount,
                       p.Name AS PrinterName
                FROM Categories c
                LEFT JOIN Printers p ON c.PrinterId = p.Id
                ORDER BY c.SortOrder, c.Id;", conn);
            using var r = cmd.ExecuteReader();
            // Each optional column falls back separately: PrinterId to 0, ProductCount to 0 and
            // PrinterName to an empty string. For example, a category with no printer row gets
            // PrinterName "".
            int printerIdOrd = -1, productCountOrd = -1, printerNameOrd = -1;
            try { printerIdOrd = r.GetOrdinal("PrinterId"); } catch { }
            try { productCountOrd = r.GetOrdinal("ProductCount"); } catch { }
            try { printerNameOrd = r.GetOrdinal("PrinterName"); } catch { }
            while (r.Read()) list.Add(new Category
            {
                Id = r.GetInt32(r.GetOrdinal("Id")),
                Name = r.GetString(r.GetOrdinal("Name")),
                Color = r.GetString(r.GetOrdinal("Color")),
                PrinterId = (printerIdOrd >= 0 && !r.IsDBNull(printerIdOrd))
                            ? r.GetInt32(printerIdOrd) : 0,
                ProductCount = (productCountOrd >= 0 && !r.IsDBNull(productCountOrd))
                               ? Convert.ToInt32(r.GetValue(productCountOrd)) : 0,
                PrinterName = (printerNameOrd >= 0 && !r.IsDBNull(printerNameOrd))
                                ? r.GetString(printerNameOrd) : ""
            });
            return list;
        }

        public static void SaveCategory(Category cat)
        {
            using var conn = GetConn();
            if (cat.Id == 0)
            {
                // A new category goes to the end: SortOrder is the current maximum plus one. For
                // example, seeded orders 0 to 6 give 7, and an empty table gives
                // COALESCE(NULL,0)+1 = 1.
                using var cmd = new SQLiteCommand(
                    "INSERT INTO Categories (Name,Color,PrinterId,SortOrder) VALUES (@n,@c,@p,(SELECT COALESCE(MAX(SortOrder),0)+1 FROM Categories));", conn);
                cmd.Parameters.AddWithValue("@n", cat.Name);
                cmd.Parameters.AddWithValue("@c", cat.Color);
                cmd.Parameters.AddWithValue("@p", cat.PrinterId);
                cmd.ExecuteNonQuery();
            }
            else
            {
                // An update leaves SortOrder unchanged, so editing a category never moves it.
                using var cmd = new SQLiteCommand(
                    "UPDATE Categories SET Name=@n,Color=@c,PrinterId=@p WHERE Id=@id;", conn);
                cmd.Parameters.AddWithValue("@n", cat.Name);
                cmd.Parameters.AddWithValue("@c", cat.Color);
                cmd.Parameters.AddWithValue("@p", cat.PrinterId);
                cmd.Parameters.AddWithValue("@id", cat.Id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Проверка уникальности имени категории. excludeId — id текущей категории,
        /// чтобы при редактировании её собственное имя не считалось дубликатом.
        /// </summary>
        public static bool CategoryExists(string name, int excludeId)
        {
            using var conn = GetConn();
            using var cmd = new SQLiteCommand(
                "SELECT COUNT(*) FROM Categories WHERE LOWER(Name) = LOWER(@n) AND Id != @ex;", conn);
            // Null becomes empty and the input is trimmed, but stored names are compared as they
            // are. SQLite's built-in LOWER folds only ASCII letters, so the check ignores case for
            // Latin letters only.
            cmd.Parameters.AddWithValue("@n", (name ?? "").Trim());
            cmd.Parameters.AddWithValue("@ex", excludeId);
            long count = Convert.ToInt64(cmd.ExecuteScalar());
            return count > 0;
        }

        /// <summary>
        /// Сколько блюд привязано к категории. Перед удалением категории проверяем это,
        /// чтобы не оставлять продукты без категории (CategoryId станет битой ссылкой).
        /// </summary>
        public static int GetCategoryProductCount(int categoryId)
        {
            // Counts products by CategoryId, whatever their state, so any product row at all
            // blocks deletion in DeleteCategory.
            using var conn = GetConn();
            using var cmd = new SQLiteCommand(
                "SELECT COUNT(*) FROM Products WHERE CategoryId = @cid;", conn);
            cmd.Parameters.AddWithValue("@cid", categoryId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Возвращает false, если в категории есть блюда — удалять нельзя, чтобы
        /// не оставлять «осиротевшие» продукты.
        /// </summary>
        public static bool DeleteCategory(int id)
        {
            // The count and the delete run on separate connections, one after the other.
            if (GetCategoryProductCount(id) > 0) return false;
            using var conn = GetConn();
            using var cmd = new SQLiteCommand("DELETE FROM Categories WHERE Id=@id;", conn);
            cmd.Parameters.AddWithValue("@id", id);
            cmd.ExecuteNonQuery();
            // Returns true even when no category had this Id, because the delete's row count is
            // not checked.
            return true;
        }
    }
}
