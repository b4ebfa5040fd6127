/*
 * Covers customer records and the loyalty program: saving customers, finding them by phone or
 * card, assigning cards, applying bonus transactions, aggregate stats, and the loyalty settings
 * that set tiers and the bonus cap. NewCustomer gives each customer a distinct phone and card so
 * the tests do not collide on the shared database. The loyalty test changes shared settings and
 * saves the originals back at the end.
 */
using System.Linq;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// Saves a new customer and asserts that the save succeeded; callers then use the Id that
        /// SaveCustomer has filled in on the object.
        /// </summary>
        private static Customer NewCustomer(string name, string phone, string card = "")
        {
            var c = new Customer { Name = name, Phone = phone, CardNumber = card };
            Assert.True(DatabaseService.SaveCustomer(c));
            return c;
        }

        [Fact]
        public void SaveCustomer_FoundByNineDigitsOrFullPhoneAndByCard()
        {
            var c = NewCustomer("Test Aziz", "+998901234567", "CARD-7001");
            Assert.True(c.Id > 0);

            // The nine local digits and the full number with country code and spaces both find the
            // same customer.
            Assert.Equal(c.Id, DatabaseService.FindCustomerByPhone("901234567").Id);
            Assert.Equal(c.Id, DatabaseService.FindCustomerByPhone("+998 90 123 45 67").Id);
            // Card lookup ignores surrounding spaces.
            Assert.Equal(c.Id, DatabaseService.FindCustomerByCardOrBarcode(" CARD-7001 ").Id);
            Assert.Null(DatabaseService.FindCustomerByCardOrBarcode("CARD-0000"));
            Assert.Null(DatabaseService.FindCustomerByPhone(""));
            // Raqamsiz yoki to'liq bo'lmagan raqam hech kimni tanlamaydi
            Assert.Null(DatabaseService.FindCustomerByPhone("abc"));
            Assert.Null(DatabaseService.FindCustomerByPhone("4567"));
            // A four-digit fragment of a card matches nothing either, so lookups need the full
            // value.
            Assert.Null(DatabaseService.FindCustomerByCardOrBarcode("4567"));

            c.Name = "Test Aziz Karimov";
            DatabaseService.SaveCustomer(c);
            Assert.Equal("Test Aziz Karimov", DatabaseService.GetCustomerById(c.Id).Name);
            // A customer with no phone is refused, and SaveCustomer returns false.
            Assert.False(DatabaseService.SaveCustomer(new Customer { Name = "Telefonsiz" }));
        }

        [Fact]
        public void AssignCardToCustomer_RefusesACardAnotherCustomerHas()
        {
            var owner = NewCustomer("Test Egasi", "+998911110001", "CARD-8001");
            var other = NewCustomer("Test Boshqa", "+998911110002");

            // A card held by another customer is refused, and the error names its holder.
            // Re-assigning a card to its own holder succeeds, while customer id 0 is refused.
            Assert.False(DatabaseService.AssignCardToCustomer(other.Id, "CARD-8001", out string error));
            Assert.Contains("Test Egasi", error);
            Assert.True(DatabaseService.AssignCardToCustomer(other.Id, "CARD-8002", out _));
            Assert.Equal(other.Id, DatabaseService.FindCustomerByCardOrBarcode("CARD-8002").Id);
            Assert.True(DatabaseService.AssignCardToCustomer(owner.Id, "CARD-8001", out _));
            Assert.False(DatabaseService.AssignCardToCustomer(0, "CARD-8003", out _));
        }

        [Fact]
        public void ApplyBonusTransaction_NeverBelowZeroAndLogsEachTransaction()
        {
            var c = NewCustomer("Test Bonus", "+998931230001");

            // 5000 is earned, then 8000 spent; the balance would reach −3000, so it is floored at
            // 0. Each call returns the new balance.
            Assert.Equal(5000m, DatabaseService.ApplyBonusTransaction(c.Id, 11, 5000, "EARN_CASHBACK", "Jasur Toshev", "chek"));
            Assert.Equal(0m, DatabaseService.ApplyBonusTransaction(c.Id, null, -8000, "SPEND_BONUS", "Jasur Toshev", ""));

            Assert.Equal(0m, DatabaseService.GetCustomerById(c.Id).BonusBalance);
            var txs = DatabaseService.GetCustomerTransactions(c.Id);
            // Transactions come back newest first. Each records the balance after it and the
            // receipt id, which stays null when none was given.
            Assert.Equal(new[] { "SPEND_BONUS", "EARN_CASHBACK" }, txs.Select(t => t.Type));
            Assert.Equal(new[] { 0m, 5000m }, txs.Select(t => t.BalanceAfter));
            Assert.Equal(11, txs[1].ReceiptId);
            Assert.Null(txs[0].ReceiptId);
        }

        [Fact]
        public void GetCustomersStats_CountsSpentBonusAndCards()
        {
            // Takes a baseline first, because the database already holds customers from other
            // tests; the changes must equal exactly this one customer.
            DatabaseService.GetCustomersStats(out int count, out decimal spent, out decimal bonus, out int cards);

            var c = NewCustomer("Test Statistika", "+998941230001", "CARD-9001");
            c.TotalSpent = 250000;
            c.BonusBalance = 12000;
            DatabaseService.SaveCustomer(c);

            DatabaseService.GetCustomersStats(out int count2, out decimal spent2, out decimal bonus2, out int cards2);
            Assert.Equal(count + 1, count2);
            Assert.Equal(spent + 250000, spent2);
            Assert.Equal(bonus + 12000, bonus2);
            Assert.Equal(cards + 1, cards2);
        }

        [Fact]
        public void LoyaltySettings_RoundTripDriveTierAndBonusCap()
        {
            // Keeps the stored settings so they can be restored at the end.
            var original = LoyaltyService.GetLoyaltySettings();
            Assert.True(original.IsEnabled);
            Assert.Equal(5.0m, original.DefaultPercent);
            Assert.Equal(50, original.MaxBonusPaymentPercent);

            LoyaltyService.SaveLoyaltySettings(new LoyaltySettings
            {
                IsEnabled = false, DefaultPercent = 2.5m, SilverSpentThreshold = 100000, SilverPercent = 4,
                GoldSpentThreshold = 300000, GoldPercent = 8, MaxBonusPaymentPercent = 30, AllowOnDiscountedOrders = true
            });
            var s = LoyaltyService.GetLoyaltySettings();
            Assert.False(s.IsEnabled);
            Assert.True(s.AllowOnDiscountedOrders);
            Assert.Equal(2.5m, s.DefaultPercent);
            Assert.Equal(30, s.MaxBonusPaymentPercent);

            var c = NewCustomer("Test Daraja", "+998951230001");
            // With thresholds 100000 and 300000: spending 150000 gives 4%, exactly 300000 reaches
            // 8%, and 99999 falls back to the 2.5% default, so a threshold counts as reached when
            // spending equals it.
            DatabaseService.UpdateCustomerTierAndCashback(c.Id, 150000);
            Assert.Equal(4m, DatabaseService.GetCustomerById(c.Id).CashbackPercent);
            DatabaseService.UpdateCustomerTierAndCashback(c.Id, 300000);
            Assert.Equal(8m, DatabaseService.GetCustomerById(c.Id).CashbackPercent);
            DatabaseService.UpdateCustomerTierAndCashback(c.Id, 99999);
            Assert.Equal(2.5m, DatabaseService.GetCustomerById(c.Id).CashbackPercent);

            // 30% chegarasi: 100 000 so'mlik buyurtmaga ko'pi bilan 30 000 bonus; balansdan ko'p emas
            Assert.Equal(30000m, LoyaltyService.SanitizeBonusToSpend(100000, 50000, 50000));
            // The requested 20000 is under both the cap and the balance, so it is kept.
            Assert.Equal(20000m, LoyaltyService.SanitizeBonusToSpend(100000, 20000, 50000));
            // Here the 10000 balance is the smaller limit.
            Assert.Equal(10000m, LoyaltyService.SanitizeBonusToSpend(100000, 50000, 10000));
            // A zero order total allows no bonus.
            Assert.Equal(0m, LoyaltyService.SanitizeBonusToSpend(0, 50000, 10000));

            // Saves the original settings back so later tests see them.
            LoyaltyService.SaveLoyaltySettings(original);
        }
    }
}
