/*
 * Turns scraped financial-page text into numbers, dates and time-series records.
 * ParsePeriodEndingDates reads a "Period Ending" header into a list of dates, and ParseTimeSeries
 * pairs those dates, in order, with the comma-separated values of one data row, each parsed by
 * ParseValue. The date helpers all end in ParseValueDateTime, which does the actual ParseExact.
 * Most date helpers report failure by returning January 1 of year 1 rather than throwing.
 * ParseValueDateTimeMonthFormat instead returns Utility.Epoch for null input, and
 * ParseRelativeDate returns null; the numeric helpers return NaN or 0.
 */
using HtmlAgilityPack;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MarketData.Utils
{
    public class FeedParser
    {
        private FeedParser() { }

        /// <summary>
        /// Builds one series from one row: column 0 of strLine is the row label and column i+1
        /// holds the value for reportDates[i]. For example, the dates [Dec 31 2023, Dec 31 2022]
        /// and the line "Revenue USD Mil,1.5,2" give elements of 1,500,000 and 2,000,000. Returns
        /// null when the dates are null or empty, when the line cannot be split, or when anything
        /// throws.
        /// </summary>
        public static TimeSeriesCollection ParseTimeSeries(string symbol, 
                                                           List<DateTime> reportDates, 
                                                           TimeSeriesElement.ElementType  elementType, 
                                                           string strLine)
        {
            
            TimeSeriesCollection collection = new TimeSeriesCollection();
            // A seen-set of AsOf dates, used to keep one element per date.
            Dictionary<DateTime, DateTime> dates = new Dictionary<DateTime, DateTime>();

            try
            {
                if (reportDates == null || reportDates.Count == 0)
                    return null;

                string[] entries = CSVLineHelper.ParseLine(strLine);

                if (entries == null)
                    return null;

                for (int i = 0; i < reportDates.Count; i++)
                {
                    TimeSeriesElement element = new TimeSeriesElement();
                    element.Type = elementType;
                    element.Symbol = symbol;
                    element.AsOf = reportDates[i];

                    // A row shorter than the date list leaves the later dates without elements
                    // instead of failing.
                    if (entries.Length - 1 < i + 1)
                        continue;

                    element.Value = FeedParser.ParseValue(entries[i + 1]);

                    // Blank, "--", "N/A" and other unparseable cells give NaN and are dropped
                    // rather than stored.
                    if (double.IsNaN(element.Value))
                        continue;

                    // The unit marker may appear anywhere in the line, usually in the label, and
                    // scales every value of the row.
                    if (strLine.Contains("USD Mil"))
                    {
                        element.Value *= 1000000;
                    }

                    // If the header repeats a date, only the first column for that date is kept.
                    if (dates.ContainsKey(element.AsOf) == false)
                    {
                        dates.Add(element.AsOf, element.AsOf);
                        collection.Add(element);
                    }
                }
                
                return collection;
            }
            catch(Exception ex)
            {
                // Any exception discards the whole row, so a partly built collection is never
                // returned.
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Expects the dates written back to back after the prefix, each as a three-letter month,
        /// the day, a comma, then a space and a four-digit year. For example, "Period Ending Dec
        /// 31, 2023Sep 30, 2023" gives Dec 31 2023 and then Sep 30 2023, in header order. Null
        /// input or a missing prefix gives null. Text that breaks this shape throws, because this
        /// method catches nothing.
        /// </summary>
        public static List<DateTime> ParsePeriodEndingDates(string periodEnding)
        {
            List<DateTime> reportDates = new List<DateTime>();

            if (periodEnding == null || periodEnding.StartsWith("Period Ending") == false)
                return null;

            periodEnding = periodEnding.Replace("Period Ending", "");
            int size = periodEnding.Length;
            int index = 0;

            while (index < size)
            {
                string strMonth = periodEnding.Substring(index, 3);
                index += 3;
                char c;
                StringBuilder stringBuilder = new StringBuilder();
                // Reads the day up to the comma; index++ also consumes the comma itself.
                while ((c = periodEnding[index++]) != ',')
                    stringBuilder.Append(c);
                string strDay = stringBuilder.ToString().Trim();
                stringBuilder = new StringBuilder();
                // The five characters after the comma are the space and the four year digits; Trim
                // then drops the space.
                for (int i = 0; i < 5; i++)
                    stringBuilder.Append(periodEnding[index++]);
                string strYear = stringBuilder.ToString().Trim();
                // Produces, for example, "Dec" + "31" + "2023" = "Dec312023" for the pattern
                // MMMddyyyy. The day is padded with '0' to two characters so that it fits dd.
                DateTime dt = DateTime.ParseExact(strMonth + Utility.Pad(strDay, '0', 2) + strYear.ToString(), "MMMddyyyy", new CultureInfo("en-US"));
                reportDates.Add(dt);
            }

            return reportDates;
        }

        /// <summary>
        /// Parses either a "MMM dd" text marked "Est" or a "dd-MMM-yy" text. Every failure,
        /// including null input, which throws on Contains, returns January 1 of year 1. That is the
        /// failure value the callers below pass on.
        /// </summary>
        public static DateTime ParseValueDateTime(string strText)
        {
            try
            {
                if (strText.Contains("Est"))
                {
                    // Oct 09 Est (14:00),
                    // we need to remove the last portion starting
                    // with '-'
                    strText = Utility.RemoveAfter(strText, '-');
                    strText = strText.Trim();
                    // Appending the current year supplies the year. The first three
                    // space-separated tokens are then joined as month-day-year for MMM-dd-yyyy.
                    strText = strText + " " + DateTime.Now.Year.ToString();
                    string[] entries = strText.Split(' ');
                    strText = entries[0] + "-" + Utility.Pad(entries[1], char.Parse("0"), 2) + "-" + entries[2];
                    return DateTime.ParseExact(strText, "MMM-dd-yyyy", new CultureInfo("en-US"));
                }

                // Blanks become zeros, so a space-padded day such as " 9-Oct-24" becomes
                // "09-Oct-24".
                strText = strText.Replace(" ", "0");
                return DateTime.ParseExact(strText, "dd-MMM-yy", new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValueDateTime] Error parsing date '" + strText + "'");
                return DateTime.Parse("01-01-0001");
            }
        }

        /// <summary>
        /// Keeps only the last three space-separated tokens. For example, "Reported: Oct 9, 2024"
        /// becomes "Oct 9, 2024" and, through ParseValueDateTimeMonthFormat, Oct 9 2024. Fewer than
        /// three tokens give January 1 of year 1.
        /// </summary>
        public static DateTime ParseValueDateTimeMonthFormatFromMarketWatch(string strItem)
        {
            strItem = Utility.RemoveControlChars(strItem.Trim());
            string[] arr = strItem.Split(' ');

            if (arr.Length < 3)
                return DateTime.Parse("01-01-0001");

            string strDate = arr[arr.Length - 3] + " " + arr[arr.Length - 2] + " " + arr[arr.Length - 1];
            return ParseValueDateTimeMonthFormat(strDate);
        }

        /// <summary>
        /// Matching ignores case because both strings are lowered first. The value is whatever
        /// follows the first ':'; with no colon, IndexOf gives -1 and the whole line is parsed. For
        /// example, identifier "EPS" and item "EPS: 2.35" give 2.35. A prefix mismatch or a parse
        /// error gives NaN.
        /// </summary>
        public static double ParseValueFromMarketWatch(string identifier, string strItem)
        {
            try
            {
                strItem = Utility.RemoveControlChars(strItem.Trim());
                identifier = identifier.ToLower();
                strItem = strItem.ToLower();

                if (strItem.StartsWith(identifier) == false)
                    return double.NaN;

                string strValue = strItem.Substring(strItem.IndexOf(':') + 1).Trim();
                return double.Parse(strValue);

            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Matches like ParseValueFromMarketWatch but removes commas and returns a long, so
        /// "Volume: 1,234,567" gives 1234567. A mismatch or parse error gives 0, which cannot be
        /// told apart from a real zero.
        /// </summary>
        public static long ParseLongValueFromMarketWatch(string identifier, string strItem)
        {
            try
            {
                strItem = Utility.RemoveControlChars(strItem.Trim());
                identifier = identifier.ToLower();
                strItem = strItem.ToLower();

                if (strItem.StartsWith(identifier) == false)
                    return 0;

                string strValue = strItem.Substring(strItem.IndexOf(':') + 1).Trim();
                strValue = strValue.Replace(",", "");
                return long.Parse(strValue);

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Expects exactly three tokens, "Mon day, yyyy". For example, "Oct 9, 2024" becomes
        /// "09-Oct-24" and goes to ParseValueDateTime. Only the third and fourth characters of the
        /// year are used, so a two-digit year throws and lands in the catch. Null gives
        /// Utility.Epoch; any other shape gives January 1 of year 1.
        /// </summary>
        public static DateTime ParseValueDateTimeMonthFormat(string strText)
        {
            try
            {
                if (strText == null)
                    return Utility.Epoch;

                string[] days = strText.Split(' ');

                if (days.Length != 3)
                    return DateTime.Parse("01-01-0001");

                days[1] = days[1].Replace(",", "");
                return FeedParser.ParseValueDateTime(Utility.Pad(days[1], '0', 2) + "-" + days[0] + "-" + days[2].Substring(2, 2));
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValueDateTimeMonthFormat] Error parsing date '" + strText + "', " + ex.ToString());
                return DateTime.Parse("01-01-0001");
            }
        }
        
        /// <summary>
        /// Accepts three shapes. A time of day ending in "am" or "pm" is taken as now. An
        /// abbreviated month with a dot and no year, such as "Oct. 9", gets the current year.
        /// Anything else goes to Utility.ParseDate.
        /// </summary>
        public static DateTime ParseValueDateTimeMonth(string strText)
        {
            try
            {
                if (strText == null)
                    return DateTime.Parse("01-01-0001");

                if (strText.EndsWith("am") || strText.EndsWith("pm"))
                {
                    return DateTime.Now;
                }
                else if (strText.Contains("."))
                {
                    // "Oct. 9" becomes "Oct 9, " plus the current year and is parsed by
                    // ParseValueDateTimeMonthFormat.
                    strText = strText.Replace(".", null);
                    string[] arr = strText.Split(' ');
                    DateTime now = DateTime.Now;

                    StringBuilder strFinalDate = new StringBuilder();
                    strFinalDate.Append(arr[0]).Append(" ");
                    strFinalDate.Append(arr[1]).Append(",").Append(" ");
                    strFinalDate.Append(now.Year.ToString());

                    DateTime dt = FeedParser.ParseValueDateTimeMonthFormat(strFinalDate.ToString());

                    // A date without a year is not allowed to fall in the future, so one after
                    // today moves back a year. For example, on Jan 5 2025, "Dec. 30" first gives
                    // Dec 30 2025 and ends as Dec 30 2024.
                    if (dt > now)
                        dt = new DateTime(dt.Year - 1, dt.Month, dt.Day);

                    return dt;
                }
                else
                {
                    return Utility.ParseDate(strText);
                }
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValueDateTimeMonth] Error parsing date '" + strText + "', " + ex.ToString());
                return DateTime.Parse("01-01-0001");
            }
        }

        /// <summary>
        /// Works like ParseValueDateTimeMonthFormat but ignores extra trailing tokens, such as a
        /// time or zone, and strips a dot from the month. For example, "Oct. 9, 2024 4:00 ET" gives
        /// Oct 9 2024.
        /// </summary>
        public static DateTime ParseValueDateTimeMonthFormatTZ(string strText)
        {
            try
            {
                if (strText == null)
                    return Utility.Epoch;

                string[] days = strText.Split(' ');

                if (3 > days.Length )
                    return DateTime.Parse("01-01-0001");

                days[1] = days[1].Replace(",", null);
                days[0] = days[0].Replace(".", null);

                return FeedParser.ParseValueDateTime(Utility.Pad(days[1], '0', 2) + "-" + days[0] + "-" + days[2].Substring(2, 2));
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValueDateTimeMonthFormat] Error parsing date '" + strText + "', " + ex.ToString());
                return DateTime.Parse("01-01-0001");
            }
        }

        /// <summary>
        /// Handles "N day(s)", "N hour(s)" and "N minute(s)" by their leading number, checked in
        /// that order, and treats anything else as an absolute date. Only exceptions, including
        /// null input, give null. A badly shaped absolute date returns the failure value from
        /// ParseValueDateTimeMonthFormat instead.
        /// </summary>
        public static DateTime? ParseRelativeDate(string strDate)
        {
            try
            {
                DateTime now = DateTime.Now;

                if (strDate.Contains("day"))
                {
                    // 1 day ago
                    DateGenerator dateGenerator = new DateGenerator();
                    string[] entries = strDate.Split(' ');
                    // The current time and the day count plus one go to
                    // DateGenerator.GenerateHistoricalDate, which picks the resulting date.
                    DateTime dt = dateGenerator.GenerateHistoricalDate(now, int.Parse(entries[0]) + 1);
                    return dt;
                }
                else if (strDate.Contains("hour"))
                {
                    string[] entries = strDate.Split(' ');
                    TimeSpan span = new TimeSpan(int.Parse(entries[0]), 0, 0);
                    DateTime dt = now.Subtract(span);
                    return dt;
                }
                else if (strDate.Contains("minute"))
                {
                    string[] entries = strDate.Split(' ');
                    TimeSpan span = new TimeSpan(0, int.Parse(entries[0]), 0);
                    DateTime dt = now.Subtract(span);
                    return dt;
                }
                else
                {
                    return FeedParser.ParseValueDateTimeMonthFormat(strDate);
                }
            }
            catch (Exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Unable to parse date '{0}'", strDate));
                return null;
            }
        }

        /// <summary>
        /// Strips percent and dollar signs, treats parentheses as a minus sign, and treats a
        /// trailing T, B, M or K/k as a power-of-thousand multiplier. For example, "(1.5B)" gives
        /// -1,500,000,000 and "12.5%" gives 12.5. Null, empty, "--..." and "N/A" give NaN, and so
        /// do a lone "-" and anything unparseable.
        /// </summary>
        public static double ParseValue(string strText)
        {
            double val = double.NaN;
            double factor = 1;

            try
            {
                if (strText == null || strText.Length == 0)
                    return double.NaN;

                strText = strText.Trim();

                if (strText.StartsWith("--")) return double.NaN;
                if (strText.Equals("N/A")) return double.NaN;

                strText = strText.Replace("%", null);
                strText = strText.Replace("$", null);

                if (strText.Contains("("))
                {
                    strText = strText.Replace("(", null);
                    strText = strText.Replace(")", null);
                    factor = -1;
                }

                if(strText.Equals("-"))
                    return double.NaN;

                // If stripping left nothing, as with "%", reading the last character throws and
                // the catch returns NaN.
                if (strText[strText.Length - 1].Equals('T'))
                {
                    // Replace removes the letter wherever it appears, not only at the end.
                    strText = strText.Replace("T", null);
                    val = double.Parse(strText);
                    val *= 1000000000000;
                }
                else if (strText[strText.Length - 1].Equals('B'))
                {
                    strText = strText.Replace("B", null);
                    val = double.Parse(strText);
                    val *= 1000000000;
                }
                else if (strText[strText.Length - 1].Equals('M'))
                {
                    strText = strText.Replace("M", null);
                    val = double.Parse(strText);
                    val *= 1000000;
                }
                else if (strText[strText.Length - 1].Equals('K') || strText[strText.Length - 1].Equals('k'))
                {
                    strText = strText.Replace("K", null);
                    strText = strText.Replace("k", null);
                    val = double.Parse(strText);
                    val *= 1000;
                }
                else
                    val = double.Parse(strText);

                val = val * factor;
                return val;
            }
            catch (Exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValue] Error parsing '" + strText + "'");
                return double.NaN;
            }
        }

        /// <summary>
        /// Integer counterpart of ParseValue: strips % and commas and scales a trailing uppercase
        /// B, M or K, so "1,200K" gives 1,200,000. The text is not trimmed, and decimals such as
        /// "1.5M" fail long.Parse. Null, "-" and every failure give 0.
        /// </summary>
        public static long ParseValueLong(string strText)
        {
            try
            {
                if (strText == null)
                    return 0;

                strText = strText.Replace("%", null);
                strText = strText.Replace(",", null);

                if (strText.Equals("-"))
                    return 0;

                long val = 0;

                if (strText[strText.Length - 1].Equals('B'))
                {
                    strText = strText.Replace("B", null);
                    val = long.Parse(strText);
                    val *= 1000000000;
                }
                else if (strText[strText.Length - 1].Equals('M'))
                {
                    strText = strText.Replace("M", null);
                    val = long.Parse(strText);
                    val *= 1000000;
                }
                else if (strText[strText.Length - 1].Equals('K'))
                {
                    strText = strText.Replace("K", null);
                    val = long.Parse(strText);
                    val *= 1000;
                }
                else
                    val = long.Parse(strText);

                return val;
            }
            catch (Exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "[ParseValueLong] Error parsing '" + strText + "'");
                return 0;
            }
        }

    }
}
