/*
 * Names the kinds of data feed for which a statistic is recorded and converts between those kinds
 * and their display names. A FeedStatistic row holds a feed name, a record count and a date, and
 * FeedStatistics is a list of such rows. The enum, GetFeedStatisticTypes, TypeToString and
 * FromString all carry the same twenty-two names in the same order, so adding or renaming a kind
 * means changing all four together. INVALID is the fallback for anything that matches none of
 * them.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Adds nothing to List&lt;FeedStatistic&gt; beyond the copying constructor.
    /// </summary>
    public class FeedStatistics : List<FeedStatistic>
    {
        public FeedStatistics() { }
        /// <summary>
        /// Adds the references from the given list in order, so both lists point at the same
        /// FeedStatistic objects. A null list throws as soon as the loop starts.
        /// </summary>
        public FeedStatistics(List<FeedStatistic> feedStatistics)
        {
            foreach (FeedStatistic feedStatistic in feedStatistics)
                this.Add(feedStatistic);
        }
    }

    public class FeedStatistic
    {
        /// <summary>
        /// INVALID is declared last and has no entry in the list GetFeedStatisticTypes returns. It
        /// only comes back from FromString when nothing matches.
        /// </summary>
        public enum FeedStatisticType
        {
            ZACKS_RANK,
            VALUATIONS,
            YIELD_CURVE,
            SPLITS,
            SECURITY_MASTER,
            SEC_FILINGS,
            PRICES,
            OPTIONS,
            INSIDER_TRANSACTIONS,
            FUNDAMENTALS,
            INCOME_STATEMENT,
            CASHFLOW_STATEMENT,
            BALANCE_SHEET,
            HISTORICAL,
            HEADLINES,
            ETF_HOLDINGS,
            ECONOMIC_INDICATORS,
            EARNINGS_ANNOUNCEMENTS,
            DIVIDEND_HISTORY,
            CURRENCY_CONVERSION,
            ANALYST_RATINGS,
            ANALYST_PRICE_TARGET,
            INVALID
        }


        public FeedStatistic() { }

        /// <summary>
        /// Feed is a free string, and no link to FeedStatisticType is enforced here. FromString can
        /// map it only when it holds one of the display names exactly.
        /// </summary>
        public string Feed { get; set; }
        public int Records { get; set; }
        public DateTime Date { get; set; }


        /// <summary>
        /// Builds a new list on each call, so callers may change it freely. The order matches the
        /// enum declaration, which puts each display name at the index equal to its enum value. For
        /// example, "Splits" is at index 3 and SPLITS has value 3, while INVALID (value 22) has no
        /// entry.
        /// </summary>
        public static List<string> GetFeedStatisticTypes()
        {
            List<string> feedStatisticTypes = new List<string>();
            feedStatisticTypes.Add("Zacks Rank");
            feedStatisticTypes.Add("Valuations");
            feedStatisticTypes.Add("Yield Curve");
            feedStatisticTypes.Add("Splits");
            feedStatisticTypes.Add("Security Master");
            feedStatisticTypes.Add("SEC Filings");
            feedStatisticTypes.Add("Prices"); 
            feedStatisticTypes.Add("Options");
            feedStatisticTypes.Add("Insider Transactions");
            feedStatisticTypes.Add("Fundamentals");
            feedStatisticTypes.Add("Income Statement");
            feedStatisticTypes.Add("Cashflow Statement");
            feedStatisticTypes.Add("Balance Sheet");
            feedStatisticTypes.Add("Historical");
            feedStatisticTypes.Add("Headlines");
            feedStatisticTypes.Add("ETF Holdings");
            feedStatisticTypes.Add("Economic Indicators");
            feedStatisticTypes.Add("Earnings Announcements");
            feedStatisticTypes.Add("Dividend History");
            feedStatisticTypes.Add("Currency Conversion");
            feedStatisticTypes.Add("Analyst Ratings");
            feedStatisticTypes.Add("Analyst Price Target");
            return feedStatisticTypes;
        }

        /// <summary>
        /// Walks the cases in enum order and returns the first match. The final else turns INVALID,
        /// and any value cast from an integer outside the declared members, into "Invalid".
        /// FromString does not list that text but still maps it back to INVALID through its own
        /// fallback.
        /// </summary>
        public static string TypeToString(FeedStatisticType feedStatisticType)
        {
            // Each returned text must stay identical to the matching entry in
            // GetFeedStatisticTypes and to the matching test in FromString; otherwise a name
            // produced here no longer parses back to the same member.
            if (feedStatisticType.Equals(FeedStatisticType.ZACKS_RANK))
                return "Zacks Rank";
            else if (feedStatisticType.Equals(FeedStatisticType.VALUATIONS))
                return "Valuations";
            else if (feedStatisticType.Equals(FeedStatisticType.YIELD_CURVE))
                return "Yield Curve";
            else if (feedStatisticType.Equals(FeedStatisticType.SPLITS))
                return "Splits";
            else if (feedStatisticType.Equals(FeedStatisticType.SECURITY_MASTER))
                return "Security Master";
            else if (feedStatisticType.Equals(FeedStatisticType.SEC_FILINGS))
                return "SEC Filings";
            else if (feedStatisticType.Equals(FeedStatisticType.PRICES))
                return "Prices";
            else if (feedStatisticType.Equals(FeedStatisticType.OPTIONS))
                return "Options";
            else if (feedStatisticType.Equals(FeedStatisticType.INSIDER_TRANSACTIONS))
                return "Insider Transactions";
            else if (feedStatisticType.Equals(FeedStatisticType.FUNDAMENTALS))
                return "Fundamentals";
            else if (feedStatisticType.Equals(FeedStatisticType.INCOME_STATEMENT))
                return "Income Statement";
            else if (feedStatisticType.Equals(FeedStatisticType.CASHFLOW_STATEMENT))
                return "Cashflow Statement";
            else if (feedStatisticType.Equals(FeedStatisticType.BALANCE_SHEET))
                return "Balance Sheet";
            else if (feedStatisticType.Equals(FeedStatisticType.HISTORICAL))
                return "Historical";
            else if (feedStatisticType.Equals(FeedStatisticType.HEADLINES))
                return "Headlines";
            else if (feedStatisticType.Equals(FeedStatisticType.ETF_HOLDINGS))
                return "ETF Holdings";
            else if (feedStatisticType.Equals(FeedStatisticType.ECONOMIC_INDICATORS))
                return "Economic Indicators";
            else if (feedStatisticType.Equals(FeedStatisticType.EARNINGS_ANNOUNCEMENTS))
                return "Earnings Announcements";
            else if (feedStatisticType.Equals(FeedStatisticType.DIVIDEND_HISTORY))
                return "Dividend History";
            else if (feedStatisticType.Equals(FeedStatisticType.CURRENCY_CONVERSION))
                return "Currency Conversion";
            else if (feedStatisticType.Equals(FeedStatisticType.ANALYST_RATINGS))
                return "Analyst Ratings";
            else if (feedStatisticType.Equals(FeedStatisticType.ANALYST_PRICE_TARGET))
                return "Analyst Price Target";
            else 
                return "Invalid";
        }

        /// <summary>
        /// Reverses TypeToString. The match is exact and case-sensitive, so "splits", or "Splits"
        /// with a stray space, falls through to INVALID. The argument must not be null, because
        /// Equals is called on it.
        /// </summary>
        public static FeedStatisticType FromString( string strFeedStatisticType )
        {
            // The tests run in the same order as the enum. Because the twenty-two names are
            // distinct, at most one branch can match, so the order does not change the result.
            if (strFeedStatisticType.Equals("Zacks Rank"))
                return FeedStatisticType.ZACKS_RANK;
            else if (strFeedStatisticType.Equals("Valuations"))
                return FeedStatisticType.VALUATIONS;
            else if (strFeedStatisticType.Equals("Yield Curve"))
                return FeedStatisticType.YIELD_CURVE;
            else if (strFeedStatisticType.Equals("Splits"))
                return FeedStatisticType.SPLITS;
            else if (strFeedStatisticType.Equals("Security Master"))
                return FeedStatisticType.SECURITY_MASTER;
            else if (strFeedStatisticType.Equals("SEC Filings"))
                return FeedStatisticType.SEC_FILINGS;
            else if (strFeedStatisticType.Equals("Prices"))
                return FeedStatisticType.PRICES;
            else if (strFeedStatisticType.Equals("Options"))
                return FeedStatisticType.OPTIONS;
            else if (strFeedStatisticType.Equals("Insider Transactions"))
                return FeedStatisticType.INSIDER_TRANSACTIONS;
            else if (strFeedStatisticType.Equals("Fundamentals"))
                return FeedStatisticType.FUNDAMENTALS;
            else if (strFeedStatisticType.Equals("Income Statement"))
                return FeedStatisticType.INCOME_STATEMENT;
            else if (strFeedStatisticType.Equals("Cashflow Statement"))
                return FeedStatisticType.CASHFLOW_STATEMENT;
            else if (strFeedStatisticType.Equals("Balance Sheet"))
                return FeedStatisticType.BALANCE_SHEET;
            else if (strFeedStatisticType.Equals("Historical"))
                return FeedStatisticType.HISTORICAL;
            else if (strFeedStatisticType.Equals("Headlines"))
                return FeedStatisticType.HEADLINES;
            else if (strFeedStatisticType.Equals("ETF Holdings"))
                return FeedStatisticType.ETF_HOLDINGS;
            else if (strFeedStatisticType.Equals("Economic Indicators"))
                return FeedStatisticType.ECONOMIC_INDICATORS;
            else if (strFeedStatisticType.Equals("Earnings Announcements"))
                return FeedStatisticType.EARNINGS_ANNOUNCEMENTS;
            else if (strFeedStatisticType.Equals("Dividend History"))
                return FeedStatisticType.DIVIDEND_HISTORY;
            else if (strFeedStatisticType.Equals("Currency Conversion"))
                return FeedStatisticType.CURRENCY_CONVERSION;
            else if (strFeedStatisticType.Equals("Analyst Ratings"))
                return FeedStatisticType.ANALYST_RATINGS;
            else if (strFeedStatisticType.Equals("Analyst Price Target"))
                return FeedStatisticType.ANALYST_PRICE_TARGET;
            else 
                return FeedStatisticType.INVALID;
        }
    }
}
