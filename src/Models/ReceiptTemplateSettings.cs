/*
 * Holds one receipt layout: which header, order-info, item, kitchen-only and pre-check-only blocks
 * print, with their texts, plus paper feed and cut settings. The constructor sets a shared
 * baseline, and the two static factories build the stock kitchen and pre-check layouts on top of
 * it. ReceiptTemplateService stores these objects as JSON and hands them to the receipt formatter.
 * When nothing usable is stored, it falls back to the factories. One class serves both layouts, so
 * each instance also carries the fields meant for the other type.
 */
namespace AlteDex.Models
{
    /// <summary>
    /// Miliy POS tizimining chek shablonlari va formatlarini assimosaslovchi ma'lumotlar modeli.
    /// Oshxona KOT (Mutaxassis yoki Oshpaz) cheklari hamda Mijoz uchun vaqtinchalik Pre-Chek (Oldindan hisob) cheklari
    /// shu modelga asosan shakllantiriladi va tanlangan printerlaridan bevosita chiqariladi.
    /// </summary>
    public class ReceiptTemplateSettings
    {
        /// <summary>
        /// RenderPreview checks for exactly "KITCHEN". Any other value, null included, takes the
        /// pre-check path. The save methods overwrite this field, so it always matches the key the
        /// layout is stored under.
        /// </summary>
        public string TemplateType { get; set; } // "KITCHEN" yoki "PRECHECK"
        /// <summary>
        /// The preview maps 58 to a 32-character line and every other value to
        /// ReceiptFormatter.DefaultLineWidth, so a value such as 76 is treated like 80.
        /// </summary>
        public int PaperWidth { get; set; }     // 58 yoki 80 mm
        
        // 1. Header / Sarlavha bo‘limi
        public string HeaderTitle { get; set; }
        public string SubTitle { get; set; }
        public string HeaderNote { get; set; }
        public bool ShowDateTime { get; set; }
        /// <summary>
        /// This is a .NET custom format string. "HH:mm:ss" prints 24-hour time such as 14:05:09,
        /// while the pre-check's "dd.MM.yyyy HH:mm" prints day.month.year followed by hours and
        /// minutes.
        /// </summary>
        public string DateTimeFormat { get; set; }
        
        // 2. Order Info / Buyurtma ma'lumotlari
        public bool ShowTableName { get; set; }
        public string TablePrefix { get; set; }
        public bool ShowWaiterName { get; set; }
        public bool ShowGuestCount { get; set; }
        public string ItemRowStyle { get; set; } // "COMPACT", "CLASSIC", "HIGHLIGHT_QTY"
        public bool ShowItemDividers { get; set; }
        public bool ShowItemNotes { get; set; }
        public string NotesPrefix { get; set; }
        public bool ShowWeightKgFormat { get; set; }
        public bool ShowOrderType { get; set; }
        
        // 3. Kitchen (Oshxona) uchun alohida sozlamalar
        public string KitchenFooterNote { get; set; }
        
        // 4. Pre-Check (Dastlabki Hisob) uchun alohida sozlamalar
        public bool ShowItemPrices { get; set; }
        public bool ShowSubtotal { get; set; }
        public bool ShowServiceFee { get; set; }
        public bool ShowDiscount { get; set; }
        public bool ShowCustomerLoyalty { get; set; }
        public bool ShowWifiInfo { get; set; }
        public bool ShowNonFiscalNotice { get; set; }
        public bool ShowSplitBillHint { get; set; }
        public string PreCheckFooterNote { get; set; }
        
        // 5. Umumiy Footer / Printerni boshqarish
        public int FeedLinesCount { get; set; }
        public bool CutPaper { get; set; }

        /// <summary>
        /// This baseline is applied before any object initializer or JSON population runs.
        /// TemplateType, HeaderTitle, SubTitle and HeaderNote stay null here, while the flags for
        /// both layouts are set. An object made with plain new therefore has no type and previews
        /// as a pre-check.
        /// </summary>
        public ReceiptTemplateSettings()
        {
            PaperWidth = 80;
            ShowDateTime = true;
            DateTimeFormat = "HH:mm:ss";
            ShowTableName = true;
            TablePrefix = "STOL: ";
            ShowWaiterName = true;
            ShowGuestCount = true;
            ItemRowStyle = "HIGHLIGHT_QTY";
            ShowItemDividers = true;
            ShowItemNotes = true;
            NotesPrefix = "[IZOH: ";
            ShowWeightKgFormat = true;
            ShowOrderType = true;
            KitchenFooterNote = "Tezkor tayyorlash uchun!";
            
            ShowItemPrices = true;
            ShowSubtotal = true;
            ShowServiceFee = true;
            ShowDiscount = true;
            ShowCustomerLoyalty = true;
            ShowWifiInfo = true;
            ShowNonFiscalNotice = true;
            ShowSplitBillHint = true;
            PreCheckFooterNote = "Tashrifingiz uchun rahmat! Yana kutamiz!";
            
            FeedLinesCount = 2;
            CutPaper = true;
        }

        /// <summary>
        /// Oshxona oshpozlari uchun standart premium kitchen (KOT) shabloni.
        /// </summary>
        public static ReceiptTemplateSettings CreateDefaultKitchen()
        {
            // The initializer runs after the constructor. The pre-check fields it omits (prices,
            // totals, loyalty, Wi-Fi, footer note) therefore keep the constructor's values instead
            // of false or null. HeaderNote is an empty string here, not null.
            return new ReceiptTemplateSettings
            {
                TemplateType = "KITCHEN",
                PaperWidth = 80,
                HeaderTitle = "OBTETRO OSHXONA",
                SubTitle = "*** BUYURTMA (KOT) ***",
                HeaderNote = "",
                ShowDateTime = true,
                DateTimeFormat = "HH:mm:ss",
                ShowTableName = true,
                TablePrefix = "STOL: ",
                ShowWaiterName = true,
                ShowGuestCount = true,
                ItemRowStyle = "HIGHLIGHT_QTY",
                ShowItemDividers = true,
                ShowItemNotes = true,
                NotesPrefix = "[IZOH: ",
                ShowWeightKgFormat = true,
                ShowOrderType = true,
                KitchenFooterNote = "Tezkor tayyorlash uchun!",
                FeedLinesCount = 2,
                CutPaper = true
            };
        }

        /// <summary>
        /// Mijozlarga beriladigan dastlabki hisob-kitob (Pre-Chek) uchun standart premium shablon.
        /// </summary>
        public static ReceiptTemplateSettings CreateDefaultPreCheck()
        {
            // ShowOrderType and KitchenFooterNote are omitted, so they keep the constructor's true
            // and kitchen footer text. Unlike the kitchen layout, this one uses a date-and-time
            // format, compact rows without dividers and a shorter notes prefix. Its subtitle is
            // split over two lines by the embedded newline.
            return new ReceiptTemplateSettings
            {
                TemplateType = "PRECHECK",
                PaperWidth = 80,
                HeaderTitle = "OBTETRO RESTORAN",
                SubTitle = "PRE-CHEK\n(Oldindan hisob-kitob)",
                HeaderNote = "Xushfe'l mehmonlar maskani",
                ShowDateTime = true,
                DateTimeFormat = "dd.MM.yyyy HH:mm",
                ShowTableName = true,
                TablePrefix = "Stol: ",
                ShowWaiterName = true,
                ShowGuestCount = true,
                ItemRowStyle = "COMPACT",
                ShowItemDividers = false,
                ShowItemNotes = true,
                NotesPrefix = "* ",
                ShowWeightKgFormat = true,
                
                ShowItemPrices = true,
                ShowSubtotal = true,
                ShowServiceFee = true,
                ShowDiscount = true,
                ShowCustomerLoyalty = true,
                ShowWifiInfo = true,
                ShowNonFiscalNotice = true,
                ShowSplitBillHint = true,
                PreCheckFooterNote = "Tashrifingiz uchun rahmat! Yana kutamiz!",
                
                FeedLinesCount = 2,
                CutPaper = true
            };
        }
    }
}
