using System;

namespace AlteDex.Services
{
    /// <summary>
    /// Kassa smenasini boshqarish mantiqi.
    /// Kassa aylanma pul balansi va Z-hisobot matematikasini UI dan ajratib oladi.
    /// </summary>
    public static class ShiftManager
    {
        /// <summary>
        /// Kassaning kutilayotgan naqd pul muvozanatini aylanma Balans formulasiga binoan hisoblaydi:
        /// Smena Ochilish Qoldig'i + Sotuvlardan naqd tushum + Kirim (CashIn) - Xarajatlar/Chiqim (CashOut).
        /// </summary>
        /// <param name="openingBalance">Smena ochilishida kassaga kiritilgan boshlovchi naqd puli.</param>
        /// <param name="cashSales">O'sha smena davomida naqd pul (Cash) orqali amalga oshirilgan sotuvlar.</param>
        /// <param name="totalCashIn">Aylanma kirim operatsiyalari (CashIn).</param>
        /// <param name="totalCashOut">Aylanma chiqim operatsiyalari (Payouts).</param>
        /// <returns>Kassadagi kutilayotgan naqd pul miqdori (manfiy bo'lsa 0).</returns>
        public static decimal CalculateExpectedCash(
            decimal openingBalance,
            decimal cashSales,
            decimal totalCashIn,
            decimal totalCashOut)
        {
            // Example: 200,000 + 1,500,000 + 50,000 − 300,000 = 1,450,000. A negative balance is
            // returned as 0, and CalculateCashDifference then compares against that 0.
            decimal expected = openingBalance + cashSales + totalCashIn - totalCashOut;
            return Math.Max(0m, expected);
        }

        /// <summary>
        /// Kassaning umumiy savdosini hisoblaydi: Naqd + Karta + Online.
        /// </summary>
        public static decimal CalculateTotalSales(decimal cashSales, decimal cardSales, decimal onlineSales)
        {
            return Math.Max(0m, cashSales + cardSales + onlineSales);
        }

        /// <summary>
        /// Kassa yopilishida sanab olingan haqiqiy naqd pul bilan tizim hisoblagan kutilayotgan naqd pul o'rtasidagi farqni hisoblaydi.
        /// </summary>
        /// <param name="actualCashInDrawer">Administrator yoki kassir tomonidan qo'lda sanalgan naqd pul hajmi.</param>
        /// <param name="expectedCash">Tizim hisoblagan kutilayotgan naqd pul.</param>
        /// <returns>Farq miqdori. Musbat bo'lsa - Ortiqcha, manfiy bo'lsa - Kamomad, nol bo'lsa - to'liq mos.</returns>
        public static decimal CalculateCashDifference(decimal actualCashInDrawer, decimal expectedCash)
        {
            // Not clamped, because GetDifferenceStatus reads the sign.
            return actualCashInDrawer - expectedCash;
        }

        /// <summary>
        /// Farq summalarini foydalanuvchiga ko'rsatish uchun maxsus tushuntirish matnini yaratadi.
        /// </summary>
        public static void GetDifferenceStatus(decimal difference, out string statusText, out string colorHex)
        {
            if (difference == 0m)
            {
                statusText = $"Kassa to'liq mos (0 so'm)";
                colorHex = "#15803D"; // Yashil rang
            }
            else if (difference < 0m)
            {
                // Abs drops the minus sign because the "Kamomad" label already states the
                // direction.
                statusText = $"Kamomad: {Math.Abs(difference):N0} so'm";
                colorHex = "#DC2626"; // Qizil rang
            }
            else
            {
                statusText = $"Ortiqcha: +{difference:N0} so'm";
                colorHex = "#F59E0B"; // Amber (Sariq) rang
            }
        }

        /// <summary>
        /// Mantiqiy ish kuni chegaralarini hisoblaydi (masalan 10:00 dan 03:00 gacha, yoki 24 soat).
        /// </summary>
        public static void GetBusinessDayRange(
            DateTime now,
            TimeSpan dayStart,
            TimeSpan dayEnd,
            bool is24Hours,
            out DateTime rangeStart,
            out DateTime rangeEnd)
        {
            // Equal start and end are treated as a 24-hour day, since otherwise the range would be
            // empty.
            if (is24Hours || dayStart == dayEnd)
            {
                // A midnight start gives the plain calendar day.
                if (dayStart == TimeSpan.Zero)
                {
                    // Asosiy kalendar kun chegaralari (00:00:00 - 23:59:59)
                    rangeStart = now.Date;
                    // The end is the last whole second, so ticks inside the final second fall
                    // after rangeEnd.
                    rangeEnd = now.Date.AddDays(1).AddSeconds(-1);
                }
                else
                {
                    // 24 soatlik rolling biznes kun
                    if (now.TimeOfDay < dayStart)
                    {
                        // Masalan, soat 02:30 bo'lsa va dayStart 06:00 bo'lsa - bu oldingi ish kuniga tegishli
                        rangeStart = now.Date.AddDays(-1).Add(dayStart);
                        // With dayStart 06:00 at 02:30, the range runs from yesterday 06:00 to
                        // today 05:59:59.
                        rangeEnd = now.Date.Add(dayStart).AddSeconds(-1);
                    }
                    else
                    {
                        rangeStart = now.Date.Add(dayStart);
                        // Ending one second before the next start keeps adjacent business days
                        // from overlapping.
                        rangeEnd = now.Date.AddDays(1).Add(dayStart).AddSeconds(-1);
                    }
                }
            }
            else
            {
                // Tungi ish vaqti, masalan 10:00 dan 03:00 gacha yoki 22:00 dan 04:00 gacha
                if (dayEnd < dayStart)
                {
                    // Yopilish soati ertasi kunga o'tadi
                    if (now.TimeOfDay < dayEnd)
                    {
                        // With hours 10:00–03:00, a time of 01:00 belongs to the day that opened
                        // yesterday: yesterday 10:00 to today 03:00.
                        rangeStart = now.Date.AddDays(-1).Add(dayStart);
                        rangeEnd = now.Date.Add(dayEnd);
                    }
                    else
                    {
                        // From dayEnd onward, including the closed gap such as 05:00, the range is
                        // today's session, so rangeStart can be later than now.
                        rangeStart = now.Date.Add(dayStart);
                        rangeEnd = now.Date.AddDays(1).Add(dayEnd);
                    }
                }
                else
                {
                    // Oddiy ish vaqti (11:00 dan 22:00 gacha)
                    rangeStart = now.Date.Add(dayStart);
                    // Unlike the 24-hour branch, the end is dayEnd itself with no second
                    // subtracted, and times outside the hours still get today's range.
                    rangeEnd = now.Date.Add(dayEnd);
                }
            }
        }

        /// <summary>
        /// Sozlamalardagi WorkStartTime va WorkEndTime qiymatlaridan ushbu lahzadagi
        /// amaldagi mantiqiy ish kunining chegaralarini hisoblaydi.
        /// </summary>
        public static void GetCurrentBusinessDayRange(out DateTime rangeStart, out DateTime rangeEnd)
        {
            // Missing settings fall back to 10:00 and 03:00; unparsable values fall back to the
            // same times below.
            string startStr = DatabaseService.GetSetting("WorkStartTime", "10:00");
            string endStr = DatabaseService.GetSetting("WorkEndTime", "03:00");
            // Only the exact lowercase string "true" enables 24-hour mode.
            bool is24Hours = (DatabaseService.GetSetting("Is24Hours", "false") == "true");

            TimeSpan dayStart;
            if (!TimeSpan.TryParse(startStr, out dayStart)) dayStart = new TimeSpan(10, 0, 0);

            TimeSpan dayEnd;
            if (!TimeSpan.TryParse(endStr, out dayEnd)) dayEnd = new TimeSpan(3, 0, 0);

            // Uses local time, so the range follows the machine's clock and time zone.
            GetBusinessDayRange(DateTime.Now, dayStart, dayEnd, is24Hours, out rangeStart, out rangeEnd);
        }
    }
}
