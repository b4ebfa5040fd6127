/*
 * Checks CheckoutCalculator's pure money arithmetic: subtotal, service fee, percentage and fixed
 * discounts, payable total, change, and what is left of a split payment. No database is involved.
 * Each assertion is a worked number, and the edge cases show how results are clamped to a valid
 * range.
 */
using System.Collections.Generic;
using AlteDex.Models;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class CheckoutCalculatorTests
    {
        [Fact]
        public void Subtotal_CountsWeightAndModifierLines_AndServiceFee()
        {
            // Weight line: 1.25 kg × 160000 = 200000. Unit line: 2 × (45000 + 5000 modifier) =
            // 100000. The null entry is skipped, so the subtotal is 300000.
            var items = new List<OrderItem>
            {
                new OrderItem { Product = new Product { Name = "Tandir Qo'zichoq", Unit = "kg", Price = 160000 }, WeightKg = 1.25m },
                new OrderItem { Product = new Product { Name = "Osh", Unit = "pors", Price = 45000 }, Quantity = 2, ModifierExtraPrice = 5000 },
                null
            };

            Assert.Equal(300000m, CheckoutCalculator.CalculateSubtotal(items));
            Assert.Equal(0m, CheckoutCalculator.CalculateSubtotal(null));
            Assert.Equal(30000m, CheckoutCalculator.CalculateServiceFee(300000, 0.10m));
            Assert.Equal(0m, CheckoutCalculator.CalculateServiceFee(300000, 0));
            // A zero rate or a negative subtotal gives no fee.
            Assert.Equal(0m, CheckoutCalculator.CalculateServiceFee(-1, 0.10m));
        }

        [Fact]
        public void Discounts_PercentageAndSanitize()
        {
            Assert.Equal(15000m, CheckoutCalculator.CalculatePercentageDiscount(150000, 10));
            Assert.Equal(150000m, CheckoutCalculator.CalculatePercentageDiscount(150000, 100));
            // A percentage above 100 is capped at the whole amount.
            Assert.Equal(150000m, CheckoutCalculator.CalculatePercentageDiscount(150000, 120));
            Assert.Equal(0m, CheckoutCalculator.CalculatePercentageDiscount(150000, 0));

            // A fixed discount is clamped to the range from zero to the subtotal.
            Assert.Equal(20000m, CheckoutCalculator.SanitizeDiscount(20000, 150000));
            Assert.Equal(150000m, CheckoutCalculator.SanitizeDiscount(200000, 150000));
            Assert.Equal(0m, CheckoutCalculator.SanitizeDiscount(-5000, 150000));
        }

        [Fact]
        public void PayableNeverBelowZero_ChangeAndSplitRemaining()
        {
            // 300000 + 30000 − 30000 − 10000 = 290000. In the last call, 100000 + 10000 − 150000
            // would be negative, so the result is floored at zero.
            Assert.Equal(290000m, CheckoutCalculator.CalculatePayableTotal(300000, 30000, 30000, 10000));
            Assert.Equal(300000m, CheckoutCalculator.CalculatePayableTotal(300000, 30000, 30000));
            Assert.Equal(0m, CheckoutCalculator.CalculatePayableTotal(100000, 10000, 150000, 0));

            Assert.Equal(210000m, CheckoutCalculator.CalculateChange(500000, 290000));
            // 290000 due minus payments of 100000, 150000 and 40000 leaves 0; without the last
            // payment, 40000 remains.
            Assert.Equal(0m, CheckoutCalculator.CalculateSplitRemaining(290000, 100000, 150000, 40000));
            Assert.Equal(40000m, CheckoutCalculator.CalculateSplitRemaining(290000, 100000, 150000));
        }
    }
}
