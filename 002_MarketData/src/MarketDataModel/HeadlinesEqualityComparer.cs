/*
 * Treats two headlines as equal when both their Date and Entry match exactly.
 */
using MarketData.Utils;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class HeadlinesEqualityComparer : IEqualityComparer<Headline>
    {
        /// <summary>
        /// A null headline or a null Entry on either side is never equal, even when both sides are
        /// null.
        /// </summary>
        public bool Equals(Headline x, Headline y)
        {
            if (null == x || null == y
                || null == x.Entry || null == y.Entry) return false;

            if (x.Date.Equals(y.Date) && x.Entry.Equals(y.Entry))
                return true;
            return false;
        }
        /// <summary>
        /// Equal headlines share a date and so a short date string, so they always hash alike.
        /// </summary>
        public int GetHashCode(Headline headline)
        {
            return (headline.Date.ToShortDateString() + headline.Entry).GetHashCode();
        }
    }
}
