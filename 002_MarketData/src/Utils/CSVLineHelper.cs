/*
 * Splits one comma-separated line into field strings in a single pass, with the two field readers
 * advancing the shared index by reference. A field opening with a double quote runs to the next
 * quote, and any other field runs to the next comma. Any exception, a null line included, is
 * logged and yields null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MarketData.Utils
{
  public class CSVLineHelper
    {
        public CSVLineHelper()
        {
        }

        public static string[] ParseLine(string strLine)
        {
            try
            {
                List<string> items = new List<string>();
                int lineLengthMax = strLine.Length;
                for (int i = 0; i < lineLengthMax; i++)
                {
                    char charToAnalyze = strLine[i];
                    if (charToAnalyze == '\"')
                    {
                        // Comes back with i on the comma after the closing quote, and the loop's
                        // i++ then skips that comma.
                        items.Add(GetQuotedItem(strLine, ref i, lineLengthMax));
                    }
                    else
                    {
                        items.Add(GetItem(strLine, ref i, lineLengthMax));
                    }
                }
                return items.ToArray();

            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Commas inside quotes are dropped, so "a,b",c gives ab and c. An unclosed quote reads
        /// past the end and fails the whole line.
        /// </summary>
        private static string GetQuotedItem(string strLine, ref int index, int length)
        {
            StringBuilder item = new StringBuilder();
            char ch = '\0';
            while ((index < length))
            {
                ch = strLine[++index];
                if (ch == '\"')
                {
                    index++;
                    break;
                }
                else if (ch != ',')
                {
                    item.Append(ch);
                }
            }
            return item.ToString();
        }
        private static string GetItem(string strLine, ref int index, int length)
        {
            StringBuilder item = new StringBuilder();
            char ch = '\0';
            while ((ch != ',' && index < length))
            {
                ch = strLine[index++];
                if (ch != ',')
                {
                    item.Append(ch);
                }
            }
            // Backs onto the comma so the caller's i++ starts the next field. The line a,,b yields
            // a, an empty field and b, while a trailing comma adds no field.
            index--;
            return item.ToString();
        }
    }
}
