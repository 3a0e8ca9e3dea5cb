/*
 * Shared display strings for all, dashes, question and not-available, plus the earliest pricing
 * date and the comma and double-quote characters.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class Constants
    {
        public static readonly string CONST_ALL = "{All}";
        public static readonly string CONST_DASHES = "---";
        public static readonly string CONST_QUESTION = "???";
        public static readonly string NA = "N.A.";
        public static readonly DateTime MIN_PRICING_DATE = DateTime.Parse("01-01-2009");
        public const char CH_COMMA = ',';
        public const char CH_DOUBLEQUOTE = '"';

    }
}
