using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Sorts prices newest first.
    /// </summary>
    public class PriceComparerDesc : IComparer<Price>
    {
        public int Compare(Price p1, Price p2)
        {
            return p2.Date.CompareTo(p1.Date);
        }
    }
}
