/*
 * Loads and saves the kitchen and pre-check receipt layouts as JSON under two settings keys, and
 * renders a sample receipt from any layout. Each getter returns the stored layout when it parses
 * and otherwise the matching stock layout, so callers never get null. Each save stamps the
 * layout's type, writes the JSON, then queues a sync event with the same JSON. ResetToDefaults
 * pairs a factory with the matching save. RenderPreview builds fixed sample orders and passes
 * them, with the layout, to ReceiptFormatter.
 */
using System.Collections.Generic;
using AlteDex.Models;
using Newtonsoft.Json;

namespace AlteDex.Services
{
    /// <summary>
    /// Miliy POS tizimining chek shablonlarini SQLite ma'lumotlar omboridan o'qish, saqlash va ularni
    /// haqiqiy ko'rinishiga o'tkazib beruvchi formatlar xizmati.
    /// </summary>
    public static class ReceiptTemplateService
    {
        /// <summary>
        /// Each layout type has one settings row. A getter and its save must use the same key, or a
        /// saved layout is never read back.
        /// </summary>
        private const string KeyKitchen = "ReceiptTemplate_KITCHEN";
        private const string KeyPreCheck = "ReceiptTemplate_PRECHECK";

        /// <summary>
        /// SQLite sozlamalar omboridan Oshxona cheki shablonini o'qib qaytaradi.
        /// </summary>
        public static ReceiptTemplateSettings GetKitchenTemplate()
        {
            // Any read or parse failure, such as malformed JSON, is swallowed. The stock layout is
            // returned instead, so a damaged row silently falls back to defaults.
            try
            {
                string json = DatabaseService.GetSetting(KeyKitchen, null);
                if (!string.IsNullOrEmpty(json))
                {
                    // Deserialization goes through the parameterless constructor, so properties
                    // missing from stored JSON keep the constructor's baseline values. Stored text
                    // of null yields null, and that also falls through to the default.
                    var loaded = JsonConvert.DeserializeObject<ReceiptTemplateSettings>(json);
                    if (loaded != null) return loaded;
                }
            }
            catch { }

            return ReceiptTemplateSettings.CreateDefaultKitchen();
        }

        /// <summary>
        /// Oshxona cheki shablonini SQLite ombori sozlamalarida saqlaydi hamda sinxronizatsiya navbatiga o'zgarish eventini qo'shadi.
        /// </summary>
        public static void SaveKitchenTemplate(ReceiptTemplateSettings settings)
        {
            if (settings == null) return;
            // The type is stamped before serializing so the stored JSON and the sync payload carry
            // the type matching this key. This also changes the caller's object.
            settings.TemplateType = "KITCHEN";
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            DatabaseService.SetSetting(KeyKitchen, json);
            // The setting is already written at this point, so a failure to queue the event does
            // not undo the save. Both saves use the same event name; the payload's TemplateType
            // tells them apart.
            try { DatabaseService.EnqueueSyncEvent("ReceiptTemplateUpdated", json, null); } catch { }
        }

        /// <summary>
        /// SQLite sozlamalar omboridan Pre-Chek (dastlabki hisob) shablonini o'qib qaytaradi.
        /// </summary>
        public static ReceiptTemplateSettings GetPreCheckTemplate()
        {
            try
            {
                string json = DatabaseService.GetSetting(KeyPreCheck, null);
                if (!string.IsNullOrEmpty(json))
                {
                    var loaded = JsonConvert.DeserializeObject<ReceiptTemplateSettings>(json);
                    if (loaded != null) return loaded;
                }
            }
            catch { }

            return ReceiptTemplateSettings.CreateDefaultPreCheck();
        }

        /// <summary>
        /// Pre-check shablonini SQLite ombori sozlamalarida saqlaydi hamda sinxronizatsiya navbatiga o'zgarish eventini qo'shadi.
        /// </summary>
        public static void SavePreCheckTemplate(ReceiptTemplateSettings settings)
        {
            if (settings == null) return;
            settings.TemplateType = "PRECHECK";
            string json = JsonConvert.SerializeObject(settings, Formatting.Indented);
            DatabaseService.SetSetting(KeyPreCheck, json);
            try { DatabaseService.EnqueueSyncEvent("ReceiptTemplateUpdated", json, null); } catch { }
        }

        /// <summary>
        /// Tanlangan chek shabloni uchun standart zavod sozlamalarini tiklaydi.
        /// </summary>
        public static ReceiptTemplateSettings ResetToDefaults(string templateType)
        {
            // This is an exact, case-sensitive match. Any other value, including null or
            // "kitchen", resets and overwrites the pre-check layout.
            if (templateType == "KITCHEN")
            {
                var d = ReceiptTemplateSettings.CreateDefaultKitchen();
                SaveKitchenTemplate(d);
                return d;
            }
            else
            {
                var d = ReceiptTemplateSettings.CreateDefaultPreCheck();
                SavePreCheckTemplate(d);
                return d;
            }
        }

        /// <summary>
        /// Sozlamalar asosida namunaviy chek matnini render qilib beradi.
        /// </summary>
        public static string RenderPreview(ReceiptTemplateSettings template)
        {
            // A null template previews the stock kitchen layout; storage is not read.
            if (template == null) template = ReceiptTemplateSettings.CreateDefaultKitchen();

            // A TemplateType of null or anything other than "KITCHEN" is previewed as a pre-check.
            if (template.TemplateType == "KITCHEN")
            {
                return RenderKitchenPreview(template);
            }
            else
            {
                return RenderPreCheckPreview(template);
            }
        }

        private static string RenderKitchenPreview(ReceiptTemplateSettings t)
        {
            var p1 = new Product { Name = "To'y Oshi (Maxsus)", Unit = "pors", Price = 45000 };
            var p2 = new Product { Name = "Qo'y Go'shti Shashlik", Unit = "dona", Price = 22000 };
            var p3 = new Product { Name = "Tandir Qo'zichoq", Unit = "kg", Price = 160000 };
            var p4 = new Product { Name = "Ko'k Choy (Limonli)", Unit = "choynak", Price = 12000 };

            var items = new List<OrderItem>
            {
                new OrderItem { Product = p1, Quantity = 2, Notes = "Qazisi alohida kesilsin" },
                new OrderItem { Product = p2, Quantity = 4, Notes = "Piyozi ko'p bo'lsin, qalampirsiz" },
                new OrderItem { Product = p3, WeightKg = 1.25m, Notes = "Qarsildoq joyidan" },
                new OrderItem { Product = p4, Quantity = 1 }
            };

            // The sample uses a fixed table, a fixed waiter and 4 guests. The line width is 32 for
            // 58 mm paper and DefaultLineWidth otherwise. HeaderTitle is passed separately as well
            // as inside the template.
            return ReceiptFormatter.FormatKitchenTicket(
                "5-VIP Stol",
                "Ofitsiant Namuna",
                items,
                4,
                t.PaperWidth == 58 ? 32 : ReceiptFormatter.DefaultLineWidth,
                t.HeaderTitle,
                t);
        }

        private static string RenderPreCheckPreview(ReceiptTemplateSettings t)
        {
            var p1 = new Product { Name = "To'y Oshi (Maxsus)", Unit = "pors", Price = 45000 };
            var p2 = new Product { Name = "Qo'y Go'shti Shashlik", Unit = "dona", Price = 22000 };
            var p3 = new Product { Name = "Tandir Qo'zichoq", Unit = "kg", Price = 160000 };
            var p4 = new Product { Name = "Achichiq-Chuchuk Salati", Unit = "pors", Price = 18000 };
            var p5 = new Product { Name = "Ko'k Choy (Limonli)", Unit = "choynak", Price = 12000 };
            var p6 = new Product { Name = "Issiq Tandir Non", Unit = "dona", Price = 6000 };

            var items = new List<OrderItem>
            {
                new OrderItem { Product = p1, Quantity = 2 },
                new OrderItem { Product = p2, Quantity = 4 },
                new OrderItem { Product = p3, WeightKg = 1.25m },
                new OrderItem { Product = p4, Quantity = 2 },
                new OrderItem { Product = p5, Quantity = 1 },
                new OrderItem { Product = p6, Quantity = 2 }
            };

            // These fixed sums match the sample items: 2×45000 + 4×22000 + 1.25×160000 + 2×18000 +
            // 12000 + 2×6000 = 438000. The fee is 10% of that, so payable = 438000 + 43800 − 20000
            // = 461800.
            decimal subtotal = 438000;
            decimal serviceFee = 43800;
            decimal discount = 20000;
            decimal payable = subtotal + serviceFee - discount;

            // These customer values are set by hand and nothing here reads loyalty settings.
            // Spending of 1850000 with 7% cashback fits the Silver tier under LoyaltyService's
            // fallback thresholds.
            var cust = new Customer
            {
                Name = "Mijoz Namuna",
                Phone = "900000000",
                BonusBalance = 38500,
                CashbackPercent = 7.0m,
                TotalSpent = 1850000
            };

            // The Wi-Fi name and password are fixed sample literals, not taken from the template.
            return ReceiptFormatter.FormatPreCheck(
                "5-VIP Stol",
                "Ofitsiant Namuna",
                items,
                subtotal,
                serviceFee,
                discount,
                payable,
                4,
                t.PaperWidth == 58 ? 32 : ReceiptFormatter.DefaultLineWidth,
                t.HeaderTitle,
                t.HeaderNote,
                "OBTETRO_RESTORAN_WIFI",
                "WIFI_PASSWORD",
                cust,
                t);
        }
    }
}
