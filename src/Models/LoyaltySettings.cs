namespace AlteDex.Models
{
    /// <summary>
    /// Sodiqlik (bonus) dasturi sozlamalari. Standart qiymatlar LoyaltyService dagi sozlama standartlari bilan bir xil.
    /// </summary>
    public class LoyaltySettings
    {
        public bool IsEnabled { get; set; } = true;
        public decimal DefaultPercent { get; set; } = 5.0m;
        public decimal SilverSpentThreshold { get; set; } = 1000000m;
        public decimal SilverPercent { get; set; } = 7.0m;
        public decimal GoldSpentThreshold { get; set; } = 5000000m;
        public decimal GoldPercent { get; set; } = 10.0m;
        public int MaxBonusPaymentPercent { get; set; } = 50;
        public bool AllowOnDiscountedOrders { get; set; } = false;
    }
}
