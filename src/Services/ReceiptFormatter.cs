/*
 * Builds plain-text receipts and tickets for fixed-width monospace printers as strings padded with
 * spaces, for a restaurant POS: pre-checks, payment receipts, reprints, Z-reports, kitchen
 * tickets, void and cancellation slips, cash orders and write-off acts. Four low-level helpers
 * (CenterText, FormatRow, FormatDivider and the two item-row formatters) compute padding from a
 * column width. Each document method stacks their output line by line in a StringBuilder and
 * returns the whole text. The pre-check and kitchen renderers also read a ReceiptTemplateSettings
 * object; when none is passed, they load one from ReceiptTemplateService, or fall back to a
 * built-in default if that load throws. No state is shared between calls, apart from reading the
 * clock and the template service.
 */
using System;
using System.Text;
using System.Collections.Generic;
using AlteDex.Models;

namespace AlteDex.Services
{
    /// <summary>
    /// Analog "Chekkacha" — 100% Native Monospace Terminal Chek Generator
    /// Klassik termal POS printerlarini to'liq simulyatsiya qilish uchun belgilangan (width) enida matn bo'shliqlari bilan formatlash.
    /// </summary>
    public static class ReceiptFormatter
    {
        /// <summary>
        /// Every method that takes a width defaults to this value. Dividers are exactly this long,
        /// and padded rows aim for it, but a row can run longer when its content cannot be
        /// shortened.
        /// </summary>
        public const int DefaultLineWidth = 40; // Standard 80mm/58mm receipt monospace columns

        /// <summary>
        /// Matnni chek kengligi bo'yicha markazga suradi
        /// </summary>
        public static string CenterText(string text, int width)
        {
            // A null or empty input still yields a full blank line of width spaces, so callers
            // keep their line count. A zero or negative width yields an empty string instead of
            // making new string throw on a negative count.
            if (string.IsNullOrEmpty(text)) return new string(' ', width > 0 ? width : 0);
            // Trimming comes after the empty check, so whitespace-only text becomes length 0 and
            // is padded to a blank line. Leading and trailing spaces in real text never take part
            // in the centering.
            text = text.Trim();
            int len = text.Length;
            // Text as wide as the line or wider is returned unpadded and untruncated, so one
            // overlong line can wrap on the printer.
            if (len >= width) return text;
            
            int spaces = width - len;
            // With an odd gap the extra space goes on the right. For example, "ABC" at width 40
            // leaves 37 spaces, split 18 on the left and 19 on the right.
            int left = spaces / 2;
            int right = spaces - left;
            return new string(' ', left) + text + new string(' ', right);
        }

        /// <summary>
        /// Chap tarafdagi matn va o'ng tarafdagi matnni sahifa oxiriga qadar tekislaydi (Justified)
        /// </summary>
        public static string FormatRow(string left, string right, int width)
        {
            // Null sides are treated as empty, so a missing value prints as a bare label or a
            // label pushed against the right edge.
            left = left ?? "";
            right = right ?? "";

            // Agar text juda uzun bo'lib ketsa, uni kesish
            if (left.Length + right.Length >= width)
            {
                // The condition uses >= and not >, so an exact fit still gets trimmed. Without the
                // trim the two sides would touch with no gap. max is the room the left side may
                // take, including one trailing separator space.
                int max = width - right.Length - 1;
                if (max > 3)
                {
                    // The left side becomes max-1 characters plus a space, and the padding
                    // computed below then comes to exactly 1, so the row is exactly width long.
                    // For example, with width 40, a 35-char left and a 10-char right: max=29, left
                    // is cut to 28 chars plus a space, and 29+1+10 = 40.
                    left = left.Substring(0, max - 1) + " ";
                }
                else
                {
                    // When the right side alone nearly fills the line, nothing is cut. The two
                    // sides are joined with one space and the row can be wider than width.
                    return left + " " + right;
                }
            }

            int spaces = width - left.Length - right.Length;
            // At least one space always separates the sides, even if the arithmetic gives zero or
            // less.
            return left + new string(' ', spaces > 0 ? spaces : 1) + right;
        }

        /// <summary>
        /// Chek bo'limlarini ajratuvchi markaziy chiziq
        /// </summary>
        public static string FormatDivider(char ch, int width)
        {
            // A zero or negative width gives an empty divider, because new string would throw on a
            // negative count.
            if (width <= 0) return "";
            return new string(ch, width);
        }

        /// <summary>
        /// Mahsulot satrini ikki qatorli yoki bitta qatorli ko'rinishda formatlaydi:
        /// 
        /// Plov Osh
        ///    2x 45,000        90,000
        ///    
        /// Agar nom juda uzun bo'lsa, uni yuqori satrga joylash
        /// </summary>
        public static string FormatItemRow(string name, int qty, decimal price, decimal total, int width)
        {
            // The name is trimmed so that stray spaces do not push the amounts to the right.
            name = (name ?? "").Trim();
            // N0 formats with the current culture's group separator and no decimals, so the column
            // widths below depend on that culture. With a comma separator, qty 2 and price 45000
            // give "2x45,000".
            string qtyPriceText = $"{qty}x{price:N0}";
            string totalText = $"{total:N0}";

            int amountsWidth = qtyPriceText.Length + 1 + totalText.Length;
            // maxNameLen is what is left for the name after the amounts block and one mandatory
            // gap space.
            int maxNameLen = width - amountsWidth - 1;

            if (name.Length <= maxNameLen)
            {
                // Nom va narxlar bir qatorda chiroyli tekislangan holda
                int spaces = maxNameLen - name.Length + 1;
                return $"{name}{new string(' ', spaces > 0 ? spaces : 1)}{qtyPriceText} {totalText}";
            }
            else
            {
                // Nom juda uzun - uni yuqori qatorga tushirish
                StringBuilder sb = new StringBuilder();
                // A name too long for one row goes on its own line, neither truncated nor wrapped,
                // so it can exceed width. AppendLine uses Environment.NewLine for the break inside
                // the returned string.
                sb.AppendLine(name);
                
                // The second line uses a spaced "qty x price = total" form. PadLeft right-aligns
                // it when it is shorter than width and leaves it unchanged when it is longer.
                string fullLine = $"{qty} x {price:N0} = {total:N0}";
                sb.Append(fullLine.PadLeft(width));

                return sb.ToString();
            }
        }

        /// <summary>
        /// OrderItem uchun chek satri (og'irlikli mahsulotlarni doimo vazn bilan chiqaradi).
        /// </summary>
        public static string FormatOrderItemRow(OrderItem it, int width)
        {
            // A null item produces an empty string, which the caller's AppendLine turns into a
            // blank line.
            if (it == null) return "";
            
            string name = (it.Name ?? "").Trim();
            
            string qtyPriceText;
            // Weight items print their DisplayQuantityText instead of the plain Quantity, so a
            // weighed product shows its weight rather than a unit count. A null Product counts as
            // a non-weight item.
            if (it.Product != null && it.Product.IsWeightItem)
            {
                // Og'irlikli mahsulot: vazn x narx
                qtyPriceText = $"{it.DisplayQuantityText}x{it.Price:N0}";
            }
            else
            {
                // Oddiy mahsulot: 2x45,000
                qtyPriceText = $"{it.Quantity}x{it.Price:N0}";
            }

            string totalText = $"{it.Total:N0}";
            int amountsWidth = qtyPriceText.Length + 1 + totalText.Length;
            // The same width arithmetic as FormatItemRow is used, so rows from both methods line
            // up on the same printer width.
            int maxNameLen = width - amountsWidth - 1;

            if (name.Length <= maxNameLen)
            {
                int spaces = maxNameLen - name.Length + 1;
                return $"{name}{new string(' ', spaces > 0 ? spaces : 1)}{qtyPriceText} {totalText}";
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(name);
                // The fallback line repeats the weight and unit choice made above, because it is
                // built separately from qtyPriceText.
                string fullLine = it.Product != null && it.Product.IsWeightItem 
                    ? $"{it.DisplayQuantityText} x {it.Price:N0} = {it.Total:N0}" 
                    : $"{it.Quantity} x {it.Price:N0} = {it.Total:N0}";
                sb.Append(fullLine.PadLeft(width));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Stolda o'tirgan mijozlarga oldindan hisob (Pre-Check) chiqarish
        /// </summary>
        public static string FormatPreCheck(string tableName, string waiterName, IEnumerable<OrderItem> items, decimal subtotal, decimal serviceFee, decimal discount, decimal payableTotal, int guestCount = 1, int width = DefaultLineWidth, string companyName = "OBTETRO RESTORAN", string headerNote = "", string wifiName = "", string wifiPassword = "", Customer customer = null)
        {
            // Passing a null template makes the full overload load the pre-check template itself,
            // so callers of this shorter signature always get the stored or default layout.
            return FormatPreCheck(tableName, waiterName, items, subtotal, serviceFee, discount, payableTotal, guestCount, width, companyName, headerNote, wifiName, wifiPassword, customer, null);
        }

        /// <summary>
        /// DB-driven Premium PreCheck Renderer
        /// </summary>
        public static string FormatPreCheck(string tableName, string waiterName, IEnumerable<OrderItem> items, decimal subtotal, decimal serviceFee, decimal discount, decimal payableTotal, int guestCount, int width, string companyName, string headerNote, string wifiName, string wifiPassword, Customer customer, ReceiptTemplateSettings template)
        {
            if (template == null)
            {
                // Any exception from the template service is swallowed and replaced with the
                // built-in default, so printing a pre-check never fails on template loading. From
                // here on, template is non-null.
                try { template = ReceiptTemplateService.GetPreCheckTemplate(); } catch { template = ReceiptTemplateSettings.CreateDefaultPreCheck(); }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            
            // 1. Shapka / HeaderTitle
            string hdr = string.IsNullOrEmpty(template.HeaderTitle) ? (companyName ?? "OBTETRO RESTORAN") : template.HeaderTitle;
            sb.AppendLine(CenterText(hdr, width));
            
            // 2. SubTitle / Custom Strings
            string sub = string.IsNullOrEmpty(template.SubTitle) ? "PRE-CHEK\n(Oldindan hisob-kitob)" : template.SubTitle;
            // Splitting on both CR and LF with RemoveEmptyEntries lets multi-line subtitles use
            // either line-ending style without producing blank lines from "\r\n" pairs. Each piece
            // is centered separately.
            string[] subLines = sub.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in subLines)
            {
                sb.AppendLine(CenterText(line.Trim(), width));
            }
            
            // 3. Header Note
            string customHdrNote = string.IsNullOrEmpty(template.HeaderNote) ? headerNote : template.HeaderNote;
            if (!string.IsNullOrEmpty(customHdrNote))
                sb.AppendLine(CenterText(customHdrNote, width));
                
            sb.AppendLine(FormatDivider('=', width));
            
            // 4. Meta Row: Stol & Sana
            string metaLeft = template.ShowTableName ? ((template.TablePrefix ?? "Stol: ") + (tableName ?? "-")) : "";
            // The time comes from DateTime.Now at render time, not from the order. An empty
            // DateTimeFormat falls back to day.month.year hours:minutes.
            string metaRight = template.ShowDateTime ? ("Vaqt: " + DateTime.Now.ToString(string.IsNullOrEmpty(template.DateTimeFormat) ? "dd.MM.yyyy HH:mm" : template.DateTimeFormat)) : "";
            // The meta row is skipped entirely when both sides are hidden, so no blank padded line
            // appears.
            if (!string.IsNullOrEmpty(metaLeft) || !string.IsNullOrEmpty(metaRight))
            {
                sb.AppendLine(FormatRow(metaLeft, metaRight, width));
            }
            
            // 5. Meta Row: Ofitsiant & Guest Count
            string metaLeft2 = template.ShowWaiterName ? ("Ofitsiant: " + (waiterName ?? "-")) : "";
            string metaRight2 = template.ShowGuestCount ? ("Mehmonlar: " + guestCount) : "";
            if (!string.IsNullOrEmpty(metaLeft2) || !string.IsNullOrEmpty(metaRight2))
            {
                sb.AppendLine(FormatRow(metaLeft2, metaRight2, width));
            }
            
            sb.AppendLine(FormatDivider('-', width));
            // The column header is laid out with FormatRow, so it sits at the same edges as the
            // item rows below.
            sb.AppendLine(FormatRow("Mahsulot", "Soni x Narxi   Jami", width));
            sb.AppendLine(FormatDivider('-', width));
            
            int count = 0;
            if (items != null)
            {
                foreach (var it in items)
                {
                    // Null entries are skipped and not counted, so a list that holds only nulls
                    // still shows the empty-cart line.
                    if (it == null) continue;
                    count++;
                    sb.AppendLine(FormatOrderItemRow(it, width));
                    
                    // Item Notes inside PreCheck
                    if (template.ShowItemNotes && it.HasNotes)
                    {
                        string p = string.IsNullOrEmpty(template.NotesPrefix) ? "* " : template.NotesPrefix;
                        // Notes are indented three spaces and written as they are, without
                        // wrapping to width.
                        sb.AppendLine($"   {p}{it.Notes}");
                    }
                    
                    if (template.ShowItemDividers)
                    {
                        sb.AppendLine(FormatDivider('.', width));
                    }
                }
            }
            
            // The placeholder makes an order with no items print visibly empty instead of jumping
            // straight to the totals.
            if (count == 0)
            {
                sb.AppendLine(CenterText("[ Savat bo'sh ]", width));
            }
            
            // 6. Subtotals & Fees
            sb.AppendLine(FormatDivider('-', width));
            // The totals are printed as passed in and are not recomputed from the items, so the
            // caller must keep subtotal, fees, discount and payableTotal consistent.
            if (template.ShowSubtotal)
                sb.AppendLine(FormatRow("Oraliq summa:", $"{subtotal:N0} so'm", width));
            
            // Service fee and discount lines need both the template flag and a positive amount, so
            // zero values never print.
            if (template.ShowServiceFee && serviceFee > 0)
                sb.AppendLine(FormatRow("Xizmat haqi:", $"{serviceFee:N0} so'm", width));
                
            if (template.ShowDiscount && discount > 0)
                sb.AppendLine(FormatRow("Chegirma:", $"-{discount:N0} so'm", width));
                
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(FormatRow("JAMI TO'LOV:", $"{payableTotal:N0} so'm", width));
            sb.AppendLine(FormatDivider('=', width));
            
            // 7. Split Bill Hints
            if (template.ShowSplitBillHint && guestCount > 1 && payableTotal > 0)
            {
                // Math.Round on a decimal with no mode uses banker's rounding to a whole number.
                // For example, 250,000 split across 3 guests gives 83,333.33, which prints as
                // 83,333 each. The shares therefore need not add back to the total exactly.
                decimal splitPerGuest = Math.Round(payableTotal / guestCount);
                sb.AppendLine(CenterText($"💡 {guestCount} kishi uchun: har biriga {splitPerGuest:N0} so'mdan", width));
                sb.AppendLine(FormatDivider('-', width));
            }
            
            // 8. Customer Loyalty
            if (template.ShowCustomerLoyalty && customer != null)
            {
                sb.AppendLine(CenterText("SODIQLIK DASTURI (BONUS)", width));
                sb.AppendLine(FormatRow("Mijoz:", customer.Name, width));
                sb.AppendLine(FormatRow("Telefon:", customer.FormattedPhone, width));
                sb.AppendLine(FormatRow("Mavjud bonus:", customer.FormattedBonusBalance, width));
                // The bonus shown is worked out here from payableTotal and the customer's cashback
                // percent, then rounded to a whole amount. This method only prints it.
                decimal earned = Math.Round(payableTotal * (customer.CashbackPercent / 100));
                sb.AppendLine(FormatRow($"Ushbu xariddan ({customer.CashbackPercent:0.#}%):", $"+{earned:N0} so'm", width));
                sb.AppendLine(FormatDivider('=', width));
            }
            
            // 9. Fiscal Notice & Wifi
            if (template.ShowNonFiscalNotice)
            {
                sb.AppendLine(CenterText("* Ushbu hujjat to'lov cheki *", width));
                sb.AppendLine(CenterText("* hisoblanmaydi *", width));
            }
            
            // The Wi-Fi line needs the template flag and a non-empty network name. The password
            // part is added only when one is given.
            if (template.ShowWifiInfo && !string.IsNullOrEmpty(wifiName))
            {
                string wifi = "Wi-Fi: " + wifiName;
                if (!string.IsNullOrEmpty(wifiPassword)) wifi += $" | Parol: {wifiPassword}";
                sb.AppendLine(FormatDivider('-', width));
                sb.AppendLine(CenterText(wifi, width));
            }
            
            // The footer note comes only from the template. This method has no parameter for it.
            if (!string.IsNullOrEmpty(template.PreCheckFooterNote))
            {
                sb.AppendLine(FormatDivider('-', width));
                sb.AppendLine(CenterText(template.PreCheckFooterNote, width));
            }
            
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// POS to'lov amalga oshirilgandan so'ng yakuniy yoki fiskal chek (payment didi)
        /// </summary>
        public static string FormatPaymentReceipt(Receipt receipt, IEnumerable<ReceiptItem> items, decimal changeAmount = 0, string companyName = "OBTETRO RESTORAN", string address = "Toshkent sh., Chilonzor tumani", string phone = "+998 71 200-00-00", int width = DefaultLineWidth, string headerNote = "", string footerNote = "", string wifiName = "", string wifiPassword = "", Customer customer = null, decimal bonusSpent = 0, decimal bonusEarned = 0)
        {
            // A null receipt is replaced with a new default Receipt, so the header rows print
            // default field values instead of throwing.
            if (receipt == null) receipt = new Receipt();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            // Unlike the pre-check, the company name here always comes from the argument. No
            // template is consulted anywhere in this method.
            sb.AppendLine(CenterText(companyName, width));
            if (!string.IsNullOrEmpty(headerNote))
                sb.AppendLine(CenterText(headerNote, width));
            if (!string.IsNullOrEmpty(address))
                sb.AppendLine(CenterText(address, width));
            if (!string.IsNullOrEmpty(phone))
                sb.AppendLine(CenterText("Tel: " + phone, width));
            sb.AppendLine(FormatDivider('=', width));
            
            // Receipt info
            sb.AppendLine(FormatRow("Chek: " + receipt.ReceiptNumber, "Sana: " + receipt.CreatedAt.ToString("dd.MM.yyyy"), width));
            sb.AppendLine(FormatRow("Vaqt: " + receipt.CreatedAt.ToString("HH:mm:ss"), "Stol: " + receipt.TableNumber, width));
            sb.AppendLine(FormatRow("Kassir: " + (receipt.CashierName ?? "-"), "Ofitsiant: " + (receipt.WaiterName ?? "-"), width));
            
            sb.AppendLine(FormatDivider('-', width));
            sb.AppendLine(FormatRow("Mahsulot", "Soni x Narxi   Jami", width));
            sb.AppendLine(FormatDivider('-', width));

            int count = 0;
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (it == null) continue;
                    count++;
                    // Receipt items go through FormatItemRow with a plain integer quantity, so the
                    // weight-aware formatting of FormatOrderItemRow is not used here.
                    sb.AppendLine(FormatItemRow(it.ProductName, it.Quantity, it.Price, it.Total, width));
                }
            }

            sb.AppendLine(FormatDivider('-', width));
            
            // The subtotal line is always printed, even when it is zero. Service fee and discount
            // appear only when positive.
            sb.AppendLine(FormatRow("Oraliq summa:", $"{receipt.Subtotal:N0} so'm", width));
            if (receipt.ServiceFee > 0)
                sb.AppendLine(FormatRow("Xizmat haqi:", $"{receipt.ServiceFee:N0} so'm", width));
            if (receipt.DiscountAmount > 0)
                sb.AppendLine(FormatRow("Chegirma:", $"-{receipt.DiscountAmount:N0} so'm", width));
                
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(FormatRow("JAMI TO'LOV:", $"{receipt.GrandTotal:N0} so'm", width));
            sb.AppendLine(FormatDivider('=', width));
            
            // Payment details
            if (receipt.PaymentMethod == "BO'LIB TO'LASH")
            {
                sb.AppendLine(FormatRow("To'lov turi:", "BO'LIB TO'LASH", width));
                // Only the non-zero parts of a split payment are listed, so a cash-and-card split
                // shows two sub-rows.
                if (receipt.CashAmount > 0)
                    sb.AppendLine(FormatRow("  - Naqd:", $"{receipt.CashAmount:N0} so'm", width));
                if (receipt.CardAmount > 0)
                    sb.AppendLine(FormatRow("  - Karta:", $"{receipt.CardAmount:N0} so'm", width));
                if (receipt.OnlineAmount > 0)
                    sb.AppendLine(FormatRow("  - Onlayn:", $"{receipt.OnlineAmount:N0} so'm", width));
            }
            else
            {
                // A null payment method prints as cash by default.
                sb.AppendLine(FormatRow("To'lov turi:", receipt.PaymentMethod ?? "NAQD PUL", width));
            }
            
            if (changeAmount > 0)
            {
                // The amount handed over is rebuilt as total plus change. For example, a 87,000
                // total with 13,000 change prints 100,000 received.
                decimal receivedAmount = receipt.GrandTotal + changeAmount;
                sb.AppendLine(FormatRow("Qabul qilindi:", $"{receivedAmount:N0} so'm", width));
                sb.AppendLine(FormatRow("Qaytim (Sdacha):", $"{changeAmount:N0} so'm", width));
            }
            
            sb.AppendLine(FormatDivider('-', width));
            
            // Bonus Details
            if (customer != null || bonusSpent > 0 || bonusEarned > 0)
            {
                sb.AppendLine(CenterText("SODIQLIK VA BONUS", width));
                if (customer != null)
                {
                    sb.AppendLine(FormatRow("Mijoz:", customer.Name, width));
                    sb.AppendLine(FormatRow("Telefon:", customer.FormattedPhone, width));
                }
                if (bonusSpent > 0)
                    sb.AppendLine(FormatRow("To'lovga ishlatildi:", $"-{bonusSpent:N0} so'm", width));
                if (bonusEarned > 0)
                    sb.AppendLine(FormatRow("Yangi to'plandi:", $"+{bonusEarned:N0} so'm", width));
                
                if (customer != null)
                    sb.AppendLine(FormatRow("YANGI BONUS BALANSI:", customer.FormattedBonusBalance, width));
                sb.AppendLine(FormatDivider('-', width));
            }
            
            // Wifi info & Footer
            if (!string.IsNullOrEmpty(wifiName))
            {
                string wifi = "Wi-Fi: " + wifiName;
                if (!string.IsNullOrEmpty(wifiPassword)) wifi += $" | Parol: {wifiPassword}";
                sb.AppendLine(CenterText(wifi, width));
            }
            
            // An empty footer note falls back to a default thank-you line, so this slot always
            // prints something.
            if (!string.IsNullOrEmpty(footerNote))
                sb.AppendLine(CenterText(footerNote, width));
            else
                sb.AppendLine(CenterText("Xaridingiz uchun rahmat!", width));
                
            // The closing brand line is fixed and is printed on every payment receipt whatever
            // arguments are passed.
            sb.AppendLine(CenterText("OBTETRO Kassa | obtetro.example", width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Hisobni nusxasini chiqarish (Reprint / Dublikat)
        /// </summary>
        public static string FormatReprintReceipt(Receipt receipt, IEnumerable<ReceiptItem> items, string companyName = "OBTETRO RESTORAN", int width = DefaultLineWidth)
        {
            if (receipt == null) receipt = new Receipt();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(companyName, width));
            // The duplicate marker under the company name tells this copy apart from the original
            // payment receipt.
            sb.AppendLine(CenterText("*** NUSXA / DUBLIKAT ***", width));
            sb.AppendLine(FormatDivider('=', width));
            
            sb.AppendLine(FormatRow("Asl Chek: " + receipt.ReceiptNumber, "Sana: " + receipt.CreatedAt.ToString("dd.MM.yyyy"), width));
            // Unlike the payment receipt, the original time is shown only to the minute, and
            // payment method and status go into the header instead of a payment section.
            sb.AppendLine(FormatRow("Asl Vaqt: " + receipt.CreatedAt.ToString("HH:mm"), "Stol: " + receipt.TableNumber, width));
            sb.AppendLine(FormatRow("Kassir: " + (receipt.CashierName ?? "-"), "Ofitsiant: " + (receipt.WaiterName ?? "-"), width));
            sb.AppendLine(FormatRow("To'lov turi: " + (receipt.PaymentMethod ?? "-"), "Status: " + receipt.Status, width));
            
            sb.AppendLine(FormatDivider('-', width));
            sb.AppendLine(FormatRow("Mahsulot", "Soni x Narxi   Jami", width));
            sb.AppendLine(FormatDivider('-', width));

            int count = 0;
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (it == null) continue;
                    count++;
                    sb.AppendLine(FormatItemRow(it.ProductName, it.Quantity, it.Price, it.Total, width));
                }
            }

            sb.AppendLine(FormatDivider('-', width));
            sb.AppendLine(FormatRow("Oraliq summa:", $"{receipt.Subtotal:N0} so'm", width));
            if (receipt.ServiceFee > 0)
                sb.AppendLine(FormatRow("Xizmat haqi:", $"{receipt.ServiceFee:N0} so'm", width));
            if (receipt.DiscountAmount > 0)
                sb.AppendLine(FormatRow("Chegirma:", $"-{receipt.DiscountAmount:N0} so'm", width));
                
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(FormatRow("JAMI SUMMA:", $"{receipt.GrandTotal:N0} so'm", width));
            sb.AppendLine(FormatDivider('=', width));
            // The reprint stamp uses DateTime.Now, while the header keeps the original CreatedAt,
            // so both moments appear on the copy.
            sb.AppendLine(CenterText("Qayta chop etilgan vaqt: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Smena yopilganda ishlaydigan yakuniy Z-Hisobot (Shift Closing Report)
        /// </summary>
        public static string FormatZReport(int shiftId, string cashierName, DateTime startedAt, DateTime closedAt, int receiptCount, decimal cashRev, decimal cardRev, decimal onlineRev, decimal serviceFee, decimal grandTotal, decimal openingCash, decimal cashIn, decimal cashOut, decimal expectedCash, int width = DefaultLineWidth, string companyName = "OBTETRO RESTORAN", decimal declaredCash = -1, decimal diffCash = 0)
        {
            // All figures are printed as passed in. Totals, expected cash and the difference are
            // computed by the caller and not checked against each other here.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(companyName, width));
            sb.AppendLine(CenterText("KASSA SMENA Z-HISOBOTI", width));
            sb.AppendLine(FormatDivider('=', width));
            
            // A null cashier prints as "-". The shift id is prefixed with "#".
            sb.AppendLine(FormatRow("Smena raqami: #" + shiftId, "Kassir: " + (cashierName ?? "-"), width));
            sb.AppendLine(FormatRow("Boshlandi:", startedAt.ToString("dd.MM.yyyy HH:mm"), width));
            sb.AppendLine(FormatRow("Yopildi:", closedAt.ToString("dd.MM.yyyy HH:mm"), width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("Jami cheklar soni:", receiptCount + " ta", width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("💵 Naqd tushum:", $"{cashRev:N0} so'm", width));
            sb.AppendLine(FormatRow("💳 Terminal (Karta):", $"{cardRev:N0} so'm", width));
            sb.AppendLine(FormatRow("📱 Onlayn to'lov:", $"{onlineRev:N0} so'm", width));
            if (serviceFee > 0)
                sb.AppendLine(FormatRow("⭐ Xizmat haqi:", $"{serviceFee:N0} so'm", width));
                
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(FormatRow("UMUMIY SAVDO:", $"{grandTotal:N0} so'm", width));
            sb.AppendLine(FormatDivider('=', width));
            
            // Kassa qoldig'i
            sb.AppendLine(FormatRow("Boshlang'ich kassa:", $"{openingCash:N0} so'm", width));
            // Cash-in and cash-out rows appear only when positive, and they carry explicit + and -
            // signs.
            if (cashIn > 0)
                sb.AppendLine(FormatRow("Kassaga kirim:", $"+{cashIn:N0} so'm", width));
            if (cashOut > 0)
                sb.AppendLine(FormatRow("Kassadan chiqim:", $"-{cashOut:N0} so'm", width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("KUTILAYOTGAN NAQD:", $"{expectedCash:N0} so'm", width));
            // declaredCash defaults to -1, which means no count was entered. Any value of zero or
            // more, including an actual count of zero, turns on the counted-cash and difference
            // rows.
            if (declaredCash >= 0)
            {
                sb.AppendLine(FormatRow("KASSIR SANAGAN NAQD:", $"{declaredCash:N0} so'm", width));
                // The sign of diffCash picks the line. A negative value already carries its own
                // minus from N0, while a positive one gets an explicit "+". Zero prints the
                // matched line with its text fixed, not formatted from the value.
                if (diffCash < 0)
                    sb.AppendLine(FormatRow("⚠️ KAMOMAD (Kam):", $"{diffCash:N0} so'm", width));
                else if (diffCash > 0)
                    sb.AppendLine(FormatRow("⚠️ ORTIQCHA MABLAG':", $"+{diffCash:N0} so'm", width));
                else
                    sb.AppendLine(FormatRow("✅ TAFOVUT:", "0 so'm (Mos keldi)", width));
            }
            
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText("Fiskal hisobot yopildi va arxivlandi", width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Void (bekor qilingan) taom uchun oshxona/bar shoshilinch ogohlantirish cheki
        /// </summary>
        public static string FormatKitchenVoidTicket(string tableName, string waiterName, string managerName, string productName, int quantity, string reason, int width = DefaultLineWidth, string companyName = "OBTETRO OSHXONA — BEKOR QILISH")
        {
            StringBuilder sb = new StringBuilder();
            // Exclamation-mark dividers set this slip apart from normal kitchen tickets printed on
            // the same printer.
            sb.AppendLine(FormatDivider('!', width));
            sb.AppendLine(CenterText(companyName, width));
            sb.AppendLine(CenterText("!!! TAOM BEKOR QILINDI (VOID) !!!", width));
            sb.AppendLine(FormatDivider('!', width));
            
            // Null tableName or waiterName concatenate as empty strings in C#, so only the label
            // prints. Manager and reason have their own text fallbacks.
            sb.AppendLine(FormatRow("Stol: " + tableName, "Vaqt: " + DateTime.Now.ToString("HH:mm:ss"), width));
            sb.AppendLine(FormatRow("Ofitsiant: " + waiterName, "Sana: " + DateTime.Now.ToString("dd.MM.yyyy"), width));
            sb.AppendLine(FormatRow("Ruxsat berdi:", managerName ?? "Menejer", width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("BEKOR QILINGAN TAOM:", "SONI", width));
            // The voided quantity is shown negated in brackets, for example "[-2]" for two
            // portions. A long product name is cut by FormatRow to keep the bracket on the same
            // line.
            sb.AppendLine(FormatRow($">> {productName}", $"[-{quantity}]", width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("Sababi:", reason ?? "Ko'rsatilmadi", width));
            sb.AppendLine(FormatDivider('!', width));
            sb.AppendLine(CenterText("USHBU TAOMNI PISHIRISH TO'XTATILSIN", width));
            sb.AppendLine(FormatDivider('!', width));
            return sb.ToString();
        }

        public static string FormatKitchenTicket(string tableName, string waiterName, IEnumerable<OrderItem> items, int guestCount = 1, int width = DefaultLineWidth, string companyName = "OBTETRO OSHXONA")
        {
            // A null template makes the full overload load the kitchen template from the service,
            // or use the default if that fails.
            return FormatKitchenTicket(tableName, waiterName, items, guestCount, width, companyName, null);
        }

        /// <summary>
        /// DB-driven Premium Kitchen (KOT) Renderer
        /// </summary>
        public static string FormatKitchenTicket(string tableName, string waiterName, IEnumerable<OrderItem> items, int guestCount, int width, string companyName, ReceiptTemplateSettings template)
        {
            if (template == null)
            {
                // This is the same swallow-and-default pattern as the pre-check: any failure from
                // the template service yields the built-in kitchen layout.
                try { template = ReceiptTemplateService.GetKitchenTemplate(); } catch { template = ReceiptTemplateSettings.CreateDefaultKitchen(); }
            }

            StringBuilder sb = new StringBuilder();
            
            // The title precedence is: an explicit companyName that differs from the default
            // literal, then the template's HeaderTitle, then the literal. A caller passing the
            // default name therefore still gets the template title, and a caller passing any other
            // name overrides it.
            string currentCompanyName = (!string.IsNullOrEmpty(companyName) && companyName != ("OBTETRO OSHXONA")) ? companyName : (!string.IsNullOrEmpty(template.HeaderTitle) ? template.HeaderTitle : "OBTETRO OSHXONA");
            
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(currentCompanyName, width));
            
            string sub = string.IsNullOrEmpty(template.SubTitle) ? "*** BUYURTMA (KOT) ***" : template.SubTitle;
            // The subtitle is split on CR and LF with empty pieces dropped, as in the pre-check,
            // so each configured line is centered on its own.
            string[] subLines = sub.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in subLines)
            {
                sb.AppendLine(CenterText(line.Trim(), width));
            }
            
            if (!string.IsNullOrEmpty(template.HeaderNote))
            {
                sb.AppendLine(CenterText(template.HeaderNote, width));
            }
            
            sb.AppendLine(FormatDivider('=', width));

            // In this renderer, table and guest count share the first meta row, and waiter and
            // time share the second. Each row is omitted when both of its sides are hidden.
            string metaLeft = template.ShowTableName ? ((template.TablePrefix ?? "STOL: ") + (tableName ?? "-")) : "";
            string metaRight = template.ShowGuestCount ? ("Mehmon: " + guestCount + " kishi") : "";
            if (!string.IsNullOrEmpty(metaLeft) || !string.IsNullOrEmpty(metaRight))
            {
                sb.AppendLine(FormatRow(metaLeft, metaRight, width));
            }

            string metaLeft2 = template.ShowWaiterName ? ("Ofitsiant: " + (waiterName ?? "-")) : "";
            // The default time format has seconds and no date, unlike the pre-check default.
            string metaRight2 = template.ShowDateTime ? ("Vaqt: " + DateTime.Now.ToString(string.IsNullOrEmpty(template.DateTimeFormat) ? "HH:mm:ss" : template.DateTimeFormat)) : "";
            if (!string.IsNullOrEmpty(metaLeft2) || !string.IsNullOrEmpty(metaRight2))
            {
                sb.AppendLine(FormatRow(metaLeft2, metaRight2, width));
            }
            
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(FormatRow("TAOM NOMI", "MIQDORI", width));
            sb.AppendLine(FormatDivider('-', width));

            int count = 0;
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (it == null) continue;
                    count++;
                    
                    string qtyText;
                    // "COMPACT" is an exact, case-sensitive match. Any other value, including
                    // null, gives the emphasized ">> n dona <<" form. Weight items show
                    // DisplayQuantityText in both styles.
                    if (template.ItemRowStyle == "COMPACT")
                    {
                        qtyText = (it.Product != null && it.Product.IsWeightItem)
                            ? $"{it.DisplayQuantityText}"
                            : $"x{it.Quantity}";
                    }
                    else
                    {
                        qtyText = (it.Product != null && it.Product.IsWeightItem)
                            ? $">> {it.DisplayQuantityText} <<"
                            : $">> {it.Quantity} dona <<";
                    }
                    
                    // The item name is not trimmed here, and FormatRow shortens a long name so the
                    // quantity stays on the same line. A null name prints as empty.
                    string itemLine = FormatRow(it.Name, qtyText, width);
                    
                    sb.AppendLine(itemLine);
                    
                    if (template.ShowItemNotes && it.HasNotes)
                    {
                        string p = string.IsNullOrEmpty(template.NotesPrefix) ? "[IZOH: " : template.NotesPrefix;
                        // A closing bracket is added only when the prefix contains "[". The
                        // default "[IZOH: " prefix is closed this way, while a custom prefix such
                        // as "Note: " gets no bracket.
                        sb.AppendLine($"   {p}{it.Notes}{(p.Contains("[") ? "]" : "")}");
                    }
                    
                    if (template.ShowItemDividers)
                    {
                        sb.AppendLine(FormatDivider('.', width));
                    }
                }
            }
            
            if (count == 0)
            {
                sb.AppendLine(CenterText("[ Taomlar yo'q ]", width));
            }
            
            sb.AppendLine(FormatDivider('=', width));
            // An empty kitchen footer in the template falls back to a fixed default line, so the
            // ticket always ends with a message.
            string bottom = !string.IsNullOrEmpty(template.KitchenFooterNote) ? template.KitchenFooterNote : "Tezkor tayyorlash uchun!";
            sb.AppendLine(CenterText(bottom, width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Chekni bekor qilish (Cancel/Refund) tugmasi bosilganda menejer tasdiqlangandan keyin chop etiladigan hujjat
        /// </summary>
        public static string FormatCancellationReceipt(Receipt receipt, IEnumerable<ReceiptItem> items, string reason, string managerName, string companyName = "OBTETRO RESTORAN", int width = DefaultLineWidth)
        {
            // A null receipt is replaced with a default Receipt, so the slip still prints with
            // default field values.
            if (receipt == null) receipt = new Receipt();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(companyName, width));
            sb.AppendLine(CenterText("*** CHEK BEKOR QILINDI ***", width));
            sb.AppendLine(CenterText("(PULNI QAYTARISH / VOZVRAT)", width));
            sb.AppendLine(FormatDivider('=', width));
            
            // Both date and time here come from DateTime.Now, meaning when the cancellation is
            // printed, not when the original sale happened.
            sb.AppendLine(FormatRow("Asl Chek: " + receipt.ReceiptNumber, "Sana: " + DateTime.Now.ToString("dd.MM.yyyy"), width));
            sb.AppendLine(FormatRow("Vaqt: " + DateTime.Now.ToString("HH:mm:ss"), "Stol: " + receipt.TableNumber, width));
            sb.AppendLine(FormatRow("Kassir: " + (receipt.CashierName ?? "-"), "Ofitsiant: " + (receipt.WaiterName ?? "-"), width));
            sb.AppendLine(FormatRow("Tasdiqladi:", managerName ?? "Menejer", width));
            sb.AppendLine(FormatDivider('-', width));
            
            // The reason line is written without FormatRow or CenterText, so long text is not
            // padded or cut to width.
            sb.AppendLine("Bekor qilish sababi: " + (reason ?? "Mijoz rad etdi"));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("Mahsulot", "Soni x Narxi   Jami", width));
            sb.AppendLine(FormatDivider('-', width));
            
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (it == null) continue;
                    // The items are listed for reference only. The refund amount below comes from
                    // receipt.GrandTotal, not from adding up these rows.
                    sb.AppendLine(FormatItemRow(it.ProductName, it.Quantity, it.Price, it.Total, width));
                }
            }
            
            sb.AppendLine(FormatDivider('=', width));
            // The refund is shown with a leading minus, and it goes back by the receipt's payment
            // method, defaulting to cash when that is null.
            sb.AppendLine(FormatRow("QAYTARILADIGAN SUMMA:", $"-{receipt.GrandTotal:N0} so'm", width));
            sb.AppendLine(FormatRow("Qaytarish usuli:", receipt.PaymentMethod ?? "NAQD PUL", width));
            sb.AppendLine(FormatDivider('=', width));
            
            sb.AppendLine(CenterText("Mijoz imzosi: ___________________", width));
            sb.AppendLine(CenterText("Kassir imzosi: ___________________", width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Kassa kassa kirimi yoki inkassatsiya amallari uchun ichki pathcheck / kassa ordeni
        /// </summary>
        public static string FormatCashMovementReceipt(string type, decimal amount, string reason, string employeeName, int shiftId, string category = "", string companyName = "OBTETRO KASSA", int width = DefaultLineWidth)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(companyName, width));
            // Only the exact string "Kirim" selects the cash-in title. Any other value, whatever
            // its case, selects the cash-out title.
            string typeTitle = type == "Kirim" ? "KASSA KIRIM ORDERI" : "KASSA CHIQIM (INKASSATSIYA)";
            sb.AppendLine(CenterText(typeTitle, width));
            sb.AppendLine(FormatDivider('=', width));
            
            sb.AppendLine(FormatRow("Sana: " + DateTime.Now.ToString("dd.MM.yyyy"), "Vaqt: " + DateTime.Now.ToString("HH:mm:ss"), width));
            sb.AppendLine(FormatRow("Smena: #" + shiftId, "Xodim: " + (employeeName ?? "-"), width));
            sb.AppendLine(FormatDivider('-', width));
            
            // type must not be null, because ToUpper is called on it directly here.
            sb.AppendLine(FormatRow("Amal turi:", type.ToUpper(), width));
            // The category row is printed only when a category is given, so the default empty
            // string leaves it out.
            if (!string.IsNullOrEmpty(category))
                sb.AppendLine(FormatRow("Toifa:", category, width));
            sb.AppendLine(FormatRow("Summa:", $"{amount:N0} so'm", width));
            
            // The reason is printed unpadded after a fixed label, so a long reason runs past width
            // on the printer.
            sb.AppendLine("Asos / Sabab: " + (reason ?? "-"));
            sb.AppendLine(FormatDivider('=', width));
            
            sb.AppendLine(CenterText("Topshirdi: ____________________", width));
            sb.AppendLine(CenterText("Qabul qildi: ____________________", width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }

        /// <summary>
        /// Mijoz to'lamay ketib qolgan taomlarni yoki nosozliklarni HISOBDAN CHIQARISH (SPISANIYE) hujjati
        /// </summary>
        public static string FormatSpisaniyeReceipt(string tableNumber, string waiterName, string managerName, decimal totalAmount, string reason, IEnumerable<OrderItem> items, string companyName = "OBTETRO RESTORAN", int width = DefaultLineWidth)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine(CenterText(companyName, width));
            sb.AppendLine(CenterText("HISOBDAN CHIQARISH / ZIYON AKTI", width));
            sb.AppendLine(CenterText("(TO'LANMAGAN BUYURTMA - SPISANIYE)", width));
            sb.AppendLine(FormatDivider('=', width));
            
            sb.AppendLine(FormatRow("Sana: " + DateTime.Now.ToString("dd.MM.yyyy"), "Vaqt: " + DateTime.Now.ToString("HH:mm:ss"), width));
            sb.AppendLine(FormatRow("Stol: " + (tableNumber ?? "-"), "Ofitsiant: " + (waiterName ?? "-"), width));
            sb.AppendLine(FormatRow("Tasdiqladi: " + (managerName ?? "-"), "Holat: ZIYON", width));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(FormatRow("Taom / Mahsulot", "Soni   Jami", width));
            sb.AppendLine(FormatDivider('-', width));
            
            if (items != null)
            {
                foreach (var it in items)
                {
                    if (it == null) continue;
                    // Each write-off row shows the item's Quantity next to its Total (not its unit
                    // price), matching the "Soni   Jami" header. FormatRow cuts long names.
                    sb.AppendLine(FormatRow(it.Name, $"{it.Quantity} x {it.Total:N0}", width));
                }
            }
            
            sb.AppendLine(FormatDivider('=', width));
            // The loss amount is printed as passed in and is not summed from the items listed
            // above.
            sb.AppendLine(FormatRow("ZIYON SUMMASI:", $"{totalAmount:N0} so'm", width));
            sb.AppendLine(FormatDivider('=', width));
            sb.AppendLine("Sababi: " + (reason ?? "Mijoz to'lamay ketdi"));
            sb.AppendLine(FormatDivider('-', width));
            
            sb.AppendLine(CenterText("Menejer imzosi: _________________", width));
            sb.AppendLine(CenterText("Audit qaydnomasi: SAQLANDI", width));
            sb.AppendLine(FormatDivider('=', width));
            return sb.ToString();
        }
    }
}
