using MarketData.DataAccess;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Cache
{
    /// <summary>
    /// Singleton cache of dividend history keyed by symbol, then by ex-dividend year. A year with
    /// no dividends is stored as an empty entry so later lookups skip the database.
    /// </summary>
    public class DividendHistoryCache
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static DividendHistoryCache instance;

        /// <summary>
        /// Cache for dividend history
        /// </summary>
        private Dictionary<string, DividendHistoryByDixExYear> dividendHistoryCache = new Dictionary<string, DividendHistoryByDixExYear>();

        /// <summary>
        /// Lock object
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Default Constructor
        /// </summary>
        private DividendHistoryCache()
        { }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            lock (thisLock)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"[DividendHistoryCache:Dispose]Joined...");
                instance = null;
            }
        }

        /// <summary>
        /// Creates or fetches the singleton instance
        /// </summary>
        public static DividendHistoryCache GetInstance()
        {
            // The class lock is used here and in every cache method. thisLock only guards Dispose,
            // so it does not serialize against them.
            lock (typeof(DividendHistoryCache))
            {
                if (instance == null)
                    instance = new DividendHistoryCache();

                return instance;
            }
        }

        /// <summary>
        /// Clean the cache
        /// </summary>
        public void ClearCache()
        {
            lock (typeof(DividendHistoryCache))
            {
                dividendHistoryCache.Clear();
            }
        }

        /// <summary>
        /// Add a new dividend history (may have more than one symbol) to the cache
        /// </summary>
        /// <param name="dividendHistory"></param>
        public void Add(DividendHistory dividendHistory)
        {
            lock (typeof(DividendHistoryCache))
            {
                // Splits a mixed batch into symbol and year buckets. For example, two symbols
                // across three years gives six calls to Add.
                int[] uniqueYears = dividendHistory.Select(x => x.DivExDate.Year).Distinct().ToArray();
                string[] uniqueSymbols = dividendHistory.Select(x => x.Symbol).Distinct().ToArray();

                foreach (string symbol in uniqueSymbols)
                {
                    foreach (int divExYear in uniqueYears)
                    {
                        // A symbol and year pair with no rows still gets an empty history entry,
                        // which marks that year as known.
                        DividendHistory dhits = new DividendHistory(dividendHistory.Where(x => x.DivExDate.Year.Equals(divExYear) && x.Symbol.Equals(symbol)).ToList());
                        Add(symbol, divExYear, dhits);
                    }
                }
            }
        }

        /// <summary>
        /// Add a new dividend history to the cache
        /// </summary>
        /// <param name="dividendHistory"></param>
        private void Add(string symbol, int divExYear, DividendHistory dividendHistory)
        {
            lock (typeof(DividendHistoryCache))
            {
                // The first entry for a symbol or year wins. Later adds for the same key are
                // dropped and never merge or replace it.
                if (!dividendHistoryCache.ContainsKey(symbol))
                {
                    DividendHistoryByDixExYear dikeyResult = new DividendHistoryByDixExYear();
                    dikeyResult.Add(divExYear, dividendHistory);
                    dividendHistoryCache.Add(symbol, dikeyResult);
                }
                else
                {
                    DividendHistoryByDixExYear dikeyResults = dividendHistoryCache[symbol];
                    if (!dikeyResults.ContainsKey(divExYear))
                    {
                        dikeyResults.Add(divExYear, dividendHistory);
                    }
                }
            }
        }

        /// <summary>
        /// Get the dividend histories
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="divExYears"></param>
        /// <returns></returns>
        public DividendHistory GetDividendHistory(string symbol, int[] divExYears)
        {
            DividendHistory dividendHistory = new DividendHistory();
            // Years already in the cache come from memory, and missing years go to the database
            // one year at a time. The results are appended in the order the years were given.
            foreach (int divExYear in divExYears)
            {
                //If not in cache, get from the database and add it to cache
                if (!GetInstance().ContainsDividendHistory(symbol, divExYear))
                {
                    DividendHistory dhs = DividendHistoryDA.GetDividendHistory(symbol, new int[] { divExYear });
                    // An empty result is cached under this symbol and year so the next request
                    // does not hit the database again.
                    if (dhs.Count == 0)
                        GetInstance().Add(symbol, divExYear, dhs); //no divdend history
                    else
                        GetInstance().Add(dhs);

                    dividendHistory.AddRange(dhs);
                }
                else
                {
                    dividendHistory.AddRange(GetInstance().GetDividendHistory(symbol, divExYear));
                }
            }

            return dividendHistory;
        }

        /// <summary>
        /// Get dividend history
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="divExYear"></param>
        /// <returns></returns>
        private DividendHistory GetDividendHistory(string symbol, int divExYear)
        {
            // Returns null rather than an empty history when the symbol or year was never loaded.
            lock (typeof(DividendHistoryCache))
            {
                if (!dividendHistoryCache.ContainsKey(symbol))
                    return null;

                DividendHistoryByDixExYear dikeyResult = dividendHistoryCache[symbol];
                if (!dikeyResult.ContainsKey(divExYear))
                    return null;

                return dikeyResult[divExYear];
            }
        }

        /// <summary>
        /// Checks to see if the key exists already
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="divExYear"></param>
        /// <returns></returns>
        public bool ContainsDividendHistory(string symbol, int divExYear)
        {
            lock (typeof(DividendHistoryCache))
            {
                if (!dividendHistoryCache.ContainsKey(symbol))
                    return false;

                DividendHistoryByDixExYear dikeyResult = dividendHistoryCache[symbol];
                if (!dikeyResult.ContainsKey(divExYear))
                    return false;

                return true;
            }
        }

    }
}
