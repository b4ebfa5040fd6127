/*
 * Checks ShiftManager's pure calculations: the business-day window for a moment in time, expected
 * cash, total sales, the cash difference, and the difference's status text and color.
 */
using System;
using AlteDex.Services;
using Xunit;

namespace AlteDex.Tests
{
    public class ShiftManagerTests
    {
        /// <summary>
        /// Wraps the out-parameter call so each case compares a single start/end tuple.
        /// </summary>
        private static (DateTime, DateTime) Range(DateTime now, int startHour, int endHour, bool is24)
        {
            ShiftManager.GetBusinessDayRange(now, TimeSpan.FromHours(startHour), TimeSpan.FromHours(endHour), is24, out DateTime s, out DateTime e);
            return (s, e);
        }

        [Fact]
        public void BusinessDay_AcrossMidnight_BeforeAndAfterClosing()
        {
            var day = new DateTime(2026, 5, 10);
            // When closing comes before opening, the day crosses midnight. At 01:30 the day began
            // yesterday at 10:00 and ends today at 03:00. At 14:00 it runs until 03:00 tomorrow.
            Assert.Equal((day.AddDays(-1).AddHours(10), day.AddHours(3)), Range(day.AddHours(1.5), 10, 3, false));
            Assert.Equal((day.AddHours(10), day.AddDays(1).AddHours(3)), Range(day.AddHours(14), 10, 3, false));
        }

        [Fact]
        public void BusinessDay_PlainDayAndTwentyFourHourDays()
        {
            var day = new DateTime(2026, 5, 10);
            Assert.Equal((day.AddHours(11), day.AddHours(22)), Range(day.AddHours(15), 11, 22, false));
            // In 24-hour mode the window is a full day from the start hour, ending one second
            // before the next start. At 02:30 with a 06:00 start, the previous day's window still
            // applies.
            Assert.Equal((day, day.AddDays(1).AddSeconds(-1)), Range(day.AddHours(15), 0, 0, true));
            Assert.Equal((day.AddDays(-1).AddHours(6), day.AddHours(6).AddSeconds(-1)), Range(day.AddHours(2.5), 6, 6, true));
            Assert.Equal((day.AddHours(6), day.AddDays(1).AddHours(6).AddSeconds(-1)), Range(day.AddHours(8), 6, 6, true));
        }

        [Fact]
        public void ExpectedCashNeverBelowZero_DifferenceAndItsStatus()
        {
            // With these inputs the first three amounts add and the fourth subtracts. 0 + 10,000 +
            // 0 − 50,000 = −40,000 comes back as 0.
            Assert.Equal(230000m, ShiftManager.CalculateExpectedCash(50000, 200000, 30000, 50000));
            Assert.Equal(0m, ShiftManager.CalculateExpectedCash(0, 10000, 0, 50000));
            Assert.Equal(180000m, ShiftManager.CalculateTotalSales(100000, 50000, 30000));

            // The difference is counted minus expected: 225,000 − 230,000 = −5,000. The status
            // shows a shortage as a positive amount and a surplus with a plus sign. Zero is an
            // exact match, and each case has its own color.
            Assert.Equal(-5000m, ShiftManager.CalculateCashDifference(225000, 230000));
            ShiftManager.GetDifferenceStatus(-5000, out string shortText, out string shortColor);
            Assert.Equal(("Kamomad: 5,000 so'm", "#DC2626"), (shortText, shortColor));
            ShiftManager.GetDifferenceStatus(7000, out string overText, out string overColor);
            Assert.Equal(("Ortiqcha: +7,000 so'm", "#F59E0B"), (overText, overColor));
            ShiftManager.GetDifferenceStatus(0, out string exactText, out string exactColor);
            Assert.Equal(("Kassa to'liq mos (0 so'm)", "#15803D"), (exactText, exactColor));
        }
    }
}
