using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace MarketData.CSVHelper
{
    public class StringParser
    {
        private StringParser()
        {
        }

        /// <summary>
        /// Fields may be quoted, with "" inside quotes. The outer quotes are stripped, but doubled
        /// quotes are kept as they are. The line is split on the delim character.
        /// An empty line still yields one empty field.
        /// </summary>
        public static string[] ParseDelimitedString(string arguments, char delim = ',')
        {
            var d = "\\u" + ((int)delim).ToString("X4");
            var regex = new Regex("(?<=^|" + d + ")(\"(?:[^\"]|\"\")*\"|[^" + d + "]*)");
            var args = new List<string>();
            foreach (Match m in regex.Matches(arguments))
            {
                var s = m.Value;
                if (s != null && s.StartsWith("\"") && s.EndsWith("\""))
                {
                    s = s.Substring(1, s.Length - 2);
                }
                args.Add(s);
            }

            return args.ToArray();
        }
    }
}
