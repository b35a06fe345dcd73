/*
 * Exercises the runtime's date arithmetic, Julian "yy/ddd" conversions, timestamp splitting, the
 * common date and the helpers that read and write dates in character buffers. The two aliases keep
 * the runtime's DateTime class, whose static methods are called, apart from System.DateTime, which
 * holds the values.
 */
using System;
using CYRIVO.VisualRPG.Runtime;
using Xunit;
using RpgDate = CYRIVO.VisualRPG.Runtime.DateTime;
using SysDate = System.DateTime;

namespace CYRIVO.VisualRPG.Runtime.Tests
{
    // ADDDUR/SUBDUR/%DIFF, Julian dates, timestamp parts, *DATE/UDATE.
    public class DateTests
    {
        [Fact]
        public void DurationsJulianStampsAndCommonDate()
        {
            // Adding a month to the last day of January clamps to the last day of a leap February.
            // Subtracting one day from the first of March lands on that same day.
            Assert.Equal(new SysDate(2024, 2, 29), RpgDate.AddDuration(new SysDate(2024, 1, 31), 1, (int)RpgDate.DurationCode.Months, false));
            Assert.Equal(new SysDate(2024, 2, 29), RpgDate.SubtractDuration(new SysDate(2024, 3, 1), 1, (int)RpgDate.DurationCode.Days, false));
            // With the last flag true, 2 hours added to 23:30 keep only the time of day on the
            // minimum date, 01:30, dropping the date and the rollover.
            Assert.Equal(new SysDate(1, 1, 1, 1, 30, 0), RpgDate.AddDuration(new SysDate(2024, 3, 1, 23, 30, 0), 2, (int)RpgDate.DurationCode.Hours, true));
            // The difference is first minus second, as a double. It is 30 days across a leap
            // February and 1 whole month. A first date about a year earlier gives -1 year.
            Assert.Equal(30d, RpgDate.DiffDuration(new SysDate(2024, 3, 1), new SysDate(2024, 1, 31), (int)RpgDate.DurationCode.Days));
            Assert.Equal(1d, RpgDate.DiffDuration(new SysDate(2024, 3, 1), new SysDate(2024, 1, 31), RpgDate.DurationCode.Months));
            Assert.Equal(-1d, RpgDate.DiffDuration(new SysDate(2023, 1, 31), new SysDate(2024, 3, 1), RpgDate.DurationCode.Years));

            // The Julian form is a two-digit year, the separator and a three-digit day of year, so
            // day 60 of a leap year is 29 February. Parsing also accepts the five digits without a
            // separator.
            Assert.Equal("24/060", RpgDate.ConvertJulianToString(new SysDate(2024, 2, 29), "/"));
            Assert.Equal(new SysDate(2024, 2, 29), RpgDate.ConvertStringToJulian("24/060", "/"));
            Assert.Equal(new SysDate(1999, 12, 31), RpgDate.ConvertStringToJulian("99365", "/"));

            SysDate stamp = new SysDate(2024, 3, 5, 13, 14, 15, 16);
            // Splitting a stamp keeps the date alone, or the time of day on year 1 without
            // milliseconds. CopyDateToStamp swaps in the new date and keeps the whole time,
            // milliseconds included.
            Assert.Equal(new SysDate(2024, 3, 5), RpgDate.ConvertStampToDate(stamp));
            Assert.Equal(new SysDate(1, 1, 1, 13, 14, 15), RpgDate.ConvertStampToTime(stamp));
            Assert.Equal(new SysDate(2020, 1, 2, 13, 14, 15, 16), RpgDate.CopyDateToStamp(new SysDate(2020, 1, 2), stamp));

            // A common date set with a time of day is returned as the date alone. The two-digit
            // year and the month are derived from it.
            RpgDate.SetCommonDate(new SysDate(2026, 12, 10, 10, 11, 12));
            Assert.Equal(new SysDate(2026, 12, 10), RpgDate.GetCommonDate());
            Assert.Equal(26, RpgDate.GetCommonYear2());
            Assert.Equal(12m, RpgDate.GetCommonMonthAsDecimal());

            char[] record = "20240305".ToCharArray();
            // With a pattern, the date is parsed from the record at offset 0. With a null pattern,
            // the Julian "yy/ddd" form is written and read, taking 6 characters.
            Assert.Equal(new SysDate(2024, 3, 5), HelperFunctions.GetDate(record, 0, "yyyyMMdd"));
            char[] julian = new char[6];
            HelperFunctions.GetDateInCharArray(new SysDate(2024, 3, 5), julian, 0, null);
            Assert.Equal("24/065", new string(julian));
            Assert.Equal(new SysDate(2024, 3, 5), HelperFunctions.GetDate(julian, 0, null));

            SysDate[] dates = { new SysDate(2024, 3, 5), new SysDate(2023, 12, 31) };
            char[] julians = new char[12];
            // Each date takes 6 characters, laid end to end, and SetArrayDates reads the same
            // layout back into the array.
            HelperFunctions.GetDateArrayInCharArray(dates, julians, 0, null);
            Assert.Equal("24/06523/365", new string(julians));
            SysDate[] back = new SysDate[2];
            HelperFunctions.SetArrayDates(back, julians, 0, null);
            Assert.Equal(dates, back);
        }

        [Fact]
        public void InvalidJulianDatesAreRejected()
        {
            // Day 366 is rejected in a non-leap year but means 31 December in a leap year. A wrong
            // separator, day 000 and a non-digit year are rejected too.
            Assert.Throws<FormatException>(() => RpgDate.ConvertStringToJulian("23/366", "/"));
            Assert.Equal(new SysDate(2024, 12, 31), RpgDate.ConvertStringToJulian("24/366", "/"));
            Assert.Throws<FormatException>(() => RpgDate.ConvertStringToJulian("23-001", "/"));
            Assert.Throws<FormatException>(() => RpgDate.ConvertStringToJulian("23/000", "/"));
            Assert.Throws<FormatException>(() => RpgDate.ConvertStringToJulian("2A001", "/"));
        }

        [Fact]
        public void CommonDateIsPerThread()
        {
            // The common date is kept per thread: the other thread sees its own value, and the
            // calling thread's value is unchanged after Join.
            RpgDate.SetCommonDate(new SysDate(2000, 1, 1));
            SysDate other = SysDate.MinValue;
            var thread = new System.Threading.Thread(() => { RpgDate.SetCommonDate(new SysDate(2010, 5, 6)); other = RpgDate.GetCommonDate(); });
            thread.Start();
            thread.Join();
            Assert.Equal(new SysDate(2010, 5, 6), other);
            Assert.Equal(new SysDate(2000, 1, 1), RpgDate.GetCommonDate());
        }
    }
}
