/*
 * Describes one payment method with its category, active flag and sort position, and turns the
 * category string and active flag into display labels and badge colors. The derived properties
 * read CategoryType and IsActive on every get, so changing either updates them with nothing
 * cached.
 */
namespace AlteDex.Models
{
    public class PaymentMethodItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CategoryType { get; set; } // Cash, Card, Online, Staff, Other
        public bool IsActive { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// A new item starts active and in the Card category, so a method created without a
        /// category still gets the terminal label and the blue badge.
        /// </summary>
        public PaymentMethodItem()
        {
            IsActive = true;
            CategoryType = "Card";
        }

        public string CategoryDisplayName
        {
            get
            {
                // Matching is exact and case-sensitive, so "cash", null or any unknown value falls
                // through to "Boshqa", and the two color properties below fall through to their
                // slate values in the same way.
                if (CategoryType == "Cash") return "💵 Naqd pul";
                if (CategoryType == "Card") return "💳 Bank terminali";
                if (CategoryType == "Online") return "📱 Onlayn / QR";
                if (CategoryType == "Staff") return "👤 Xodim hisobi";
                return "Boshqa";
            }
        }

        public string CategoryBadgeBg
        {
            get
            {
                if (CategoryType == "Cash") return "#ECFDF5";   // Emerald-50
                if (CategoryType == "Card") return "#EFF6FF";   // Blue-50
                if (CategoryType == "Online") return "#F0FAF9"; // Primary-50
                if (CategoryType == "Staff") return "#FEF3C7";  // Amber-50
                return "#F1F5F9";                               // Slate-50
            }
        }

        public string CategoryBadgeFg
        {
            get
            {
                if (CategoryType == "Cash") return "#059669";   // Emerald-600
                if (CategoryType == "Card") return "#2563EB";   // Blue-600
                if (CategoryType == "Online") return "#087F7C"; // Primary-600
                if (CategoryType == "Staff") return "#B45309";  // Amber-600
                return "#64748B";                               // Slate-500
            }
        }

        public string StatusText
        {
            get { return IsActive ? "Faol" : "Nofaol"; }
        }

        public string StatusColor
        {
            get { return IsActive ? "#10B981" : "#EF4444"; }
        }
    }
}
