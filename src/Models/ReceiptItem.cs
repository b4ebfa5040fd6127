/*
 * Holds one receipt line and a display string for its total.
 */
namespace AlteDex.Models
{
    public class ReceiptItem
    {
        public int Id { get; set; }
        public int ReceiptId { get; set; }
        public string ProductName { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// N0 shows Total with no decimals and the current culture's group separators.
        /// </summary>
        public string FormattedTotal => $"{Total:N0} so'm";
    }
}
