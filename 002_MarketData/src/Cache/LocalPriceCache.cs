using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MarketData.Cache
{
    /// <summary>
    /// A simple in-memory price price run at the local machine for prices downloaded for the remote website
    /// </summary>
    public class LocalPriceCache
    {
        /// <summary>
        /// Singleton
        /// </summary>
        static LocalPriceCache instance;

        /// <summary>
        /// Price dictionary
        /// </summary>
        Dictionary<string, PricesByDate> priceCache = new Dictionary<string,PricesByDate>();

        /// <summary>
        /// Worker thread for managing cache
        /// </summary>
        private Thread cacheMonitorThread = null;

        /// <summary>
        /// Run state for cache thread
        /// </summary>
        private volatile bool threadRun = true;

        /// <summary>
        /// Cache monitor cycle
        /// </summary>
        private int cacheCycle = (1000 * 60 * 5); //5 minutes

        /// <summary>
        /// Lock
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Private constructor
        /// </summary>
        private LocalPriceCache()
        {
            //Start the cache monitor thread
            cacheMonitorThread = new Thread(ThreadProc);
            cacheMonitorThread.Start();
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            lock (typeof(LocalPriceCache))
            {
                priceCache = new Dictionary<string, PricesByDate>();
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            lock (thisLock)
            {
                if ((instance == null) || (!threadRun))
                    return;

                //Stop the cache monitor thread
                threadRun = false;

                if (cacheMonitorThread != null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"[LocalPriceCache:Dispose]Thread state is '{ Utility.ThreadStateToString(cacheMonitorThread)}'.  Joining main thread...");
                    cacheMonitorThread.Join(5 * 1000);

                    cacheMonitorThread = null;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, "[LocalPriceCache:Dispose] End");

                instance = null;
            }
        }

        /// <summary>
        /// Creates or fetches the singleton instance
        /// </summary>
        public static LocalPriceCache GetInstance()
        {
            lock (typeof(LocalPriceCache))
            {
                if (instance == null)
                    instance = new LocalPriceCache();

                return instance;
            }
        }

        /// <summary>
        /// Refresh cache
        /// </summary>
        public void Refresh()
        {
            // Every method here locks on the type except Dispose and the monitor thread,
            // which use thisLock.
            lock (typeof(LocalPriceCache))
            {
                List<string> symbols = new List<string>(priceCache.Keys);
                foreach (string symbol in symbols)
                {
                    PricesByDate pricesByDate = priceCache[symbol];
                    DateTime latestDateInDatabase = PricingDA.GetLatestDate(symbol);
                    DateTime maxDate = pricesByDate.MaxDate;

                    //Are these the same date
                    if (!latestDateInDatabase.Date.Equals(maxDate.Date))
                    {
                        Prices assortedPrices = PricingDA.GetPrices(symbol, pricesByDate.MinDate);
                        if (assortedPrices == null)
                            continue;

                        priceCache.Remove(symbol);
                        // The whole PricesByDate is replaced, so references taken before the swap
                        // will not see the new data.
                        priceCache.Add(symbol, assortedPrices.GetPricesByDate()); //we've changed the min date...
                        continue;
                    }

                    Price price = PricingDA.GetPrice(symbol, maxDate);
                    if (price == null)
                        continue; //if there is no pricing, then there is nothing we can do...

                    pricesByDate.Remove(maxDate);
                    pricesByDate.Add(maxDate, price);
                }
            }
        }

        #region Cache Accessor/Mutator Methods

        /// <summary>
        /// Add pricing information to the cache based on the provided trades
        /// </summary>
        /// <param name="portfolioTrades"></param>
        public void Add(PortfolioTrades portfolioTrades)
        {
            lock (typeof(LocalPriceCache))
            {
                Profiler p = new Profiler();
                p.Start();

                List<string> symbols = portfolioTrades.Symbols;
                foreach (string symbol in symbols)
                {
                    DateTime minTradeDate = portfolioTrades.GetMinTradeDate(symbol);
                    // A new symbol is loaded from its earliest trade date. A known symbol is only
                    // extended backwards when a trade is older than the cached range.
                    if (!ContainsSymbol(symbol))
                    {
                        Prices prices = PricingDA.GetPrices(symbol, minTradeDate);
                        if (prices == null)
                            continue;

                        foreach (Price price in prices)
                            Add(price);

                        continue;
                    }
                    else
                    {
                        DateTime minCacheDate = GetMinCacheDate(symbol);
                        //Has the trade date happened before?  If so, add it.
                        if (minTradeDate < minCacheDate)
                        {
                            Prices prices = PricingDA.GetPrices(symbol, minCacheDate, minTradeDate);
                            if (prices == null)
                                continue;

                            foreach (Price price in prices)
                                Add(price);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add a whole set of prices
        /// </summary>
        /// <param name="prices"></param>
        public void Add(Prices prices)
        {
            foreach (Price price in prices)
            {
                Add(price);
            }
        }

        /// <summary>
        /// Adds a whole set of symbols based on a date with the price provided
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="pricingDate"></param>
        public void Add(List<string> symbols, DateTime pricingDate)
        {
            // Takes no outer lock, so other threads can interleave between the per-symbol checks
            // and adds.
            foreach (string symbol in symbols)
            {
                if (ContainsPrice(symbol, pricingDate))
                    continue; //ignore, already there

                Price price = PricingDA.GetPrice(symbol, pricingDate);
                if (price == null)
                    continue; //no price for that symbol on that day

                Add(price);
            }
        }

        /// <summary>
        /// Add a price to cache
        /// </summary>
        /// <param name="price"></param>
        public void Add(Price price)
        {
            lock (typeof(LocalPriceCache))
            {
                if (price == null)
                    return;    //ignore

                //Another thread may have put price in cache...
                if (ContainsPrice(price.Symbol, price.Date))
                    return;

                PricesByDate pricesByDate = null;
                if (!priceCache.ContainsKey(price.Symbol))
                {
                    pricesByDate = new PricesByDate();
                    pricesByDate.Add(price.Date, price);
                    priceCache.Add(price.Symbol, pricesByDate);

                    return;
                }

                pricesByDate = priceCache[price.Symbol];
                //Do not try to add if it's already there...
                if (pricesByDate.ContainsKey(price.Date))
                    return;

                pricesByDate.Add(price.Date, price);
            }
        }

        /// <summary>
        /// When you need to get the minimum price from cache
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public DateTime GetMinCacheDate(string symbol)
        {
            if (!ContainsSymbol(symbol))
                return Utility.Epoch;    //default to start of all known time

            PricesByDate pricesByDate = priceCache[symbol];
            return pricesByDate.MinDate;
        }

        /// <summary>
        /// Used to remove a date
        /// </summary>
        /// <param name="date"></param>
        public void RemoveDate(DateTime date)
        {
            lock (typeof(LocalPriceCache))
            {
                List<string> symbols = new List<string>(priceCache.Keys);
                foreach (string symbol in symbols)
                {
                    PricesByDate pricesByDate = priceCache[symbol];
                    if (pricesByDate.ContainsKey(date))
                        pricesByDate.Remove(date);
                }
            }
        }

        /// <summary>
        /// Price retrieval method
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public Price GetPrice(string symbol, DateTime date)
        {
            lock (typeof(LocalPriceCache))
            {
                if (!priceCache.ContainsKey(symbol))
                    return null;

                PricesByDate pricesByDate = priceCache[symbol];
                // Unlike GBPriceCache, dates are not normalized here. The exact DateTime,
                // including any time part, must match.
                if (!pricesByDate.ContainsKey(date))
                    return null;

                return pricesByDate[date];
            }
        }

        /// <summary>
        /// Checks to see if the key exists already
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool ContainsPrice(string symbol, DateTime date)
        {
            lock (typeof(LocalPriceCache))
            {
                if (!priceCache.ContainsKey(symbol))
                    return false;

                PricesByDate pricesByDate = priceCache[symbol];

                if (!pricesByDate.ContainsKey(date))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Check a whole set of symbols for prices by specific date
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool ContainsPrice(List<string> symbols, DateTime date)
        {
            lock (typeof(LocalPriceCache))
            {
                // An empty symbol list returns true.
                foreach (string symbol in symbols)
                    if (!ContainsPrice(symbol, date))
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Checks to see if a symbol is in cache
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public bool ContainsSymbol(string symbol)
        {
            lock (typeof(LocalPriceCache))
            {
                if (priceCache.ContainsKey(symbol))
                    return true;

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Fetch the count of the number of cached elements...
        /// </summary>
        /// <returns></returns>
        public long Count()
        {
            // Reads the dictionary under the type lock that the mutators use.
            lock (typeof(LocalPriceCache))
            {
                long count = 0;
                List<string> symbolList = priceCache.Keys.ToList();
                foreach (string symbol in symbolList)
                {
                    PricesByDate pricesByDate = priceCache[symbol];
                    count += pricesByDate.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Worker thread to manage cache
        /// </summary>
        private void ThreadProc()
        {
            int elapsed = 0;
            int sleepPeriod = 1000;
            long count=0;

            while (threadRun)
            {
                Thread.Sleep(sleepPeriod);

                elapsed += sleepPeriod;
                // Logs the cache size about every 5 minutes. Cache contents are never evicted
                // here.
                if (elapsed > cacheCycle)
                {
                    elapsed = 0;
                    lock (thisLock)
                    {
                        count = Count();
                        MDTrace.WriteLine(LogLevel.DEBUG, $"LocalPriceCache Symbols: {priceCache.Keys.Count} Items in cache: {Utility.FormatNumber(count, 0)}.");
                    }
                }
            }

            MDTrace.WriteLine(LogLevel.DEBUG, $"[LocalPriceCache:ThreadProc]Thread ended.  Items in cache:{Utility.FormatNumber(count, 0, true)}");
        }
    }
}
