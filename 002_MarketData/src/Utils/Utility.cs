/*
 * Static helpers for the market-data code. They cover string extraction and cleanup of HTML-laden
 * text, conversions between DateTime and Unix seconds or yyyymmdd integers, and culture-based
 * formatting of dates, numbers, currency and percentages. The date formatters share the static
 * epoch value, midnight January 1 of year 1, and print it as an empty string. The number
 * formatters print NaN as "N/A", and the currency and percent parsers turn unparseable text into
 * NaN. The rest wraps GZip compression of UTF-8 text, file deletion and copying, a console Y/N
 * prompt and a run-date file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Text;
using System.Threading;
using MarketData.MarketDataModel;

namespace MarketData.Utils
{
    public class Utility
    {
        // Dates.
        static private DateTime epoch = DateTime.Parse("01-01-0001");
        /// <summary>
        /// Shared 24-hour span exposed through OneDay.
        /// </summary>
        static private TimeSpan oneDay = new TimeSpan(1, 0, 0, 0);

        public static string ThreadStateToString(Thread thread)
        {
            // ThreadState is a flags enum, so combined states such as Background plus
            // WaitSleepJoin match no single case and fall through to "Unknown". Running is the
            // zero value.
            switch (thread.ThreadState)
            {
                case System.Threading.ThreadState.Running:
                    return "Running";
                case System.Threading.ThreadState.StopRequested:
                    return "StopRequested";
                case System.Threading.ThreadState.SuspendRequested:
                    return "SuspendRequested";
                case System.Threading.ThreadState.Background:
                    return "Background";
                case System.Threading.ThreadState.Unstarted:
                    return "Unstarted";
                case System.Threading.ThreadState.Stopped:
                    return "Stopped";
                case System.Threading.ThreadState.WaitSleepJoin:
                    return "WaitSleepJoin";
                case System.Threading.ThreadState.Suspended:
                    return "Suspended";
                case System.Threading.ThreadState.AbortRequested:
                    return "AbortRequested";
                case System.Threading.ThreadState.Aborted:
                    return "Aborted";
            }
            return "Unknown";
        }

        public static bool GetVerificationToProceed(String message)
        {
            Console.Write(string.Format("{0} Y/N? ", message));
            String str = Console.ReadLine();
            // Only an answer that upper-cases to exactly "Y" proceeds; "yes" or an empty line
            // returns false.
            str = str.ToUpper();
            if (!"Y".Equals(str)) return false;
            return true;
        }

        public static long DateToUnixDate(DateTime dateTime)
        {
            // Month and day are both 1, so the result does not depend on the culture's day/month
            // order.
            DateTime start = DateTime.Parse("01-01-1970 00:00:00");
            // Keeps only the calendar date and pins the time to 23:00, so any time on a given day
            // yields the same value. A date one day after the 1970 start gives 86400 + 82800 =
            // 169200.
            DateTime end = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, (23), 0, 0);
            TimeSpan diff = end - start;
            // Truncates fractional seconds; DateTime kinds are ignored, so no time-zone shift is
            // applied.
            long iDiff = (long)diff.TotalSeconds;
            return iDiff;
        }

        public static DateTime UnixDateToDate(long yahooDate)
        {
            DateTime start = DateTime.Parse("01-01-1970 00:00:00");
            // Adds the seconds to the 1970 start with no time-zone adjustment. A value made by
            // DateToUnixDate comes back at 23:00 of that day.
            TimeSpan timeSpan = TimeSpan.FromSeconds(yahooDate);
            DateTime actTime = start + timeSpan;
            return actTime;
        }

        public static void RemoveLogFiles(String strFolder = null)
        {
            // Defaults to the process's current directory; only files directly in the folder are
            // listed, not subfolders.
            if (null == strFolder) strFolder = Directory.GetCurrentDirectory();
            String[] astrFiles = Directory.GetFiles(strFolder);
            if (null == astrFiles || 0 == astrFiles.Length) return;
            astrFiles = astrFiles.Where(x => x.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase)).ToArray();
            if (null == astrFiles || 0 == astrFiles.Length) return;
            foreach (String str in astrFiles)
            {
                // Each deletion is tried separately and failures are ignored, so one locked file
                // does not stop the rest.
                try
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Removing {0}", str));
                    File.Delete(str);
                }
                catch (Exception )
                {
                }
            }

        }

        public static String Pad(String str, Char filler, int length)
        {
            // Left-pads with filler up to length; Pad("7", '0', 3) gives "007". A string already
            // that long or longer is returned unchanged.
            int i = str.Length;
            if (i >= length) return str;
            StringBuilder sbRet = new StringBuilder();
            while (i < length)
            {
                sbRet.Append(filler);
                ++i;
            }
            return sbRet + str;
        }

        public static bool Is64Bit()
        {
            // Tests the pointer size of the running process, not of the operating system.
            if (IntPtr.Size.Equals(8)) return true;
            return false;
        }

        // Returns boolean value indicating whether or not task is
        // running with administrator privileges.
        public static bool IsAdministrator()
        {
            // Uses the Windows identity of the current process.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string ToUTF8(string str)
        {
            if (null == str) return str;
            // Encodes with the system default encoding and decodes those bytes as UTF-8,
            // reinterpreting rather than converting the characters.
            return Encoding.UTF8.GetString(Encoding.Default.GetBytes(str));
        }

        public static String RemoveHtml(String strItem)
        {
            if (null == strItem) return null;
            String[] astrHtmlGarbage = new String[] { "&#x27;", "&#187;" };
            if (null == strItem) return strItem;
            // Both entries in the list become an apostrophe.
            foreach (String strGarbage in astrHtmlGarbage)
            {
                strItem = strItem.Replace(strGarbage, "'");
            }
            // The &amp; replacement runs before the numeric entities, so "&amp;#39;" becomes
            // "&#39;" and then "'". Reordering these lines changes such results.
            strItem = strItem.Replace("&amp;", "&");
            // The literal is two backslashes followed by u0026, which becomes an ampersand.
            strItem = strItem.Replace("\\\\u0026", "&");
            strItem = strItem.Replace("&#x2018;", "'");
            strItem = strItem.Replace("&#x2019;", "'");
            strItem = strItem.Replace("&#x2014;", "-");
            strItem = strItem.Replace("&#x201C;", "\"");
            strItem = strItem.Replace("&#x201c;", "\"");
            strItem = strItem.Replace("&#x201D;", "\"");
            strItem = strItem.Replace("&#x201d;", "\"");
            strItem = strItem.Replace("&#x2013;", "-");
            strItem = strItem.Replace("&#39;", "'");
            return strItem;
        }

        public static string RemoveDivs(string strItem)
        {
            StringBuilder ret = new StringBuilder();
            bool bInside = false;
            if (null == strItem) return strItem;

            // Drops every character from '<' through the next '>', brackets included, so "a<b>c"
            // gives "ac". A '>' with no '<' is also dropped, and an unclosed '<' drops the rest of
            // the string.
            for (int i = 0; i < strItem.Length; ++i)
            {
                char ch = strItem[i];
                if (ch.Equals('<')) bInside = true;
                else if (ch.Equals('>')) bInside = false;
                else if (!bInside) ret.Append(ch);
            }

            return ret.ToString();
        }

        public static int CharToNum(char ch)
        {
            // Digit offset from '0': '7' gives 7, while a non-digit gives some other number, such
            // as 17 for 'A'.
            return ch - '0';
        }

        public static String RemoveCC(String item)
        {
            StringBuilder sb = new StringBuilder();
            String str = item;
            foreach (char ch in str)
            {
                // char.IsControl also covers tab, carriage return and line feed, so line breaks
                // are removed too.
                if (char.IsControl(ch)) continue;
                sb.Append(ch);
            }

            return sb.ToString();
        }

        public static Stream StreamFromString(String s)
        {
            MemoryStream stream = new MemoryStream();
            // StreamWriter over a stream writes UTF-8 without a byte-order mark by default. The
            // writer is not disposed, because disposing it would close the returned stream.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewinds so the caller reads from the first byte.
            stream.Position = 0;
            return stream;
        }

        public static String RemoveQuotes(String strItem)
        {
            // An empty string also yields null, not "".
            if (String.IsNullOrEmpty(strItem)) return null;
            // Strips at most one quote from each end; a string of a single quote becomes "".
            if (strItem.StartsWith("\"")) strItem = strItem.Substring(1);
            if (strItem.EndsWith("\"")) strItem = strItem.Substring(0, strItem.Length - 1);
            return strItem;
        }

        /// <summary>
        /// Returns the text after the first strBegin and before the next strEnd, so ("a[b]c", "[",
        /// "]") gives "b". A null strBegin starts at the beginning, a null strEnd keeps everything
        /// after strBegin, and a delimiter that is not found returns null.
        /// </summary>
        public static String BetweenString(String strItem, String strBegin, String strEnd)
        {
            if (null == strItem) return null;
            int minusOne = -1;
            if (null == strBegin) minusOne = 0;
            else minusOne = strItem.IndexOf(strBegin);
            if (-1 == minusOne) return null;

            String strFromBegin = null;
            if (null != strBegin) strFromBegin = strItem.Substring(minusOne + strBegin.Length);
            else strFromBegin = strItem;
            if (null == strEnd) return strFromBegin;
            minusOne = strFromBegin.IndexOf(strEnd);
            if (-1 == minusOne) return null;

            StringBuilder sb = new StringBuilder();
            // Copies up to the strEnd position, the same as Substring(0, minusOne).
            for (int i = 0; i < strFromBegin.Length; ++i)
            {
                if (minusOne == i)
                {
                    break;
                }
                sb.Append(strFromBegin[i]);
            }
            return sb.ToString();
        }

        public static String RemoveAfter(String strItem, char charItem)
        {
            StringBuilder sb = new StringBuilder();
            // Keeps the prefix before the first charItem, or the whole string if it is absent.
            for (int i = 0; i < strItem.Length; ++i)
            {
                char ch = strItem[i];
                if (ch.Equals(charItem)) { break; }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static bool OutOfRange(double value)
        {
            // Values beyond plus or minus 1e20 count as out of range.
            if (value > 100000000000000000000.00 || value < -100000000000000000000.00) return true;
            return false;
        }

        public static String RemoveControlChars(String strItem)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strItem.Length; ++i)
            {
                char ch = strItem[i];
                if (char.IsControl(ch)) continue;
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static String GetPath(String strPathFileName)
        {
            // Recognises only backslash separators; a path using forward slashes returns null.
            int minusOne = strPathFileName.LastIndexOf('\\');
            if (-1 == minusOne) return null;

            String strPath = strPathFileName.Substring(0, minusOne);

            return strPath;
        }

        public static String GetFileNameNoExtension(String pathFileName)
        {
            if (null == pathFileName) return null;
            pathFileName = Path.GetFileName(pathFileName);
            // Cuts at the first dot, so "a.b.txt" gives "a", and a name with no dot returns null
            // because BetweenString finds no end.
            pathFileName = BetweenString(pathFileName, null, ".");
            return pathFileName;
        }

        public static String KeepBefore(String strItem, String strKeepBefore)
        {
            int minusOne = strItem.IndexOf(strKeepBefore);
            // Returns null, not the whole string, when the marker is missing; KeepAfter behaves
            // the same way.
            if (-1 == minusOne) return null;
            return strItem.Substring(0, minusOne);
        }

        public static String KeepAfter(String strItem, String strKeepAfter)
        {
            int minusOne = strItem.IndexOf(strKeepAfter);
            if (-1 == minusOne) return null;
            return strItem.Substring(minusOne + strKeepAfter.Length);
        }

        public static String KeepAfterLast(String strItem, String strKeepAfter)
        {
            if (null == strItem) return null;
            // Uses the last occurrence, so ("a/b/c", "/") gives "c".
            int minusOne = strItem.LastIndexOf(strKeepAfter);
            if (-1 == minusOne) return null;
            return strItem.Substring(minusOne + strKeepAfter.Length);
        }

        public static String Find(String strItem, string search, char delimeter)
        {
            if (null == strItem) return null;
            bool bFound = false;
            StringBuilder sb = new StringBuilder();
            // Starts after the last occurrence of search and collects up to the delimiter.
            // Find("x=1;y=2;", "=", ';') gives "2". Without a closing delimiter the result is
            // null.
            int minusOne = strItem.LastIndexOf(search);
            if (-1 == minusOne) return null;
            minusOne += search.Length;
            for (; minusOne < strItem.Length; ++minusOne)
            {
                char ch = strItem[minusOne];
                if (ch.Equals(delimeter))
                {
                    bFound = true;
                    break;
                }
                sb.Append(ch);
            }
            if (!bFound) return null;

            return sb.ToString();
        }

        public static String FindFirst(String strItem, string search, char delimeter)
        {
            if (null == strItem) return null;
            bool bFound = false;
            StringBuilder sb = new StringBuilder();
            // Same as Find but from the first occurrence, so the example above gives "1".
            int minusOne = strItem.IndexOf(search);
            if (-1 == minusOne) return null;
            minusOne += search.Length;
            for (; minusOne < strItem.Length; ++minusOne)
            {
                char ch = strItem[minusOne];
                if (ch.Equals(delimeter))
                {
                    bFound = true;
                    break;
                }
                sb.Append(ch);
            }
            if (!bFound) return null;

            return sb.ToString();
        }

        public static String AddQuotes(String item)
        {
            return "\"" + item + "\"";
        }

        public static long DateToLong(DateTime date)
        {
            int year = date.Year;
            int month = date.Month;
            int day = date.Day;
            // Packs the date as year*10000 + month*100 + day, so year 1, month 3, day 7 becomes
            // 10307.
            return ((long)(year * 10000)) + ((long)(month * 100)) + ((long)(day));
        }

        public static DateTime LongToDate(long longDate)
        {
            // Unpacks the yyyymmdd layout from DateToLong: 10307 gives year 1, month 3, day 7. An
            // invalid month or day makes the DateTime constructor throw.
            int year = (int)longDate / 10000;
            int month = (int)(longDate / 100) - (year * 100);
            int day = (int)(longDate - (((long)((int)longDate / 100)) * 100));
            return new DateTime(year, month, day);
        }

        // Text.
        public static string DayOfWeekToString(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return "Monday";
                case DayOfWeek.Tuesday:
                    return "Tuesday";
                case DayOfWeek.Wednesday:
                    return "Wednesday";
                case DayOfWeek.Thursday:
                    return "Thursday";
                case DayOfWeek.Friday:
                    return "Friday";
                case DayOfWeek.Saturday:
                    return "Saturday";
                case DayOfWeek.Sunday:
                    return "Sunday";
                default:
                    // Reached only for values outside the DayOfWeek members.
                    return "";
            }
        }

        // Dates
        public static String DateTimeToStringMMMM(DateTime dateTime)
        {
            // Every date formatter below returns "" for the epoch value, so an unset default
            // DateTime prints blank.
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("MMMM");
        }

        // Dates
        public static String DateTimeToStringMMM(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("MMM");
        }

        // Dates
        public static String DateTimeToStringHHMMSS(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("HH:mm:ss");
        }

        // Dates
        public static String DateTimeToStringMMSDDSYYYY(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            // A '/' in a custom format is the current culture's date separator, not necessarily a
            // slash.
            return dateTime.ToString("MM/dd/yyyy");
        }

        // Dates
        public static String DateTimeToStringMMSDDSYYYYHHMMSS(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            // hh is the 12-hour clock and no tt designator is added, so 1 AM and 1 PM print alike;
            // the same holds for the yyyy-MM-dd hh:mm:ss format.
            return dateTime.ToString("MM/dd/yyyy hh:mm:ss");
        }

        // Dates
        public static String DateTimeToStringMMHDDHYYYY(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("MM-dd-yyyy");
        }

        // Dates
        public static String DateTimeToStringYYYYHMMHDD(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("yyyy-MM-dd");
        }

        // Dates
        public static String DateTimeToStringYYYYHMMHDDHHMMSS(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("yyyy-MM-dd hh:mm:ss");
        }

        // Dates
        public static String DateTimeToStringYYYYHMMHDDHHMMSSTT(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            // tt appends the culture's AM/PM designator to the 12-hour time.
            return dateTime.ToString("yyyy-MM-dd hh:mm:ss tt");
        }

        // Dates
        public static String DateTimeToStringYYYYMMDDMMSSTT(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("yyyyMMddhhmmsstt");
        }

        // Dates
        public static String DateTimeToStringYYYYMMDD(DateTime dateTime)
        {
            if (IsEpoch(dateTime)) return "";
            return dateTime.ToString("yyyyMMdd");
        }

        public static String AsteriskForString(String str)
        {
            StringBuilder sb = new StringBuilder();
            // Produces one asterisk per character, masking the text while keeping its length.
            for (int i = str.Length, j = 0; j < i; ++j) sb.Append("*");
            return sb.ToString();
        }

        public static String FormatNumber(Double number)
        {
            StringBuilder sb = new StringBuilder();
            // double.Equals treats NaN as equal to NaN, unlike ==, so this test does detect NaN.
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format("{0:0.000}", number));
            return sb.ToString();
        }

        public static String FormatNumber(Double number, int places, bool commas = false)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder sbFormat = new StringBuilder();
            // Builds a format such as "{0:0,0.00}" for 2 places with commas, so 1234.5 gives
            // "1,234.50" under a culture with comma grouping. Values under 1000 skip the grouping
            // pattern.
            if (commas && (Math.Abs(number) >= 1000))
                sbFormat.Append("{0:0,0.");
            else sbFormat.Append("{0:0.");
            for (int i = 0; i < places; ++i) sbFormat.Append("0");
            sbFormat.Append("}");
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format(sbFormat.ToString(), number));
            return sb.ToString();
        }

        public static String FormatCurrency(Double number)
        {
            StringBuilder sb = new StringBuilder();
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format("{0:C}", number));
            return sb.ToString();
        }

        public static string FormatPrice(double price)
        {
            // Prices always show three decimals.
            return Utility.FormatCurrency(price, 3);
        }

        public static String FormatCurrency(Double number, int decimals)
        {
            StringBuilder sb = new StringBuilder();
            string format = "{0:C" + decimals + "}";
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format(format, number));
            return sb.ToString();
        }

        public static String FormatPercent(Double number)
        {
            StringBuilder sb = new StringBuilder();
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format("{0:P}", number));
            return sb.ToString();
        }

        public static String FormatPercent(Double number, int places)
        {
            StringBuilder sb = new StringBuilder();
            string format = "{0:P" + places + "}";
            if (double.NaN.Equals(number)) sb.Append("N/A");
            else sb.Append(string.Format(format, number));
            return sb.ToString();
        }

        public static String ConformDate(String strDate)
        {
            // Keeps the first three space-separated tokens; consecutive spaces produce empty
            // tokens, which count toward the three.
            String[] astr = strDate.Split(new char[] { ' ' });
            if (astr.Length < 3) return strDate;
            return astr[0] + " " + astr[1] + " " + astr[2];

        }

        public static DateTime ParseDate(String strDate)
        {
            CultureInfo ci = new CultureInfo("en-US");
            // The custom formats are merged with every en-US date/time pattern, and Union removes
            // duplicates.
            String[] formats = new String[] { "yy-MM-dd", "yyyy-MM-dd hh:mm:ss tt", "dddd, MMMM dd", "MMM dd yyyy", "yyyy-MM", "ddd, MMM. d", "ddd, MMM. dd",
                "yyyy/MM/dd", "M-d-yyyy", "dd-MM-yyyy", "MM-dd-yyyy", "M.d.yyyy", "dd.MM.yyyy", "MM.dd.yyyy", "yyyyMMdd" }
            .Union(ci.DateTimeFormat.GetAllDateTimePatterns())
            .ToArray();
            strDate = strDate.Trim();
            // ParseExact tries each format in turn; text matching none throws FormatException to
            // the caller.
            DateTime dt = DateTime.ParseExact(strDate, formats, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.AssumeLocal);
            return dt;
        }

        public static double ParsePercent(String strPercent)
        {
            if (null == strPercent) return double.NaN;
            strPercent = strPercent.Replace("%", null);
            try
            {
                // "12.5%" becomes 0.125. double.Parse uses the current culture, and any parse
                // failure returns NaN.
                return double.Parse(strPercent) / 100.00;
            }
            catch (Exception )
            {
                return double.NaN;
            }
        }

        public static double ParseCurrency(String strNumber)
        {
            if (null == strNumber) return double.NaN;
            // The dashes placeholder constant means no value.
            if (Constants.CONST_DASHES.Equals(strNumber)) return double.NaN;
            strNumber = strNumber.Replace("$", null);
            strNumber = strNumber.Replace(",", null);
            // Accounting-style parentheses mark a negative, so "$(1,234.50)" becomes "-1234.50"
            // and parses to -1234.5.
            strNumber = strNumber.Replace("(", "-");
            strNumber = strNumber.Replace(")", null);
            if (strNumber.Equals("")) return double.NaN;
            try
            {
                return double.Parse(strNumber);
            }
            catch (Exception )
            {
                return double.NaN;
            }
        }

        public static String FormatCurrencyWithQuotes(double number)
        {
            // Quotes the result, since a formatted amount such as "$1,234.00" can contain commas.
            return AddQuotes(FormatCurrency(number));
        }

        public static String FormatDates(DateTime d1, DateTime d2)
        {
            StringBuilder sb = new StringBuilder();
            // Joins two dates with a hyphen; an epoch date contributes an empty side.
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(d1)).Append("-");
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(d2));
            return sb.ToString();
        }

        public static String TrimToSpace(String strString)
        {
            if (null == strString) return strString;
            StringBuilder ret = new StringBuilder();
            for (int i = 0; i < strString.Length; ++i)
            {
                char ch = strString[i];
                // Keeps only the text before the first space.
                if (' '.Equals(ch)) break;
                ret.Append(ch);
            }

            return ret.ToString();
        }


        public static String BooleanToYesNoString(bool booleanValue)
        {
            return (booleanValue ? "Yes" : "No");
        }

        public static bool IsEpoch(DateTime dateTime)
        {
            // epoch is midnight January 1 of year 1, the same instant as default(DateTime), so an
            // unassigned date counts as epoch.
            return dateTime.Equals(epoch);
        }

        public static DateTime Epoch
        {
            get { return epoch; }
        }

        public static TimeSpan OneDay
        {
            get { return oneDay; }
        }

        public static String ListToString(List<String> list, char separator = ',')
        {
            StringBuilder sb = new StringBuilder();
            // A null or empty list returns null, not "".
            if (null == list || 0 == list.Count)
                return null;
            for (int i = 0; i < list.Count; ++i)
            {
                sb.Append(list[i]);
                if (i < list.Count - 1)
                    sb.Append(separator);
            }
            return sb.ToString();
        }

        public static List<String> ToList(string items, char separator = ',')
        {
            List<String> list = (items.Split(separator)).ToList();
            // Empty entries are removed before trimming, so a whitespace-only entry trims to ""
            // and stays in the list.
            list = list.Cast<String>().Where(str => !String.IsNullOrEmpty(str)).Select(str => str.Trim()).ToList(); // Remove blank entries.
            return list;
        }

        public static string FromList(List<String> items, string postFix = ",")
        {
            StringBuilder strFormat = new StringBuilder();
            // Unlike ListToString, an empty list yields "".
            for (int i = 0; i < items.Count; ++i)
            {
                strFormat.Append(items[i]);
                if (i < items.Count - 1) strFormat.Append(postFix);
            }
            return strFormat.ToString();
        }

        public static byte[] Compress(String strString)
        {
            MemoryStream inStream = null;
            GZipStream gzStream = null;
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(strString);
                inStream = new MemoryStream();
                // leaveOpen is true so that closing the GZip stream, which writes the final block
                // and footer, leaves the memory stream readable for ToArray.
                gzStream = new GZipStream(inStream, CompressionMode.Compress, true);
                gzStream.Write(bytes, 0, bytes.Length);
                gzStream.Close();
                // Set to null after an explicit close so the finally block does not close it a
                // second time.
                gzStream = null;
                byte[] retBytes = inStream.ToArray();
                inStream.Close();
                inStream = null;
                return retBytes;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (null != gzStream)
                {
                    gzStream.Close();
                    gzStream = null;
                }
                if (null != inStream)
                {
                    inStream.Close();
                    inStream = null;
                }
            }
        }

        public static String Decompress(byte[] compressedBytes)
        {
            // A null array throws here, before the try, so that case reaches the caller instead of
            // returning null.
            MemoryStream inStream = new MemoryStream(compressedBytes);
            GZipStream gzStream = new GZipStream(inStream, CompressionMode.Decompress, true);
            MemoryStream outStream = new MemoryStream();
            try
            {
                // copy the data in buffer to the result
                byte[] writeData = new byte[4096];
                while (true)
                {
                    // Reads 4096-byte chunks until Read returns 0 at the end of the compressed
                    // data. Data that is not valid GZip throws inside the try, and the method
                    // returns null.
                    int size = gzStream.Read(writeData, 0, writeData.Length);
                    if (size > 0)
                        outStream.Write(writeData, 0, size);
                    else
                    {
                        break;
                    }
                }
                gzStream.Close();
                inStream.Close();
                String str = Encoding.UTF8.GetString(outStream.ToArray());
                outStream.Close();
                outStream = null;
                inStream = null;
                gzStream = null;
                return str;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (null != outStream)
                {
                    outStream.Close();
                    outStream = null;
                }
                if (null != gzStream)
                {
                    gzStream.Close();
                    gzStream = null;
                }
                if (null != inStream)
                {
                    inStream.Close();
                    inStream = null;
                }
            }
        }

        public static void LaunchBrowserSearch(string searchTerm)
        {
            // The search term is percent-escaped and a trailing "/" is appended before the URL is
            // handed to the shell.
            Process.Start("https://www.google.com/search?q=" + Uri.EscapeDataString(searchTerm) + "/");
        }

        public static bool IsZeroOrNaN(double value)
        {
            // True for NaN or exactly zero, including negative zero, since -0.0 == 0.
            if (IsNaN(value)) return true;
            if (IsZero(value)) return true;
            return false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        private static bool IsZero(double value)
        {
            if (0 == value) return true;
            return false;
        }

        private static bool IsNaN(double value)
        {
            return double.IsNaN(value);
        }

        public static bool DeleteFile(String pathFileName)
        {
            // Returns false both for a missing file and for a failed deletion, so callers cannot
            // tell the two apart.
            if (!File.Exists(pathFileName)) return false;
            try
            {
                File.Delete(pathFileName);
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }

        public static bool CopyFile(String pathSrcFileName, String pathDstFileName)
        {
            if (!File.Exists(pathSrcFileName)) return false;
            try
            {
                // File.Copy without overwrite throws when the destination exists, so that case
                // returns false.
                File.Copy(pathSrcFileName, pathDstFileName);
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }

        private static DateTime GetRunDate(String strPathFileName)
        {
            // Today's date is the fallback returned if anything below fails before a stored date
            // is read.
            DateTime dt = DateTime.Now.Date;
            DateGenerator dg = new DateGenerator();
            StreamWriter sr = null;
            StreamReader sw = null;
            try
            {
                // A missing file is created holding today's date as MM-dd-yyyy, a form that
                // ParseDate accepts on the next call.
                if (!File.Exists(strPathFileName))
                {
                    sr = File.CreateText(strPathFileName);
                    sr.WriteLine(Utility.DateTimeToStringMMHDDHYYYY(dt));
                    sr.Flush();
                    sr.Close();
                    sr = null;
                    return dt;
                }
                sw = File.OpenText(strPathFileName);
                String strReadLine = sw.ReadLine();
                sw.Close();
                sw = null;
                dt = Utility.ParseDate(strReadLine);
                // A stored date more than 5 days old by DaysBetweenActual is replaced with today's
                // date and the file is rewritten.
                if (dg.DaysBetweenActual(dt, DateTime.Now) > 5)
                {
                    File.Delete(strPathFileName);
                    dt = DateTime.Now.Date;
                    sr = File.CreateText(strPathFileName);
                    sr.WriteLine(Utility.DateTimeToStringMMHDDHYYYY(dt));
                    sr.Flush();
                    sr.Close();
                    sr = null;
                    return dt;
                }
                return dt;
            }
            catch (Exception e)
            {
                // Errors are logged and the current dt is returned: today's date if parsing
                // failed, or the parsed date if a later step failed.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetRunDate:{0}", e.ToString()));
                return dt;
            }
            finally
            {
                // Closes a writer or reader left open when an exception interrupted the normal
                // path.
                if (null != sr)
                    sr.Close();
                if (null != sw)
                    sw.Close();
            }
        }
    }
}
