/*
 * Computes split-bill totals and moves order lines between the lists that hold the parts of a
 * split bill. The totals chain together: the subtotal feeds the service fee, and both with a
 * discount feed the grand total, which FormatSplitPreCheck prints on an interim pre-check.
 * MoveItem changes both lists and the moved item in place, merging into an equivalent target line
 * when one exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlteDex.Models;

namespace AlteDex.Services
{
    public static class SplitBillService
    {
        /// <summary>
        /// Elementlardan summani hisoblaydi
        /// </summary>
        public static decimal CalculateSubtotal(IEnumerable<OrderItem> items)
        {
            // A null collection and null entries add nothing, so an empty or missing list gives 0.
            if (items == null) return 0;
            decimal sum = 0m;
            foreach (var item in items)
            {
                if (item != null)
                    sum += item.Total;
            }
            return sum;
        }

        /// <summary>
        /// Xizmat haqi (Service Fee) ni hisoblaydi
        /// </summary>
        public static decimal CalculateServiceFee(decimal subtotal, decimal rate = 0.10m)
        {
            if (subtotal <= 0 || rate <= 0) return 0m;
            // Rounded to whole units with Math.Round's default round-half-to-even rule: 123,456 at
            // 0.10 gives 12,345.6 → 12,346, while 125 at 0.10 gives 12.5 → 12.
            return Math.Round(subtotal * rate, 0);
        }

        /// <summary>
        /// Yakuniy umumiy summani hisoblaydi
        /// </summary>
        public static decimal CalculateGrandTotal(decimal subtotal, decimal serviceFee, decimal discount = 0m)
        {
            // A discount larger than subtotal plus fee gives 0 instead of a negative total: 50,000
            // + 5,000 − 60,000 → 0.
            decimal total = subtotal + serviceFee - discount;
            return total > 0 ? total : 0m;
        }

        /// <summary>
        /// Tovarni bitta buyurtma ro'yxatidan boshqa ro'yxatga ko'chiradi (Drag & Drop formatida)
        /// </summary>
        public static bool MoveItem(IList<OrderItem> sourceList, IList<OrderItem> targetList, OrderItem itemToMove, int moveQty)
        {
            // Returns false and changes nothing when any argument is null, the quantity is not
            // positive or the item is not in the source list.
            if (sourceList == null || targetList == null || itemToMove == null || moveQty <= 0)
                return false;

            if (!sourceList.Contains(itemToMove))
                return false;

            // Asking for more than the line holds moves the whole line: quantity 3 with moveQty 5
            // moves 3.
            if (moveQty > itemToMove.Quantity)
                moveQty = itemToMove.Quantity;

            // Maqsadli ro'yxatda xuddi shu mahsulot (shu izohlar, modifiers, oshxona holati va mehmon bilan) mavjudligini tekshiramiz
            OrderItem targetItem = null;
            for (int i = 0; i < targetList.Count; i++)
            {
                var t = targetList[i];
                // Weight items never merge and always get a new line, so separate WeightKg values
                // stay apart; otherwise only the first matching target line receives the quantity.
                if (t != null && t.Product != null && itemToMove.Product != null && !itemToMove.IsWeightItem &&
                    t.Product.Id == itemToMove.Product.Id &&
                    t.Notes == itemToMove.Notes &&
                    t.ModifierExtraPrice == itemToMove.ModifierExtraPrice &&
                    t.IsSentToKitchen == itemToMove.IsSentToKitchen && t.GuestNumber == itemToMove.GuestNumber)
                {
                    targetItem = t;
                    break;
                }
            }

            if (targetItem != null)
            {
                targetItem.Quantity += moveQty;
            }
            else
            {
                // The new line is a separate object carrying the compared fields plus WeightKg;
                // the source item itself is never placed in the target list.
                OrderItem moved = new OrderItem
                {
                    Product = itemToMove.Product,
                    Quantity = moveQty,
                    Notes = itemToMove.Notes,
                    ModifierExtraPrice = itemToMove.ModifierExtraPrice,
                    WeightKg = itemToMove.WeightKg,
                    IsSentToKitchen = itemToMove.IsSentToKitchen,
                    GuestNumber = itemToMove.GuestNumber
                };
                targetList.Add(moved);
            }

            // Manba ro'yxatidan olib tashlash yoki miqdorini kamaytirish
            if (moveQty >= itemToMove.Quantity)
            {
                // Because moveQty was clamped, this branch means the whole line moved: quantity 3
                // moving 3 removes it, while moving 1 leaves quantity 2 in the source.
                sourceList.Remove(itemToMove);
            }
            else
            {
                itemToMove.Quantity -= moveQty;
            }

            return true;
        }

        /// <summary>
        /// Oraliq pre-check printerga yuborish uchun chiroyli matn formatlaydi
        /// </summary>
        public static string FormatSplitPreCheck(string tableName, string waiterName, int billPart, int totalParts, IEnumerable<OrderItem> items, decimal serviceFeeRate, decimal discount, int lineWidth = ReceiptFormatter.DefaultLineWidth, string companyName = "OBTETRO RESTORAN")
        {
            // The totals come from the same helpers as the rest of the service, so the printed
            // figures match what CalculateGrandTotal gives for these items.
            decimal subtotal = CalculateSubtotal(items);
            decimal serviceFee = CalculateServiceFee(subtotal, serviceFeeRate);
            decimal grandTotal = CalculateGrandTotal(subtotal, serviceFee, discount);

            var sb = new StringBuilder();
            string separator = new string('-', lineWidth);
            string doubleSeparator = new string('=', lineWidth);

            // Sarlavha
            sb.AppendLine(doubleSeparator);
            sb.AppendLine(ReceiptFormatter.CenterText(companyName, lineWidth));
            sb.AppendLine(ReceiptFormatter.CenterText($"BO'LINGAN PRE-CHEK ({billPart}/{totalParts})", lineWidth));
            sb.AppendLine(doubleSeparator);

            // Ma'lumotlar
            sb.AppendLine(ReceiptFormatter.FormatRow("Stol:", tableName, lineWidth));
            sb.AppendLine(ReceiptFormatter.FormatRow("Ofitsiant:", waiterName ?? "Ofitsiant", lineWidth));
            // The time is taken when the text is formatted, not when the order was placed.
            sb.AppendLine(ReceiptFormatter.FormatRow("Vaqt:", DateTime.Now.ToString("dd.MM.yyyy HH:mm"), lineWidth));
            sb.AppendLine(separator);

            // Taomlar jadvali sarlavhasi
            sb.AppendLine(ReceiptFormatter.FormatRow("NOMI", "MIQDOR   SUMMA", lineWidth));
            sb.AppendLine(separator);

            // Tovarlar
            foreach (var item in items ?? new List<OrderItem>())
            {
                if (item == null) continue;

                sb.AppendLine(ReceiptFormatter.FormatItemRow(item.Name, item.Quantity, item.Price, item.Total, lineWidth));
                if (item.HasNotes)
                {
                    sb.AppendLine("  " + item.DisplayNotesText);
                }
            }
            sb.AppendLine(separator);

            // Hisob-kitob natijasi
            sb.AppendLine(ReceiptFormatter.FormatRow("Oraliq jami:", $"{subtotal:N0} so'm", lineWidth));
            // The rate is a fraction, so 0.10 prints as 10% and 0.125 as 12.5%; the fee line is
            // left out when the rate is zero or negative.
            decimal ratePercent = serviceFeeRate * 100m;
            if (ratePercent > 0)
            {
                sb.AppendLine(ReceiptFormatter.FormatRow($"Xizmat haqi ({ratePercent:0.##}%):", $"{serviceFee:N0} so'm", lineWidth));
            }
            if (discount > 0)
            {
                // The discount line appears only for a positive discount and shows it with a minus
                // sign.
                sb.AppendLine(ReceiptFormatter.FormatRow("Chegirma:", $"-{discount:N0} so'm", lineWidth));
            }
            sb.AppendLine(doubleSeparator);
            sb.AppendLine(ReceiptFormatter.FormatRow("TO'LANADIGAN SUMMA:", $"{grandTotal:N0} SO'M", lineWidth));
            sb.AppendLine(doubleSeparator);

            // Pastki qism
            sb.AppendLine(ReceiptFormatter.CenterText("* Ushbu chek oraliq hisobdir *", lineWidth));
            sb.AppendLine(ReceiptFormatter.CenterText("Fiskal chek to'lovdan so'ng beriladi", lineWidth));

            return sb.ToString();
        }
    }
}
