/*
 * Checks what DatabaseService seeds on first start and how employees are managed. The first test
 * confirms that the database lies under the test folder and that staff, categories, products,
 * zones, tables, the default cashier printer and settings were seeded. The other tests look staff
 * up by PIN and save and delete an employee. PINs are stored as salted hashes, so every lookup
 * goes through the hash.
 */
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class EmployeeTests
    {
        [Fact]
        public void FirstStart_CreatesAndSeedsTheDatabase()
        {
            // The database path must lie inside the test folder, so the suite works only on its
            // own copy.
            Assert.StartsWith(TestDatabase.Folder, DatabaseService.GetDatabasePath());

            var seeded = new[] { ("Jasur Toshev", "1111"), ("Otabek Nurmatov", "2222"), ("Dilshod Ergashev", "3333"), ("Farrux Saidov", "4444"), ("Sherzod Olimov", "9999") };
            var staff = DatabaseService.GetAllEmployees();
            foreach (var (name, pin) in seeded)
            {
                var e = staff.Single(x => x.Name == name);
                // Each stored PIN is a 64-character hash with a non-empty salt, and VerifyPin
                // checks the plain PIN against that hash and salt.
                Assert.Equal(64, e.PinCode.Length);
                Assert.NotEmpty(e.PinSalt);
                Assert.True(SecurityService.VerifyPin(pin, e.PinCode, e.PinSalt));
            }

            Assert.Equal(new[] { "Barchasi", "Issiq taomlar", "Kaboblar", "Salatlar", "Sho'rvalar", "Ichimliklar", "Non va Shirinliklar" },
                DatabaseService.GetAllCategories().Take(7).Select(c => c.Name));
            // Counts only ids in the seeded range, since other tests may add rows with higher ids.
            Assert.Equal(21, DatabaseService.GetAllProducts().Count(p => p.Id <= 21));
            Assert.Equal(new[] { "Asosiy Zal", "Terassa", "VIP Xonalar" }, DatabaseService.GetAllZones().Take(3));
            Assert.Equal(12, DatabaseService.GetAllTables().Count(t => t.Id <= 12));
            Assert.Equal("Asosiy Kassa Printeri", DatabaseService.GetDefaultCashierPrinter().Name);
            Assert.Equal("OBTETRO", DatabaseService.GetSetting("SystemBrandName"));
            Assert.Equal("10", DatabaseService.GetSetting("ServiceChargeRate"));
            Assert.Equal("so'm", DatabaseService.GetSetting("Currency"));
        }

        [Fact]
        public void FindEmployeeByPin_FindsSeededStaffAndRefusesWrongOrEmptyPin()
        {
            var cashier = DatabaseService.FindEmployeeByPin("1111");
            Assert.Equal("Jasur Toshev", cashier.Name);
            // Permissions follow the role: the 1111 user can settle payments but cannot manage
            // staff, the 9999 user can manage staff, and the 2222 user cannot settle payments.
            Assert.True(cashier.CanSettlePayment);
            Assert.False(cashier.CanManageStaff);
            Assert.True(DatabaseService.FindEmployeeByPin("9999").CanManageStaff);
            Assert.False(DatabaseService.FindEmployeeByPin("2222").CanSettlePayment);

            Assert.Null(DatabaseService.FindEmployeeByPin("1234"));
            Assert.Null(DatabaseService.FindEmployeeByPin(""));
        }

        [Fact]
        public void SaveEmployee_HashesPlainPin_PinExistsSkipsOwnId_DeleteHides()
        {
            var emp = new Employee { Name = "Test Ofitsiant", Role = "Ofitsiant", RoleType = EmployeeRole.Waiter, PinCode = "5678", AvatarBg = "#10B981" };
            DatabaseService.SaveEmployee(emp);

            var saved = DatabaseService.FindEmployeeByPin("5678");
            Assert.Equal("Test Ofitsiant", saved.Name);
            // SaveEmployee hashes a plain PIN before storing it, yet the plain PIN still finds the
            // employee.
            Assert.NotEqual("5678", saved.PinCode);
            // PinExists skips the employee whose id is passed, so keeping one's own PIN is not a
            // clash; id 0 checks the PIN against everyone.
            Assert.True(DatabaseService.PinExists("5678", 0));
            Assert.False(DatabaseService.PinExists("5678", saved.Id));

            DatabaseService.DeleteEmployee(saved.Id);
            Assert.Null(DatabaseService.FindEmployeeByPin("5678"));
            Assert.DoesNotContain(DatabaseService.GetAllEmployees(), e => e.Id == saved.Id);
        }
    }
}
