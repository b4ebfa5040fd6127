using System;
using AlteDex.Models;

namespace AlteDex.Services
{
    /// <summary>
    /// Sodiqlik va Bonus Dasturi Tizimi yadrosi.
    /// Mijozlarning jami xarid summasi hajmiga asoslangan holda avtomatik daraja (Bronze, Silver, Gold)
    /// va butun to'lov summasidan maksimal foiz chegaraligini cheklash vazifalarini bajaradi.
    /// </summary>
    public static class LoyaltyService
    {
        // Mijoz Darajalari / Tiers
        public const string BronzeTierName = "Bronze";
        public const string SilverTierName = "Silver";
        public const string GoldTierName = "Gold";

        /// <summary>
        /// SQLite sozlamalar omboridan butun Loyalty yoqilg'i/parametrlarni o'qib beradi.
        /// </summary>
        public static LoyaltySettings GetLoyaltySettings()
        {
            var settings = new LoyaltySettings();
            // This is an exact, case-sensitive match. Only the lowercase "true" that
            // SaveLoyaltySettings writes turns loyalty on.
            settings.IsEnabled = DatabaseService.GetSetting("LoyaltyEnabled", "true") == "true";

            // Each value is parsed on its own, and one that fails to parse leaves that
            // LoyaltySettings property at its initial value. Invariant culture matches what
            // SaveLoyaltySettings writes, so "7.5" reads the same under any machine locale.
            if (decimal.TryParse(DatabaseService.GetSetting("LoyaltyDefaultPercent", "5.0"), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal defPct))
                settings.DefaultPercent = defPct;

            if (decimal.TryParse(DatabaseService.GetSetting("LoyaltySilverSpentThreshold", "1000000"), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal silverThr))
                settings.SilverSpentThreshold = silverThr;

            if (decimal.TryParse(DatabaseService.GetSetting("LoyaltySilverPercent", "7.0"), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal silverPct))
                settings.SilverPercent = silverPct;

            if (decimal.TryParse(DatabaseService.GetSetting("LoyaltyGoldSpentThreshold", "5000000"), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal goldThr))
                settings.GoldSpentThreshold = goldThr;

            if (decimal.TryParse(DatabaseService.GetSetting("LoyaltyGoldPercent", "10.0"), 
                System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal goldPct))
                settings.GoldPercent = goldPct;

            // Only whole numbers parse here. A stored value such as "50.5" fails and keeps the
            // initial value.
            if (int.TryParse(DatabaseService.GetSetting("LoyaltyMaxBonusPaymentPercent", "50"), out int maxPct))
                settings.MaxBonusPaymentPercent = maxPct;

            settings.AllowOnDiscountedOrders = DatabaseService.GetSetting("LoyaltyAllowOnDiscountedOrders", "false") == "true";

            return settings;
        }

        /// <summary>
        /// Dastur sozlamalari omboriga barcha sozlamalarini yozib qoldiradi.
        /// </summary>
        public static void SaveLoyaltySettings(LoyaltySettings s)
        {
            if (s == null) return;

            DatabaseService.SetSetting("LoyaltyEnabled", s.IsEnabled ? "true" : "false");
            DatabaseService.SetSetting("LoyaltyDefaultPercent", s.DefaultPercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DatabaseService.SetSetting("LoyaltySilverSpentThreshold", s.SilverSpentThreshold.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DatabaseService.SetSetting("LoyaltySilverPercent", s.SilverPercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DatabaseService.SetSetting("LoyaltyGoldSpentThreshold", s.GoldSpentThreshold.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DatabaseService.SetSetting("LoyaltyGoldPercent", s.GoldPercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
            DatabaseService.SetSetting("LoyaltyMaxBonusPaymentPercent", s.MaxBonusPaymentPercent.ToString());
            DatabaseService.SetSetting("LoyaltyAllowOnDiscountedOrders", s.AllowOnDiscountedOrders ? "true" : "false");
        }

        /// <summary>
        /// Mijozning jami umumiy savdosi/xaridi statistikasiga qarab darajasini aniqlaydi va cashback foizini qaytaradi.
        /// </summary>
        public static void DetermineCustomerTier(decimal totalSpent, out string tierName, out decimal cashbackPercent)
        {
            // Settings are read again from the store on every call.
            var s = GetLoyaltySettings();

            // Gold is tested first, and both thresholds are inclusive. With the default settings,
            // 1000000 spent gives Silver at 7%, and 5000000 gives Gold at 10%.
            if (totalSpent >= s.GoldSpentThreshold)
            {
                tierName = GoldTierName;
                cashbackPercent = s.GoldPercent;
            }
            else if (totalSpent >= s.SilverSpentThreshold)
            {
                tierName = SilverTierName;
                cashbackPercent = s.SilverPercent;
            }
            else
            {
                tierName = BronzeTierName;
                cashbackPercent = s.DefaultPercent;
            }
        }

        /// <summary>
        /// Bonusni to'liq yopish yoki qisman to'lash chegarasini qaytarib beradi.
        /// Buyurtma summasining ma'lum bir maksimal foizigacha (masalan, 50%) yopishga ruxsat beradi.
        /// </summary>
        public static decimal SanitizeBonusToSpend(decimal orderPayable, decimal availableBonus, decimal requestedBonus)
        {
            // Zero or negative amounts return 0 before any settings are read.
            if (orderPayable <= 0 || availableBonus <= 0 || requestedBonus <= 0)
                return 0;

            var s = GetLoyaltySettings();
            // A cap of zero or below means the bonus may cover the full payable amount. Math.Round
            // uses banker's rounding by default, so 12345 at 50% gives 6172.5, which rounds to
            // 6172. A cap above 100% can exceed the payable amount, which is why the result is
            // also bounded by orderPayable. For example, payable 461800 at 50% gives 230900; with
            // 38500 available and 100000 requested, 38500 is spent.
            decimal pctLimit = s.MaxBonusPaymentPercent > 0 ? s.MaxBonusPaymentPercent / 100m : 1.0m;

            // maksimal ruxsat berilgan bonus summasi
            decimal maxBonusToApply = Math.Round(orderPayable * pctLimit, 0);

            // haqiqatan sarflanadigan summa (mijozning bonusi, chegara va buyurtma summasidan oshib ketishi mumkin emas)
            decimal actualBonusToSpend = Math.Min(orderPayable, Math.Min(availableBonus, maxBonusToApply));

            // mijozning o'zi so'ragan summadan oshib ketmasligi kerak
            return Math.Min(requestedBonus, actualBonusToSpend);
        }
    }
}
