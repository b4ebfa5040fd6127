/*
 * Carries one cashier shift: who worked it, when it started and closed, totals per payment method,
 * service fees and receipt count. Read-only helpers format these values for display.
 */
using System;

namespace AlteDex.Models
{
    public class Shift
    {
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime? ClosedAt { get; set; }
        public decimal TotalCash { get; set; }
        public decimal TotalCard { get; set; }
        public decimal TotalOnline { get; set; }
        public decimal TotalServiceFee { get; set; }
        public int TotalReceipts { get; set; }
        public string Status { get; set; }  // "Ochiq" yoki "Yopilgan"

        /// <summary>
        /// Sums only the three payment methods; TotalServiceFee is not added.
        /// </summary>
        public decimal GrandTotal => TotalCash + TotalCard + TotalOnline;
        public string FormattedStart => StartedAt.ToString("dd.MM.yyyy HH:mm");
        /// <summary>
        /// A null ClosedAt shows the open-shift text instead of a time.
        /// </summary>
        public string FormattedEnd => ClosedAt.HasValue ? ClosedAt.Value.ToString("dd.MM.yyyy HH:mm") : "Hali ochiq";
    }
}
