using MarketData.DataAccess;
using MarketData.Helper;
using MarketData.MarketDataModel;
using MarketData.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MarketData.Cache
{
    /// <summary>
    /// Singleton daily-price cache with a negative ("null") cache for symbol and date pairs that
    /// have no data. It also holds a real-time quote cache that a background thread empties every
    /// refresh cycle.
    /// </summary>
    public class GBPriceCache
    {
        /// <summary>
        /// Singleton assurance
        /// </summary>
        private static GBPriceCache priceCacheInstance;

        /// <summary>
        /// Thread to run cache monitor
        /// </summary>
        private Thread cacheMonitorThread = null;

        /// <summary>
        /// Thead state
        /// </summary>
        private volatile bool threadRun = true;

        /// <summary>
        /// Cache pricing collection
        /// </summary>
        private Dictionary<string, PricesByDate> priceCache = new Dictionary<string, PricesByDate>();

        /// <summary>
        /// Locker
        /// </summary>
        private object thisLock = new object();

        /// <summary>
        /// Date Generator
        /// </summary>
        DateGenerator dateGenerator = new DateGenerator();

        /// <summary>
        /// Price cache
        /// </summary>
        private Dictionary<string, Price> realTimePriceCache = new Dictionary<string, Price>();

        /// <summary>
        /// Null cache
        /// </summary>
        private Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Refresh cache after
        /// </summary>
        private int cacheRefreshAfter = 120 * 1000;  //refresh cache every 2 minutes

        /// <summary>
        /// Protected constructor
        /// </summary>
        protected GBPriceCache()
        {
            //Start the cache monitor thread
            cacheMonitorThread = new Thread(ThreadProc);
            // The monitor thread starts as soon as the first instance is built and runs until
            // Dispose.
            cacheMonitorThread.Start();
        }

        /// <summary>
        /// Get the singleton instance
        /// </summary>
        /// <returns></returns>
        public static GBPriceCache GetInstance()
        {
            lock (typeof(GBPriceCache))
            {
                if (priceCacheInstance == null)
                {
                    priceCacheInstance = new GBPriceCache();
                }
                return priceCacheInstance;
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public void Clear()
        {
            lock (thisLock)
            {
                // Swaps in new dictionaries instead of clearing them. Any reference taken before
                // the swap still sees the old data.
                priceCache = new Dictionary<string, PricesByDate>();
                realTimePriceCache = new Dictionary<string, Price>();
                nullCache = new Dictionary<string, bool>();
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            lock (thisLock)
            {
                // Dispose only runs once. A second call, or a call after the thread has stopped,
                // returns without doing anything.
                if ((priceCacheInstance == null) || (!threadRun))
                    return;

                //Stop the cache monitor thread
                threadRun = false;

                if (cacheMonitorThread != null)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"[GBPriceCache:Dispose]Thread state is '{Utility.ThreadStateToString(cacheMonitorThread)}'.  Joining main thread...");
                    // The wait for the thread is capped at 5 seconds. The thread wakes every
                    // second and checks threadRun, so it normally ends within that time.
                    cacheMonitorThread.Join(5 * 1000);

                    cacheMonitorThread = null;
                }

                MDTrace.WriteLine(LogLevel.DEBUG, $"[GBPriceCache:Dispose] End.");

                priceCacheInstance = null;
            }
        }

        #region PriceCache Methods

        /// <summary>
        /// Used to clear the price cache based on a date
        /// </summary>
        /// <param name="onOrBeforeDate"></param>
        public void ClearCacheOnOrBefore(DateTime onOrBeforeDate, bool collect = false)
        {
            lock (thisLock)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, "Clearing GBPriceCache cache.");

                List<string> symbols = new List<string>(priceCache.Keys);
                foreach (string symbol in symbols)
                {
                    PricesByDate pricesByDate = priceCache[symbol];
                    List<DateTime> dates = new List<DateTime>(pricesByDate.Keys);
                    foreach (DateTime date in dates)
                    {
                        // The comparison is strict, so prices dated exactly onOrBeforeDate are
                        // kept despite the method name.
                        if (date < onOrBeforeDate)
                            pricesByDate.Remove(date);
                    }
                }

                MDTrace.WriteLine(LogLevel.DEBUG, "Calling garbage collector...");

                //It is possible that by doing a garbage collection, the stock prices
                //Will be completely removed from memory...  This is not an ideal solution
                //due to the high pause times with Generation 2 capture 
                if (collect)
                    GC.Collect();
            }
        }

        /// <summary>
        /// Get the price on or before a given date
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public Price GetPriceOrLatestAvailable(string symbol, DateTime date)
        {
            lock (thisLock)
            {
                //Find the price on the given date
                Price price = GetPrice(symbol, date);
                if (price != null)
                    return price;

                //Find most recent pricing
                DateTime latestDate = PricingDA.GetLatestDateOnOrBefore(symbol, date);
                price = GetPrice(symbol, latestDate);

                if (price != null)
                    return price;

                //If the price is still null, get it from the database
                price = PricingDA.GetPrice(symbol, latestDate);
                if (price != null)
                    AddPrice(price);

                return price;
            }
        }

        /// <summary>
        /// Get real-time price
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public Price GetRealtimePrice(string symbol)
        {
            // The real-time quote cache is read and written under thisLock, the same lock the
            // monitor thread holds when it clears it.
            lock (thisLock)
            {
                if (realTimePriceCache.ContainsKey(symbol))
                    return realTimePriceCache[symbol];

                Price realtimePrice = MarketDataHelper.GetLatestPrice(symbol);
                if (realtimePrice != null)
                {
                    realTimePriceCache.Add(symbol, realtimePrice);
                }
                return realtimePrice;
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
            lock (thisLock)
            {
                // Keys are normalized to midnight so that time-of-day parts never create separate
                // cache entries.
                date = date.Date;

                //If the price isn't in cache...
                if (!ContainsPrice(symbol, date))
                {
                    // The negative-cache key is the symbol joined to the formatted date. It stops
                    // repeated database queries for days that have no price.
                    string nullCacheKey = symbol + Utility.DateTimeToStringMMHDDHYYYY(date);
                    if (nullCache.ContainsKey(nullCacheKey))
                        return null; //symbol and date yield no pricing information in cache

                    Price priceFromDatabase = PricingDA.GetPrice(symbol, date);
                    if (priceFromDatabase == null)
                    {
                        nullCache.Add(nullCacheKey, true);
                        return priceFromDatabase;
                    }

                    AddPrice(priceFromDatabase);
                }

                if (!priceCache.ContainsKey(symbol))
                    return null;

                PricesByDate priceByDate = priceCache[symbol];
                if (!priceByDate.ContainsKey(date.Date))
                    return null;

                return priceByDate[date];
            }
        }

        /// <summary>
        /// Get prices
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="earlierDate"></param>
        /// <param name="laterDate"></param>
        /// <returns></returns>
        public Prices GetPrices(string symbol, DateTime earlierDate, DateTime laterDate)
        {
            DateGenerator dg = new DateGenerator();
            // Accepts the two dates in either order.
            if (laterDate < earlierDate)
            {
                DateTime temp = earlierDate;
                earlierDate = laterDate;
                laterDate = temp;
            }

            // Generate a list of dates between earlierDate and laterDate
            var dayList = dg.GenerateHistoricalDates(earlierDate, laterDate);
            // The date count in the range becomes dayCount for the overload below, which counts
            // back from laterDate.
            dayList = dayList.Where(x => x >= earlierDate).ToList();

            return GetPrices(symbol, laterDate, dayList.Count);
        }

        /// <summary>
        /// Get prices using GBPriceCache mechanism
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="startDate"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public Prices GetPrices(string symbol, DateTime startDate, int dayCount)
        {
            lock(thisLock)
            {
                //Because of holidays and bad data, fetch a more aggressive dateset
                List<DateTime> historicalDates = dateGenerator.GenerateHistoricalDates(startDate, dayCount + 60);
                Prices prices = null;
                List<DateTime> missingDates = null;
                foreach (DateTime historicalDate in historicalDates)
                {
                    //Check price cache
                    if (!ContainsPrice(symbol, historicalDate))
                    {
                        string nullCacheKey = symbol + Utility.DateTimeToStringMMHDDHYYYY(historicalDate);
                        if (nullCache.ContainsKey(nullCacheKey))
                        {
                            continue; //symbol and date yield no pricing information in cache
                        }
                        if (missingDates == null)
                            missingDates = new List<DateTime>();

                        missingDates.Add(historicalDate);
                    }
                }

                // All missing dates are fetched in one database query covering their min and max.
                // Dates still absent afterwards are recorded in the null cache.
                if (missingDates != null)
                {
                    //Get dates
                    DateTime minDate = missingDates.Cast<DateTime>().Select(date => date).Min();
                    DateTime maxDate = missingDates.Cast<DateTime>().Select(date => date).Max();

                    //Get prices from database
                    prices = PricingDA.GetPrices(symbol, maxDate, minDate);

                    //Add to cache
                    foreach (Price price in prices)
                        AddPrice(price);

                    //Extract prices from cache
                    prices = new Prices();
                    foreach (DateTime date in historicalDates)
                    {
                        if (!ContainsPrice(symbol, date))
                        {
                            string nullCacheKey = symbol + Utility.DateTimeToStringMMHDDHYYYY(date);
                            if (!nullCache.ContainsKey(nullCacheKey))
                                nullCache.Add(nullCacheKey, true);

                            //Cannot find the price yet...  continue
                            continue;
                        }

                        if (!priceCache.ContainsKey(symbol))
                            continue; //this shouldn't happen.

                        PricesByDate symbolByDate = priceCache[symbol];
                        if (!symbolByDate.ContainsKey(date.Date))
                            continue; //this shouldn't happen either

                        prices.Add(symbolByDate[date]);
                    }
                }
                else
                {
                    prices = new Prices();
                    foreach (DateTime date in historicalDates)
                    {
                        if (!priceCache.ContainsKey(symbol))
                            continue; //this shouldn't happen.

                        if (!priceCache[symbol].ContainsKey(date.Date))
                            continue; //this shouldn't happen either

                        prices.Add(priceCache[symbol][date]);
                    }
                }

                //Prune the price cached based on the counter that may have exceeded what was asked for
                return new Prices(
                            prices.OrderByDescending(x => x.Date).ToList().Take(dayCount).ToList()
                       );
            }
        }

        /// <summary>
        /// Add a price to cache
        /// </summary>
        /// <param name="price"></param>
        private void AddPrice(Price price)
        {
            lock (thisLock)
            {
                if (price == null)
                    return;    //ignore

                PricesByDate pricesByDate = null;
                if (!priceCache.ContainsKey(price.Symbol))
                {
                    pricesByDate = new PricesByDate();
                    pricesByDate.Add(price.Date, price);
                    priceCache.Add(price.Symbol, pricesByDate);
                }
                else
                {
                    pricesByDate = priceCache[price.Symbol];
                    //Do not try to add if it's already there...
                    if (pricesByDate.ContainsKey(price.Date.Date))
                        return;

                    pricesByDate.Add(price.Date.Date, price);
                }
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
            // Takes no lock of its own, so callers are expected to hold thisLock.
            if (!priceCache.ContainsKey(symbol))
                return false;

            PricesByDate pricesByDate = priceCache[symbol];

            if (!pricesByDate.ContainsKey(date.Date))
                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Worker thread to manage cache
        /// </summary>
        private void ThreadProc()
        {
            int elapsed = 0; 
            int sleepPeriod = 1000;

            while (threadRun)
            {
                Thread.Sleep(sleepPeriod);

                if (!threadRun)
                {
                    break;
                }

                elapsed += sleepPeriod;
                // For example, with a 1000 ms sleep and a 120000 ms limit, the quotes are cleared
                // about every 121 seconds.
                if (elapsed > cacheRefreshAfter)
                {
                    elapsed = 0;

                    lock (thisLock)
                    {
                        realTimePriceCache.Clear();
                        MDTrace.WriteLine(LogLevel.DEBUG, $"Clearing GBPriceCache price cache.");
                    }
                }
            }

            MDTrace.WriteLine(LogLevel.DEBUG, $"[GBPriceCache:ThreadProc]Thread ended.");
        }

    }

}
