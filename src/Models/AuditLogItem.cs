/*
 * Holds one audit-log record and derives its display strings: a formatted timestamp, plus a badge
 * label and background and foreground hex colours chosen from ActionType. The three badge getters
 * compare ActionType against the same fixed codes. A new code therefore needs a branch in each
 * getter, or it falls through to the defaults.
 */
using System;

namespace AlteDex.Models
{
    /// <summary>
    /// Tizim xatoliklari va xavfsizligi tarixi (AuditLog) ekranlari uchun element ob'ekti.
    /// </summary>
    public class AuditLogItem
    {
        public long Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public string EmployeeName { get; set; }
        public string Role { get; set; }
        /// <summary>
        /// The getters below also recognise CHEK_BEKOR and SMENA_TAFOVUT, which this list omits.
        /// </summary>
        public string ActionType { get; set; } // KITCHEN_VOID, PRECHEK_BEKOR, CHEGIRMA, SMENA_YOPISH
        public string TableNumber { get; set; }
        public string Details { get; set; }
        public string Reason { get; set; }
        public string AuthorizedBy { get; set; }

        // Formatlangan ekran uchun ko'rinishlar
        public string FormattedTime => CreatedAt.ToString("dd.MM.yyyy HH:mm:ss");

        /// <summary>
        /// Unknown codes are shown as the raw ActionType text, and a null ActionType shows
        /// "Xavfsizlik".
        /// </summary>
        public string ActionBadgeText
        {
            get
            {
                if (ActionType == "KITCHEN_VOID") return "🍳 Taom O'chirildi";
                if (ActionType == "PRECHEK_BEKOR") return "🔓 Pre-Chek Ochildi";
                if (ActionType == "CHEGIRMA") return "🏷\uFE0F Chegirma Berildi";
                if (ActionType == "CHEK_BEKOR") return "🚫 Chek Bekor Qilindi";
                if (ActionType == "SMENA_YOPISH") return "🔒 Smena Yopildi";
                if (ActionType == "SMENA_TAFOVUT") return "⚠\uFE0F Kassa Kamomadi";
                return ActionType ?? "Xavfsizlik";
            }
        }

        public string ActionBadgeBg
        {
            get
            {
                // KITCHEN_VOID, CHEK_BEKOR and SMENA_TAFOVUT share one colour pair here and in
                // ActionBadgeFg, so they look alike on screen.
                if (ActionType == "KITCHEN_VOID" || ActionType == "CHEK_BEKOR" || ActionType == "SMENA_TAFOVUT")
                    return "#FEE2E2";
                if (ActionType == "PRECHEK_BEKOR") return "#FEF3C7";
                if (ActionType == "CHEGIRMA") return "#E0E7FF";
                if (ActionType == "SMENA_YOPISH") return "#F0FDF4";
                // Fallback background for null or unrecognised codes, paired with the fallback
                // foreground in ActionBadgeFg.
                return "#F1F5F9";
            }
        }

        public string ActionBadgeFg
        {
            get
            {
                if (ActionType == "KITCHEN_VOID" || ActionType == "CHEK_BEKOR" || ActionType == "SMENA_TAFOVUT")
                    return "#DC2626";
                if (ActionType == "PRECHEK_BEKOR") return "#B45309";
                if (ActionType == "CHEGIRMA") return "#4338CA";
                if (ActionType == "SMENA_YOPISH") return "#15803D";
                return "#334155";
            }
        }
    }
}
