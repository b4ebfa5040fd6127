using System;
using System.Collections.Generic;
using AlteDex.Models;

namespace AlteDex.Services
{
    /// <summary>
    /// Checkout (kassa hisob-kitob) mantiqi uchun dependency-free, test qilinadigan yagona manba
    /// (single source of truth). Bu sinf hech qanday UI / DB ma'lumotlariga tayanmaydi.
    /// </summary>
    public static class CheckoutCalculator
    {
        /// <summary>
        /// Savat (cart) ichidagi barcha element-larning Total qiymatlari yig'indisi.
        /// Null qaytarmaydi — null yoki bo'sh ro'yxat 0m qaytaradi, manfiy natija 0m ga tushiriladi.
        /// </summary>
        public static decimal CalculateSubtotal(IEnumerable<OrderItem> items)
        {
            // A null list gives 0 instead of throwing; null entries are skipped below.
            if (items == null) return 0m;

            decimal sum = 0m;
            foreach (var item in items)
            {
                if (item == null) continue;
                sum += item.Total;
            }
            // Items with a negative Total can lower the sum, but the result never goes below 0.
            return Math.Max(0m, sum);
        }

        /// <summary>
        /// Xizmat haqi (Service Fee) hisoblash: subtotal × feeRate kasr
        /// (masalan, 10% uchun <c>0.10m</c>), butun songa yaxlitlanadi.
        /// Manfiy yoki nol kirish 0m qaytaradi.
        /// </summary>
        public static decimal CalculateServiceFee(decimal subtotal, decimal feeRate)
        {
            if (subtotal <= 0m || feeRate <= 0m) return 0m;
            // Math.Round defaults to banker's rounding: 125 × 0.10 = 12.5 gives 12, while 135 ×
            // 0.10 = 13.5 gives 14.
            return Math.Round(subtotal * feeRate, 0);
        }

        /// <summary>
        /// Foizli chegirma (0..100). 100% va undan yuqori bo'lsa butun subtotal qaytadi.
        /// Manfiy yoki nol kirish 0m qaytaradi.
        /// </summary>
        public static decimal CalculatePercentageDiscount(decimal subtotal, decimal percentage)
        {
            if (subtotal <= 0m || percentage <= 0m) return 0m;
            // Returning the subtotal itself keeps the discount from ever exceeding it.
            if (percentage >= 100m) return subtotal;

            // Example: 10,005 × (5 / 100) = 500.25, which rounds to 500.
            var result = Math.Round(subtotal * (percentage / 100m), 0);
            // Rounding can push a fractional subtotal's discount above the subtotal (0.6 at 99%
            // gives 1), so it is capped.
            return Math.Min(result, subtotal);
        }

        /// <summary>
        /// So'ralgan chegirmani 0..subtotal oralig'iga cheklaydi.
        /// </summary>
        public static decimal SanitizeDiscount(decimal requestedDiscount, decimal subtotal)
        {
            if (requestedDiscount <= 0m || subtotal <= 0m) return 0m;
            if (requestedDiscount > subtotal) return subtotal;
            return requestedDiscount;
        }

        /// <summary>
        /// Bonus chegirmasiz yakuniy to'lanadigan summa.
        /// </summary>
        public static decimal CalculatePayableTotal(decimal subtotal, decimal serviceFee, decimal discount)
        {
            // Passes a bonus of 0 so both overloads share one formula.
            return CalculatePayableTotal(subtotal, serviceFee, discount, 0m);
        }

        /// <summary>
        /// Yakuniy to'lanadigan summa: subtotal + xizmat haqi - chegirma - bonus chegirma.
        /// Manfiy natija 0m ga tushiriladi.
        /// </summary>
        public static decimal CalculatePayableTotal(decimal subtotal, decimal serviceFee, decimal discount, decimal bonusDiscount)
        {
            var calculated = subtotal + serviceFee - discount - bonusDiscount;
            // Example: 50,000 + 5,000 − 60,000 = −5,000, which is returned as 0.
            return calculated < 0m ? 0m : calculated;
        }

        /// <summary>
        /// Qaytim: olingan naqd pul - to'lanadigan summa.
        /// </summary>
        public static decimal CalculateChange(decimal receivedCash, decimal payableTotal)
        {
            // Not clamped: a negative result is the amount still missing from the cash received.
            return receivedCash - payableTotal;
        }

        /// <summary>
        /// Split to'lovda qolgan summa: <c>payable - (cash + card)</c>.
        /// </summary>
        public static decimal CalculateSplitRemaining(decimal payableTotal, decimal cashPart, decimal cardPart)
        {
            return CalculateSplitRemaining(payableTotal, cashPart, cardPart, 0m);
        }

        /// <summary>
        /// Split to'lovda qolgan summa: <c>payable - (cash + card + online)</c>.
        /// </summary>
        public static decimal CalculateSplitRemaining(decimal payableTotal, decimal cashPart, decimal cardPart, decimal onlinePart)
        {
            // Not clamped: positive means still owed, negative means the parts exceed the payable
            // total.
            return payableTotal - (cashPart + cardPart + onlinePart);
        }
    }
}
