using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class SignInTests
    {
        [Fact]
        public void FindEmployeeByPin_FindsSeededStaffAndRefusesWrongOrEmptyPin()
        {
            var cashier = DatabaseService.FindEmployeeByPin("1111");
            Assert.Equal("Jasur Toshev", cashier.Name);
            Assert.True(cashier.CanSettlePayment);
            Assert.True(DatabaseService.FindEmployeeByPin("9999").CanManageStaff);
            Assert.StartsWith(TestDatabase.Folder, DatabaseService.GetDatabasePath());

            Assert.Null(DatabaseService.FindEmployeeByPin("1234"));
            Assert.Null(DatabaseService.FindEmployeeByPin(""));
        }
    }
}
