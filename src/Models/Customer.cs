/*
 * Holds two customer-loyalty models. Customer keeps stored fields and derives display text and hex
 * colour strings from them: phone format, bonus and spend text, a tier from TotalSpent, and badge
 * colours from the tier and card state. Only the BonusBalance setter raises PropertyChanged, so
 * bound views see changes to other fields only when they read them again. CustomerBonusTransaction
 * records one signed bonus movement and formats its amount, date, resulting balance and type
 * label.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace AlteDex.Models
{
    /// <summary>
    /// Restorandagi mijoz.
    /// </summary>
    public class Customer : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>Telefon raqam.</summary>
        public string Phone { get; set; }

        /// <summary>Plastik karta raqami (NULL = hali biriktirilmagan, lekin mijozning o'zi bor).</summary>
        public string CardNumber { get; set; }

        /// <summary>Keshbek foizi % da (default 5%).</summary>
        public decimal CashbackPercent { get; set; }

        /// <summary>Yordamchi: bonus balans. Hisoblangan value sifatida berilgan.</summary>
        private decimal _bonusBalance;
        /// <summary>
        /// Backed by a field so the setter can notify. When the value really changes it raises two
        /// events, one for itself and one for FormattedBonusBalance, which reads the same field.
        /// Setting an equal value raises nothing.
        /// </summary>
        public decimal BonusBalance
        {
            get { return _bonusBalance; }
            set
            {
                if (_bonusBalance != value)
                {
                    _bonusBalance = value;
                    OnPropertyChanged("BonusBalance");
                    OnPropertyChanged("FormattedBonusBalance");
                }
            }
        }

        public string FormattedBonusBalance
        {
            // N0 with the invariant culture rounds to whole units and groups with commas, so
            // 12500.6 gives "12,501 bonus".
            get { return string.Format(CultureInfo.InvariantCulture, "{0:N0} bonus", _bonusBalance); }
        }

        public string FormattedPhone
        {
            get
            {
                if (string.IsNullOrEmpty(Phone)) return "";
                // +998 (XX) XXX-XX-XX format
                string digits = Regex.Replace(Phone, @"\D", "");
                // Nine digits are treated as a local number without the country code, so
                // "901234567" gives "+998 (90) 123-45-67".
                if (digits.Length == 9)
                    return string.Format("+998 ({0}) {1}-{2}-{3}", digits.Substring(0, 2), digits.Substring(2, 3), digits.Substring(5, 2), digits.Substring(7, 2));
                // Twelve digits with the 998 prefix are split as 3+2+3+2+2, so "998901234567"
                // gives "+998 (90) 123-45-67".
                if (digits.Length == 12 && digits.StartsWith("998"))
                    return string.Format("+{0} ({1}) {2}-{3}-{4}", digits.Substring(0, 3), digits.Substring(3, 2), digits.Substring(5, 3), digits.Substring(8, 2), digits.Substring(10, 2));
                // Any other digit count returns the stored text unchanged.
                return Phone;
            }
        }

        public string DisplayNameWithBonus
        {
            // A null Name falls back to "Mijoz". An empty Name is kept as it is.
            get { return string.Format("{0} ({1})", Name ?? "Mijoz", FormattedBonusBalance); }
        }

        public string FormattedTotalSpent
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0:N0} so'm", TotalSpent); }
        }

        /// <summary>Karta biriktirilganmi.</summary>
        public bool HasCard
        {
            get { return !string.IsNullOrEmpty(CardNumber); }
        }

        public string CardNumberDisplay
        {
            get { return string.IsNullOrEmpty(CardNumber) ? "Biriktirilmagan" : CardNumber; }
        }

        /// <summary>
        /// Mijoz darajasi (TotalSpent asosida):
        ///   Bronze  — &lt; 1 000 000 so'm
        ///   Silver  — 1 000 000 ... 5 000 000 so'm
        ///   Gold    — &gt;= 5 000 000 so'm
        /// </summary>
        public string TierName
        {
            get
            {
                // Both thresholds are inclusive. Exactly 5,000,000 is Gold, 1,000,000 is Silver
                // and 999,999.99 is Bronze.
                if (TotalSpent >= 5000000m) return "Gold";
                if (TotalSpent >= 1000000m) return "Silver";
                return "Bronze";
            }
        }

        /// <summary>Tier badge foni.</summary>
        public string TierBadgeBackground
        {
            get
            {
                // Both badge colour properties compare TierName strings, so changing tier names or
                // thresholds there changes the colours too.
                if (TierName == "Gold") return "#FEF3C7";   // amber-100
                if (TierName == "Silver") return "#E2E8F0"; // slate-200
                return "#FFEDD5"; // orange-100 (Bronze)
            }
        }

        public string TierBadgeForeground
        {
            get
            {
                if (TierName == "Gold") return "#B45309";   // amber-700
                if (TierName == "Silver") return "#475569"; // slate-600
                return "#C2410C"; // orange-700
            }
        }

        /// <summary>Karta badge foni (HasCard rang).</summary>
        public string CardBadgeBackground { get { return HasCard ? "#E0E7FF" : "#F1F5F9"; } }
        public string CardBadgeForeground { get { return HasCard ? "#3730A3" : "#94A3B8"; } }

        /// <summary>
        /// A plain auto-property. Setting it raises no PropertyChanged, even though TierName, the
        /// tier badge colours and FormattedTotalSpent all depend on it.
        /// </summary>
        public decimal TotalSpent { get; set; }
        public int VisitsCount { get; set; }
        public DateTime? LastVisit { get; set; }
        public string Notes { get; set; }
        public bool IsBlocked { get; set; }
        public DateTime CreatedAt { get; set; }

        public Customer()
        {
            // New customers start at 5% cashback, with CreatedAt set to local time.
            CashbackPercent = 5.0m; // default 5%
            CreatedAt = DateTime.Now;
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop)
        {
            // With no subscribers this does nothing.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    /// <summary>
    /// Bonus tranzaksiya qator.
    /// </summary>
    public class CustomerBonusTransaction
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int? ReceiptId { get; set; }

        /// <summary>Musbat = qo'shildi (cashback), Manfiy = sarflandi (to'lov).</summary>
        public decimal Amount { get; set; }

        /// <summary>EARN_CASHBACK | SPEND_BONUS | MANUAL_ADJUST | REFUND</summary>
        public string Type { get; set; }

        public decimal BalanceAfter { get; set; }
        public string CashierName { get; set; }
        public string Notes { get; set; }
        public DateTime CreatedAt { get; set; }

        public CustomerBonusTransaction()
        {
            CreatedAt = DateTime.Now;
        }

        public string FormattedAmount
        {
            get
            {
                // Only positive amounts get an explicit '+'. Negatives carry their own '-', and
                // zero gets no sign, so 1500 gives "+1,500 so'm" and -200 gives "-200 so'm".
                if (Amount > 0)
                    return string.Format(CultureInfo.InvariantCulture, "+{0:N0} so'm", Amount);
                return string.Format(CultureInfo.InvariantCulture, "{0:N0} so'm", Amount);
            }
        }

        /// <summary>
        /// Zero counts as positive, so a zero amount uses the green colours even though it has no
        /// '+'.
        /// </summary>
        public bool IsPositive { get { return Amount >= 0; } }

        public string BadgeBackground { get { return IsPositive ? "#DCFCE7" : "#FEE2E2"; } }
        public string BadgeForeground { get { return IsPositive ? "#16A34A" : "#DC2626"; } }
        /// <summary>
        /// Same value as BadgeForeground, so the amount text and the badge text share one colour.
        /// </summary>
        public string AmountBrush { get { return BadgeForeground; } }

        public string FormattedCreatedAt
        {
            get { return CreatedAt.ToString("dd.MM.yyyy HH:mm"); }
        }

        public string FormattedBalanceAfter
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0:N0} bonus", BalanceAfter); }
        }

        public string TypeDisplay
        {
            get
            {
                // Known type codes map to labels. An unknown code is shown as it is, and a null
                // Type shows "Bonus".
                if (Type == "EARN_CASHBACK") return "🎁 Keshbek (+)";
                if (Type == "SPEND_BONUS") return "💸 To'lov (-)";
                if (Type == "MANUAL_ADJUST") return "⚙\uFE0F Qo'lda sozlash";
                if (Type == "REFUND") return "↩\uFE0F Qaytarish";
                return Type ?? "Bonus";
            }
        }
    }
}
