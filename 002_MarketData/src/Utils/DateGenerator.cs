/*
 * Business-calendar arithmetic for market data: stepping to previous or next trading days, finding
 * month and quarter boundaries, and building lists of trading dates. A day counts as open only
 * when it is neither Saturday nor Sunday nor reported as a holiday by HolidayCache.GetInstance().
 * Every holiday check in the class goes through IsHoliday. The class keeps no instance state, and
 * most methods return midnight dates, though a few keep the input's time of day. DateRange wraps
 * the two-date list builder and sorts its result ascending.
 */
using System;
using System.Collections.Generic;

using System.Data.Common;
using MySql.Data.MySqlClient;

namespace MarketData.Utils
{
  [Serializable]
  public class DateGenerator
  {
    /// <summary>
    /// These steps are subtracted in GenerateHistoricalDate, so the increase constant walks the
    /// calendar backward and the decrease constant walks it forward.
    /// </summary>
    private static readonly TimeSpan TIMESPAN_INCREASE_ONE_DAY = new TimeSpan(1, 0, 0, 0);
    private static readonly TimeSpan TIMESPAN_DECREASE_ONE_DAY = new TimeSpan(-1, 0, 0, 0);

    public DateGenerator()
    {
    }

    /// <summary>
    /// Takes the first of the previous month and rolls it forward to the first open day. A January
    /// date gives December of the prior year.
    /// </summary>
    public DateTime GetPrevMonthStart(DateTime dateTime)
    {
      DateTime temp = new DateTime(dateTime.Year, dateTime.Month, 1);
      temp = temp.AddMonths(-1);
      temp = GetNextBusinessDay(temp);

      return temp;
    }

    public DateTime GetCurrMonthStart(DateTime dateTime)
    {
      DateTime temp = new DateTime(dateTime.Year, dateTime.Month, 1);
      temp = GetNextBusinessDay(temp);

      return temp;
    }

    /// <summary>
    /// Wraps January (1) to December (12); input outside 1..12 is not checked.
    /// </summary>
    public static int GetPrevMonth(int month)
    {
      if (1 == month)
        return 12;

      return month - 1;
    }

    /// <summary>
    /// Always moves back at least one day, unlike GetPrevBusinessDay, which returns asOf itself
    /// when that day is open. From a Monday this gives the previous Friday when Friday is open.
    /// </summary>
    public DateTime FindPrevBusinessDay(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      asOf = asOf.Subtract(ts);
      while (IsWeekend(asOf) || IsHoliday(asOf))
        asOf = asOf.Subtract(ts);

      return asOf.Date;
    }

    // FindFowardBusinessDay will go forward to day x for the next x days
    public DateTime FindForwardBusinessDay(DateTime asOf, int daysForward)
    {
      // Each step is one FindNextBusinessDay call, so 3 from a Friday lands on Wednesday when no
      // holidays intervene. A zero or negative count returns asOf's date.
      for (int i = 0; i < daysForward; i++)
      {
        asOf = FindNextBusinessDay(asOf);
      }
      return asOf.Date;
    }

    public DateTime FindPastBusinessDay(DateTime asOf, int daysPast)
    {
      // Mirrors FindForwardBusinessDay with FindPrevBusinessDay, so 2 from a Tuesday gives the
      // previous Friday.
      for (int i = 0; i < daysPast; i++)
      {
        asOf = FindPrevBusinessDay(asOf);
      }
      return asOf.Date;
    }

    /// <summary>
    /// Steps like FindForwardBusinessDay, but with days zero the input comes back with its time of
    /// day intact, since no step strips it.
    /// </summary>
    public DateTime FindNextBusinessDay(DateTime asOf, int days)
    {
      DateTime calculatedDate = asOf;
      for (int i = 0; i < days; i++)
      {
        calculatedDate = FindNextBusinessDay(calculatedDate);
      }

      return calculatedDate;
    }

    /// <summary>
    /// Adds a day before testing, so asOf itself is never returned. A Friday gives Monday unless
    /// Monday is a holiday.
    /// </summary>
    public DateTime FindNextBusinessDay(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      asOf = asOf.Add(ts);
      while (IsWeekend(asOf) || IsHoliday(asOf))
        asOf = asOf.Add(ts);

      return asOf.Date;
    }

    /// <summary>
    /// Returns asOf's own date when it is open; otherwise it walks back, so Saturday and Sunday
    /// both give Friday.
    /// </summary>
    public DateTime GetPrevBusinessDay(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      while (IsWeekend(asOf) || IsHoliday(asOf))
        asOf = asOf.Subtract(ts);

      return asOf.Date;
    }

    /// <summary>
    /// Forward counterpart of GetPrevBusinessDay: an open day is returned as is, and a weekend
    /// rolls to Monday.
    /// </summary>
    public DateTime GetNextBusinessDay(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      while (IsWeekend(asOf) || IsHoliday(asOf))
        asOf = asOf.Add(ts);

      return asOf.Date;
    }

    public DateTime GetNextDay(DateTime asOf)
    {
      return asOf.Add(Utility.OneDay).Date;
    }

    /// <summary>
    /// Returns the first Friday among the most recent open days. A Friday input is first stepped
    /// back a day, so it yields the Friday a week earlier. Only open days are listed, so a holiday
    /// Friday is passed over for the one before it. The exception fires only if none of the 12 or
    /// 14 dates gathered is a Friday.
    /// </summary>
    public DateTime GetPrevFriday(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      List<DateTime> dateCollection = null;

      int days = 7;

      if (DayOfWeek.Friday == asOf.DayOfWeek)
      {
        asOf = asOf.Subtract(ts);
        days--;
      }

      // A positive count makes GenerateHistoricalDates walk backward from asOf, newest first, so
      // the loop meets the latest Friday first.
      dateCollection = GenerateHistoricalDates(asOf, days * 2);

      for (int i = 0; i < dateCollection.Count; i++)
      {
        DateTime dt = dateCollection[i];
        if (DayOfWeek.Friday == dt.DayOfWeek)
          return GetPrevBusinessDay(dt);
      }

      throw new Exception("The week no longer contains Friday?");
    }

    /// <summary>
    /// Returns the first open day of the quarter containing asOf: a May date maps to 1 April, then
    /// rolls forward past weekends and holidays.
    /// </summary>
    public DateTime GetPrevQuarterStartDate(DateTime asOf)
    {
      int month = asOf.Month;

      // realign month to correspond with quarter
      if (asOf.Month >= 1 && asOf.Month <= 3)
        month = 1;
      else if (asOf.Month >= 4 && asOf.Month <= 6)
        month = 4;
      else if (asOf.Month >= 7 && asOf.Month <= 9)
        month = 7;
      else
        month = 10;

      DateTime firstDayOfThisQuarter = new DateTime(asOf.Year, month, 1);
      firstDayOfThisQuarter = GetNextBusinessDay(firstDayOfThisQuarter);

      return firstDayOfThisQuarter;
    }

    public DateTime GetNextQuarterStartDate(DateTime asOf)
    {
      DateTime firstDayOfThisQuarter = GetPrevQuarterStartDate(asOf);
      int month = firstDayOfThisQuarter.Month;
      int year = firstDayOfThisQuarter.Year;

      // realign month to correspond with quarter
      if (firstDayOfThisQuarter.Month.Equals(10))
      {
        year++;
      }

      // A fourth quarter has already bumped the year, and 13 wraps to 1, so a November date yields
      // the first open day of January of the next year.
      month += 3;
      if (month > 12)
        month = 1;

      DateTime firstDayOfNextQuarter = new DateTime(year, month, 1);
      firstDayOfNextQuarter = GetNextBusinessDay(firstDayOfNextQuarter);

      return firstDayOfNextQuarter;
    }

    public DateTime GetCurrentMonthEnd(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(-1, 0, 0, 0);

      DateTime firstDateInMonth = new DateTime(asOf.Year, asOf.Month, asOf.Day);
      // The date just built is replaced by the month's last calendar day, which then steps back
      // over weekends and holidays. A month ending on a Sunday gives the Friday before.
      firstDateInMonth = new DateTime(firstDateInMonth.Year, firstDateInMonth.Month, DateTime.DaysInMonth(asOf.Year, asOf.Month));

      while (IsWeekend(firstDateInMonth) || IsHoliday(firstDateInMonth))
        firstDateInMonth = firstDateInMonth.Add(ts);

      return firstDateInMonth;
    }

    public DateTime GetNextMonthEnd(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(-1, 0, 0, 0);

      DateTime firstDateInMonth = new DateTime(asOf.Year, asOf.Month, asOf.Day);
      // AddMonths clamps the day, turning 31 January into 28 or 29 February. This does no harm
      // because the day is replaced by the month's last day next.
      firstDateInMonth = firstDateInMonth.AddMonths(1);
      firstDateInMonth = new DateTime(firstDateInMonth.Year, firstDateInMonth.Month, DateTime.DaysInMonth(firstDateInMonth.Year, firstDateInMonth.Month));

      while (IsWeekend(firstDateInMonth) || IsHoliday(firstDateInMonth))
        firstDateInMonth = firstDateInMonth.Add(ts);

      return firstDateInMonth;
    }

    public DateTime GetPrevMonthEnd(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(-1, 0, 0, 0);

      DateTime firstDateInMonth = new DateTime(asOf.Year, asOf.Month, asOf.Day);
      // Same clamping one month back; January rolls into December of the prior year.
      firstDateInMonth = firstDateInMonth.AddMonths(-1);
      firstDateInMonth = new DateTime(firstDateInMonth.Year, firstDateInMonth.Month, DateTime.DaysInMonth(firstDateInMonth.Year, firstDateInMonth.Month));

      while (IsWeekend(firstDateInMonth) || IsHoliday(firstDateInMonth))
        firstDateInMonth = firstDateInMonth.Add(ts);

      return firstDateInMonth;
    }

    public DateTime GetPrevMonthEnd(DateTime asOf, int count)
    {
      // Each pass starts from the previous result, so count 3 from a mid-month date gives the
      // business month end three months earlier. Count zero returns asOf unchanged.
      for (int i = 0; i < count; i++)
      {
        asOf = GetPrevMonthEnd(asOf);
      }
      return asOf;
    }

    public DateTime EnsureWeekday(DateTime asOf)
    {
      TimeSpan ts = new TimeSpan(1, 0, 0, 0);

      // Only weekends are skipped, not holidays, and the time of day is kept: Saturday 10:00
      // becomes Monday 10:00.
      if (IsWeekend(asOf))
      {
        while (IsWeekend(asOf = asOf.Add(ts)))
        {
          // intentionally does nothing
        }
        return asOf;
      }

      return asOf;
    }

    public DateTime GenerateHistoricalDate(DateTime startDate, int dayCount)
    {
      DateTime date;
      int count = 0;

      // normalize startDate;
      startDate = startDate.Date;
      date = startDate;

      TimeSpan change;
      // The step is subtracted, so a positive dayCount walks backward and a negative one forward.
      if (dayCount < 0)
        change = TIMESPAN_DECREASE_ONE_DAY;
      else
        change = TIMESPAN_INCREASE_ONE_DAY;

      dayCount = dayCount < 0 ? -dayCount : dayCount;
      while (count < dayCount)
      {
        if (DayOfWeek.Sunday != date.DayOfWeek && DayOfWeek.Saturday != date.DayOfWeek)
        {
          if (!IsHoliday(date.Date))
            count++;
        }
        date = date.Subtract(change);
      }

      // The loop counts open days starting with startDate and overshoots by one step, which is
      // undone here. From Wednesday with 3 and no holidays, Wednesday, Tuesday and Monday count,
      // the loop stops on Sunday, and Monday is returned. With dayCount zero the result is the day
      // after startDate.
      return date.Add(change);
    }

    public DateTime GenerateFutureDate(DateTime startDate, int dayCount)
    {
      DateTime date;
      int count = 0;

      // normalize startDate;
      startDate = startDate.Date;
      date = startDate;

      TimeSpan change = new TimeSpan(1, 0, 0, 0);

      while (count < dayCount)
      {
        date = date.Add(change);
        count++;
      }

      // One more day is added after the loop, so the result is dayCount + 1 calendar days after
      // startDate. Weekends and holidays are ignored.
      return date.Add(change);
    }

    public DateTime GenerateFutureBusinessDate(DateTime startDate, int dayCount)
    {
      DateTime date;
      int count = 0;

      // normalize startDate;
      startDate = startDate.Date;
      date = startDate;

      TimeSpan change = new TimeSpan(1, 0, 0, 0);

      while (count < dayCount)
      {
        // if the market is open, we'll count this as a day
        if (IsMarketOpen(date))
          count++;

        date = date.Add(change);
      }

      // The loop leaves date on the day after the last open day counted, and one more day is
      // added. From Monday with 2, Monday and Tuesday count and Thursday is returned. The result
      // itself is not tested with IsMarketOpen.
      return date.Add(change);
    }

    public int DaysBetweenActual(DateTime historicalDate)
    {
      System.DateTime today = DateTime.Now;
      // Compares a midnight date with the current local time, and the cast truncates toward zero.
      // Yesterday's date at 15:00 today gives -1.625, returned as -1.
      return (int)(historicalDate.Date - today).TotalDays;
    }

    public int DaysBetweenActual(DateTime historicalDate, DateTime startingDate)
    {
      // Only historicalDate is cut to midnight. The magnitude is the truncated day count, and the
      // sign comes from comparing the full values, so an earlier historicalDate gives a negative
      // result.
      TimeSpan span = historicalDate.Date - startingDate;
      int difference = (int)span.TotalDays;
      if (historicalDate < startingDate)
        difference = Math.Abs(difference) * -1;
      else
        difference = Math.Abs(difference);

      return difference;
    }

    public DateTime DaysAddActual(DateTime date, int daysActual)
    {
      // Calendar days with the time kept; a negative daysActual moves back.
      TimeSpan change = new TimeSpan(daysActual, 0, 0, 0);
      return date + change;
    }

    // the difference between two actual calendar dates
    public int DaysBetween(DateTime startDate, DateTime endDate)
    {
      // Argument order does not matter: the result is the absolute count of whole calendar days.
      if (startDate > endDate)
      {
        return (int)(startDate.Date - endDate.Date).TotalDays;
      }

      return (int)(endDate.Date - startDate.Date).TotalDays;
    }

    public int MonthsBetween(DateTime startDate, DateTime endDate)
    {
      // Integer division by 30, not calendar months: 59 days gives 1 and 29 gives 0.
      return DaysBetween(startDate, endDate) / 30;
    }

    /// <summary>
    /// Counts down from startYear, so Y with years 3 gives Y, Y-1, Y-2. Zero or negative years give
    /// an empty list.
    /// </summary>
    public static List<int> GenerateHistoricalYear(int startYear, int years)
    {
      List<int> yearCollection = new List<int>();

      for (int i = 0; i < years; i++)
      {
        yearCollection.Add(startYear);
        startYear--;
      }

      return yearCollection;
    }

    public List<DateTime> GenerateHistoricalDates(DateTime startDate, int dayCount)
    {
      List<DateTime> dateCollection = new List<DateTime>();
      startDate = startDate.Date;
      DateTime date = startDate;

      TimeSpan change;
      if (dayCount < 0)
        change = new TimeSpan(-1, 0, 0, 0);
      else
        change = new TimeSpan(1, 0, 0, 0);

      // A positive dayCount collects open days backward from startDate, newest first, and a
      // negative one forward, oldest first. startDate is included when open, and zero gives an
      // empty list.
      dayCount = dayCount < 0 ? -dayCount : dayCount;

      while (dateCollection.Count < dayCount)
      {
        if (IsMarketOpen(date))
          dateCollection.Add(date);

        date = date.Subtract(change);
      }

      return dateCollection;
    }

    public List<DateTime> GenerateFutureDates(DateTime startDate, int dayCount)
    {
      List<DateTime> dateCollection = new List<DateTime>();
      startDate = startDate.Date;
      DateTime date = startDate;

      TimeSpan change;
      if (dayCount < 0)
        change = new TimeSpan(1, 0, 0, 0);
      else
        change = new TimeSpan(1, 0, 0, 0);

      // Both branches pick a forward step, so the sign is ignored and the list always runs forward
      // from startDate in ascending order.
      dayCount = dayCount < 0 ? -dayCount : dayCount;

      while (dateCollection.Count < dayCount)
      {
        if (IsMarketOpen(date))
          dateCollection.Add(date);

        date = date.Add(change);
      }

      return dateCollection;
    }

    public int TradingDaysBetween(DateTime startDate, DateTime endDate)
    {
      // Counts open days with both ends included. A date equal to Utility.Epoch makes the overload
      // return null, and Count then throws.
      List<DateTime> dates = GenerateHistoricalDates(startDate, endDate);
      return dates.Count;
    }

    public List<DateTime> GenerateHistoricalDates(DateTime startDate, DateTime endDate)
    {
      if (Utility.Epoch.Equals(startDate) || Utility.Epoch.Equals(endDate))
        return null;

      startDate = startDate.Date;
      endDate = endDate.Date;

      List<DateTime> dateCollection = new List<DateTime>();

      // Are the dates in order? if not, they must be adjusted
      bool reversed = false;
      // The walk always runs from the later date down to the earlier one, and reversing afterwards
      // keeps the list running from startDate toward endDate. An earlier start gives ascending
      // order and a later start gives descending order. Both ends are included when open.
      if (endDate > startDate)
      {
        reversed = true;
        DateTime temp = endDate;
        endDate = startDate;
        startDate = temp;
      }

      DateTime date = startDate;
      TimeSpan change = new TimeSpan(1, 0, 0, 0);

      while (date >= endDate)
      {
        if (IsMarketOpen(date))
          dateCollection.Add(date);

        date = date.Subtract(change);
      }

      if (reversed)
        dateCollection.Reverse();

      return dateCollection;
    }

    public List<DateTime> GenerateHistoricalDatesActual(DateTime startDate, DateTime endDate)
    {
      if (Utility.Epoch.Equals(startDate) || Utility.Epoch.Equals(endDate))
        return null;

      startDate = startDate.Date;
      endDate = endDate.Date;

      List<DateTime> dateCollection = new List<DateTime>();

      // Are the dates in order? if not, they must be adjusted
      bool reversed = false;
      // Same order rules as GenerateHistoricalDates, but every calendar day is kept, not only open
      // ones.
      if (endDate > startDate)
      {
        reversed = true;
        DateTime temp = endDate;
        endDate = startDate;
        startDate = temp;
      }

      DateTime date = startDate;
      TimeSpan change = new TimeSpan(1, 0, 0, 0);

      while (date >= endDate)
      {
        dateCollection.Add(date);
        date = date.Subtract(change);
      }

      if (reversed)
        dateCollection.Reverse();

      return dateCollection;
    }

    public bool IsMarketOpen(DateTime dateTime)
    {
      // The single open-day test used by the list builders and the forward business-date count.
      if (IsWeekend(dateTime) || IsHoliday(dateTime))
        return false;

      return true;
    }

    public bool IsWeekend(DateTime dateTime)
    {
      if (DayOfWeek.Sunday == dateTime.DayOfWeek || DayOfWeek.Saturday == dateTime.DayOfWeek)
        return true;

      return false;
    }

    public bool IsHoliday(DateTime dateTime)
    {
      // Holidays come from the HolidayCache singleton, which every DateGenerator instance shares.
      return HolidayCache.GetInstance().IsHoliday(dateTime);
    }
  }

  public class DateRange : List<DateTime>
  {
    public DateRange(DateTime startDate, DateTime endDate)
    {
      startDate = startDate.Date;
      endDate = endDate.Date;

      DateGenerator dateGenerator = new DateGenerator();
      List<DateTime> dates = dateGenerator.GenerateHistoricalDates(startDate, endDate);

      foreach (DateTime datetime in dates)
        Add(datetime);

      // Sorting makes StartDate the earliest and EndDate the latest open day, whatever order the
      // arguments came in.
      Sort();
    }

    /// <summary>
    /// On an empty range, such as a span covering only a weekend, base[0] throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public DateTime StartDate { get { return base[0]; } }
    public DateTime EndDate { get { return base[Count - 1]; } }
  }
}
