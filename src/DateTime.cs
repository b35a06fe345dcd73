  /*
   * Static date and time helpers over System.DateTime: two-digit-year windowing, conversion
   * between dates and yyddd day-of-year strings or packed decimals, copying date or time parts
   * between values, and adding, subtracting and measuring durations by unit code. The common date
   * is kept in a named thread data slot. The first read on a thread that has not set it captures
   * DateTime.Now, so every getter on that thread returns that same moment until SetCommonDate is
   * called again.
   */
  using System;
  using System.Threading;
  using System.Globalization;
  using System.ComponentModel;

  namespace CYRIVO.VisualRPG.Runtime {

  [EditorBrowsable(EditorBrowsableState.Never)]
  public class  DateTime {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum DurationCode {
      Days, Months, Years, MicroSeconds, Seconds,
      Minutes, Hours,
    }

    /// <summary>
    /// All threads share one slot name, but Thread.SetData and GetData keep a separate value for
    /// each thread.
    /// </summary>
    private const String commonDateSlotName = "CYRIVO.Runtime.CommonDate";

    /// <summary>
    /// Windows the last two digits of the year: 00-39 become 2000-2039 and 40-99 become 1940-1999,
    /// so 2075 maps to 1975 and 1925 maps to 2025. Month, day and time down to milliseconds are
    /// kept.
    /// </summary>
    public static System.DateTime NormalizeYY(System.DateTime formatDate) {
      int year = formatDate.Year % 100;
      if (year < 40) {
        year = (formatDate.Year % 100) + 2000;
      }
      else {
        year = (formatDate.Year % 100) + 1900;
      }
      return new System.DateTime(year, formatDate.Month, formatDate.Day, formatDate.Hour, formatDate.Minute, formatDate.Second, formatDate.Millisecond);
    }

    public static String ConvertJulianToNumericString(System.DateTime theDate) {
      return ConvertJulianToString(theDate, "");
    }

    [Obsolete]
    public static String ConvertJulianToString(System.DateTime theDate) {
      return ConvertJulianToString(theDate, "/");
    }

    /// <summary>
    /// Builds yy, then the separator, then ddd with invariant digits, e.g. 1 Feb 2024 with "/"
    /// gives "24/032" and with "" gives "24032".
    /// </summary>
    public static String ConvertJulianToString(System.DateTime theDate, String separator) {
      int year = theDate.Year % 100;
      int day = theDate.DayOfYear;

      return year.ToString("d2", CultureInfo.InvariantCulture) + separator + day.ToString("d3", CultureInfo.InvariantCulture);
    }

    public static String ConvertJulianToString2(System.DateTime theDate, string separator) {
      return ConvertJulianToString(theDate, separator);
    }
    /// <summary>
    /// For 12 digits this packs HHMMSS, then yyddd, then a final 0: 13:45:30 on day 32 of 2024
    /// gives 134530 * 10^6 + 24032 * 10 = 134530240320. For 14 digits the year has four digits and
    /// the time factors are 100 times larger, giving 13453020240320. Any other digit count throws
    /// ArgumentException.
    /// </summary>
    public static decimal ConvertJulianToFormattedTimeDecimal(System.DateTime theDateTime, int digits) {
      switch (digits) {
        case 12:
        case 14:
          return (
                  (
                    (digits == 12 ?
                      theDateTime.Year % 100 :
                      theDateTime.Year) * new decimal(1000)
                    +
                    theDateTime.DayOfYear
                  )*new decimal(10)
                  +
                   theDateTime.Hour * (digits == 12 ? new decimal(10000000000L) : new decimal(1000000000000L))
                   + theDateTime.Minute * (digits == 12 ? new decimal(100000000) : new decimal(10000000000L))
                   + theDateTime.Second * (digits == 12 ? new decimal(1000000) : new decimal(100000000))
                );
      };
      throw new ArgumentException("Invalid number of digits");

    }

    [Obsolete("Use the version of ConvertStringToJulian with two parametes")]
    public static System.DateTime ConvertStringToJulian(String theString) {
      return ConvertStringToJulian(theString, "/");
    }

    /// <summary>
    /// Accepts exactly 5 digits, or 6 characters whose third is the one-character separator, which
    /// is removed before parsing; anything else throws FormatException. Years below 40 map to 20xx
    /// and the rest to 19xx. Day 366 is accepted only in leap years, so "24/060" gives 29 Feb 2024
    /// while "23/366" throws.
    /// </summary>
    public static System.DateTime ConvertStringToJulian(String theString, string separator) {
      string myString;
      if (theString.Length < 5 || theString.Length > 6) {
        throw new FormatException();
      }

      if (theString.Length == 6) {
        if (separator == null || separator.Length != 1) {
          throw new FormatException();
        }
        if (theString[2] != separator[0]) {
          throw new FormatException();
        }
        myString = theString.Substring(0, 2) + theString.Substring(3, 3);
      }
      else {
        myString = theString;
      }

      foreach (char theChar in myString) {
        if (!Char.IsDigit(theChar)) {
          throw new FormatException();
        }
      }
      int year = System.Convert.ToInt32(myString.Substring(0, 2));
      int day = System.Convert.ToInt32(myString.Substring(2, 3));
      if (year >= 40)
      {
        year = 1900 + year;
      }
      else {
        year = 2000 + year;
      }
      if (day < 1 || day > 366 || (!System.DateTime.IsLeapYear(year) && day == 366)) {
        throw new FormatException();
      }

      System.DateTime first = new System.DateTime(year, 1, 1);
      return first.AddDays(day - 1);
    }

    [Obsolete("Use ConvertStringToJulian")]
    public static System.DateTime ConvertStringToJulian2(String theString, string separator) {
      return ConvertStringToJulian(theString, separator);
    }

    public static System.DateTime ConvertStampToDate(System.DateTime theStamp) {
      return new System.DateTime(theStamp.Year, theStamp.Month, theStamp.Day);
    }

    /// <summary>
    /// Ticks are 100 ns, so dividing by 10 and multiplying back clears the sub-microsecond digit,
    /// e.g. 1234567 ticks become 1234560.
    /// </summary>
    public static System.DateTime TruncToMicroseconds(System.DateTime theStamp) {
      return new System.DateTime((theStamp.Ticks / 10) * 10);
    }


    /// <summary>
    /// Returns the time of day on 1 Jan 0001 with seconds and milliseconds dropped;
    /// ConvertStampToTime below keeps the seconds.
    /// </summary>
    public static System.DateTime ConvertStampToUSATime(System.DateTime theStamp) {
      return new System.DateTime(1, 1, 1, theStamp.Hour, theStamp.Minute, 0);
    }
    public static System.DateTime ConvertStampToTime(System.DateTime theStamp) {
      return new System.DateTime(1, 1, 1, theStamp.Hour, theStamp.Minute, theStamp.Second);
    }

    public static System.DateTime CopyDateToStamp(System.DateTime theDate, System.DateTime theStamp) {
      return new System.DateTime(theDate.Year, theDate.Month, theDate.Day, theStamp.Hour, theStamp.Minute, theStamp.Second, theStamp.Millisecond);
    }

    /// <summary>
    /// Keeps theStamp's date and takes the hours, minutes and seconds from theTime, without
    /// milliseconds; AddDateAndTime builds the same value with the arguments in the other order.
    /// </summary>
    public static System.DateTime CopyTimeToStamp(System.DateTime theTime, System.DateTime theStamp) {
      return new System.DateTime(theStamp.Year, theStamp.Month, theStamp.Day, theTime.Hour, theTime.Minute, theTime.Second);

    }

    public static System.DateTime AddDateAndTime(System.DateTime date, System.DateTime time) {
      return new System.DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
    }

    /// <summary>
    /// SubtractDuration negates its duration first, so passing -duration here adds the duration.
    /// </summary>
    public static System.DateTime AddDuration(System.DateTime dateTime, double duration, int durationCode, bool justTheTime) {
      return SubtractDuration(dateTime, -duration, durationCode, justTheTime);
    }

    public static System.DateTime SubtractDuration(System.DateTime dateTime, double duration, int durationCode, bool justTheTime) {

      duration = -duration;
      System.DateTime myDateTime = dateTime;
      // With justTheTime set, the time is placed on today's date so that the Add call can cross
      // midnight. The result is then cut back to a time on 1 Jan 0001, so 23:30 plus 2 hours gives
      // 01:30, with milliseconds dropped.
      if (justTheTime) {
        System.DateTime tempDate = System.DateTime.Today;
        myDateTime = new System.DateTime(tempDate.Year, tempDate.Month, tempDate.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
      }
      // An unknown durationCode leaves this at tick 0, which becomes midnight when justTheTime is
      // set.
      System.DateTime convertedDuration = new System.DateTime(0L);
      switch (durationCode) {
        case (int)DurationCode.Days:
          convertedDuration = myDateTime.AddDays(duration);
          break;
        case (int)DurationCode.Months:
          // Convert.ToInt32 rounds half to even, so a count of 1.5 becomes 2 and 2.5 also becomes
          // 2.
          convertedDuration = myDateTime.AddMonths(Convert.ToInt32(duration));
          break;
        case (int)DurationCode.Years:
          convertedDuration = myDateTime.AddYears(Convert.ToInt32(duration));
          break;
        case (int)DurationCode.Hours:
          convertedDuration = myDateTime.AddHours(duration);
          break;
        case (int)DurationCode.Minutes:
          convertedDuration = myDateTime.AddMinutes(duration);
          break;
        case (int)DurationCode.Seconds:
          convertedDuration = myDateTime.AddSeconds(duration);
          break;
        case (int)DurationCode.MicroSeconds:
          long tempTicks = myDateTime.Ticks;
          // One microsecond is 10 ticks; the product is rounded to a whole tick.
          long addedTicks = Convert.ToInt64(duration * 10);
          convertedDuration = new System.DateTime(tempTicks + addedTicks);
          break;

      }
      if (justTheTime) {
        convertedDuration = DateTime.ConvertStampToTime(convertedDuration);
      }

      return convertedDuration;
    }

    public static double DiffDuration(System.DateTime dateTime1, System.DateTime dateTime2, int durationCode) {
      return DiffDuration(dateTime1, dateTime2, (DurationCode)durationCode);

    }


    /// <summary>
    /// The result is positive when dateTime1 is the later value. The (long) casts truncate toward
    /// zero, so 1.9 days counts as 1 and -1.9 as -1. Microseconds come from integer division of
    /// ticks, which also truncates. An unknown code returns 0.
    /// </summary>
    public static double DiffDuration(System.DateTime dateTime1, System.DateTime dateTime2, DurationCode durationCode) {
      switch (durationCode) {
        case DurationCode.Days:
          //Timespan.days is suposed to be an integer but seems to be a double in .net. It need a cast to long to discard the decimals

          return (long)dateTime1.Subtract(dateTime2).TotalDays;
        case DurationCode.Months:
          return DateTime.ComputeDifference(dateTime1, dateTime2, true);
        case DurationCode.Years:
          return DateTime.ComputeDifference(dateTime1, dateTime2, false);
        case DurationCode.Hours:
          return (long)dateTime1.Subtract(dateTime2).TotalHours;
        case DurationCode.Minutes:
          return (long)dateTime1.Subtract(dateTime2).TotalMinutes;
        case DurationCode.Seconds:
          return (long)dateTime1.Subtract(dateTime2).TotalSeconds;
        case DurationCode.MicroSeconds:
          return dateTime1.Subtract(dateTime2).Ticks / 10;

      }
      return 0d;

    }
    /// <summary>
    /// Counts whole calendar months from dateTime2 to dateTime1 and ignores the time of day. It
    /// borrows a year when dateTime1's month is earlier, then drops a month that the day of month
    /// has not completed: 15 Mar against 20 Jan of the same year gives 2, minus 1 because 15 &lt;
    /// 20, so 1. For years the month count is divided by 12 with truncation toward zero, so 23
    /// months gives 1 and -13 gives -1.
    /// </summary>
    public static int ComputeDifference(System.DateTime dateTime1, System.DateTime dateTime2, bool isMonths) {
      int year1 = dateTime1.Year;
      int month1 = dateTime1.Month;

      if (month1 < dateTime2.Month) {
        year1 -= 1;
        month1 += 12;
      }

      year1 -= dateTime2.Year;
      month1 -= dateTime2.Month;
      month1 += year1 * 12;

      if (month1 != 0) {
        if (month1 < 0) {
          if (dateTime2.Day < dateTime1.Day) {
            month1 += 1;
          }
        }
        else {
          if (dateTime1.Day < dateTime2.Day) {
            month1 -= 1;
          }
        }
      }
      if (isMonths) {
        return month1;
      }
      else {
        return Convert.ToInt32(month1 / 12);
      }
    }

    /// <summary>
    /// Truncates to microseconds before storing; only the calling thread sees the new value.
    /// </summary>
    public static void SetCommonDate(System.DateTime commonDate) {
      LocalDataStoreSlot commonDateSlot = Thread.GetNamedDataSlot(commonDateSlotName);
      commonDate = TruncToMicroseconds(commonDate);
      Thread.SetData(commonDateSlot, commonDate);
    }

    /// <summary>
    /// Returns the date part only; the day, month, year and decimal getters below all derive from
    /// it, so on one thread they agree with each other.
    /// </summary>
    public static System.DateTime GetCommonDate() {
      return GetCommonDateTime().Date;
    }


    public static System.DateTime GetCommonDateTime() {
      System.DateTime result;
      LocalDataStoreSlot commonDateSlot = Thread.GetNamedDataSlot(commonDateSlotName);
      object commonDateObject = Thread.GetData(commonDateSlot);
      if (commonDateObject != null && commonDateObject is System.DateTime) {
        result = (System.DateTime)commonDateObject;
      }
      else {
        // This thread has no value yet, so Now is captured once and read back; later calls on the
        // thread return this same moment rather than a new clock reading.
        SetCommonDate(System.DateTime.Now);
        result = (System.DateTime)Thread.GetData(commonDateSlot);
      }
      return result;
    }


    public static int GetCommonDay() {
      return GetCommonDate().Day;
    }

    public static int GetCommonMonth() {
      return GetCommonDate().Month;
    }

    public static int GetCommonYear() {
      return GetCommonDate().Year;
    }

    public static int GetCommonYear2() {
      return GetCommonDate().Year % 100;
    }

    [Obsolete("GetCommonDateAsDecimal8 is obsolete and will be removed in a future version", false)]
    public static decimal GetCommonDateAsDecimal8() {
      System.DateTime theDate = GetCommonDate();
      // Packs yyyymmdd, e.g. 5 Mar 2024 gives 20240305; the next method gives 240305.
      return theDate.Year * new decimal(10000) + theDate.Month * new decimal(100) + theDate.Day;
    }

    [Obsolete("GetCommonDateAsDecimal6 is obsolete and will be removed in a future version", false)]
    public static decimal GetCommonDateAsDecimal6() {
      System.DateTime theDate = GetCommonDate();
      return (theDate.Year % 100) * new decimal(10000) + theDate.Month * new decimal(100) + theDate.Day;
    }


    public static decimal GetCommonDayAsDecimal() {
      return GetCommonDate().Day;
    }

    public static decimal GetCommonMonthAsDecimal() {
      return GetCommonDate().Month;
    }

    public static decimal GetCommonYearAsDecimal4() {
      return GetCommonDate().Year;
    }

    public static decimal GetCommonYearAsDecimal2() {
      return GetCommonDate().Year % 100;
    }

  }
}
