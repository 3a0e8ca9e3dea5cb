/*
 * Holds dividend histories keyed by year and tracks the smallest and largest key added. While
 * empty, MinYear is int.MaxValue and MaxYear is int.MinValue.
 */
using MarketData.MarketDataModel;
using System.Collections.Generic;

namespace MarketData.Cache
{
    public class DividendHistoryByDixExYear : Dictionary<int, DividendHistory>
    {
        private int maxYear = int.MinValue;
        private int minYear = int.MaxValue;

        public DividendHistoryByDixExYear()
        { 
        }

        /// <summary>
        /// This hides the base Add, so adds made through a Dictionary reference or the indexer skip
        /// the year tracking.
        /// </summary>
        public new void Add(int key, DividendHistory dividendHistory)
        {
            base.Add(key, dividendHistory);

            if(key > maxYear) maxYear = key;
            if(key < minYear) minYear = key;
        }

        public int MaxYear { get{ return maxYear; } }
        public int MinYear { get{ return minYear; } }
    }
}
