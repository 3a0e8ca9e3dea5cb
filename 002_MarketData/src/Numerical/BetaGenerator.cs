/*
 * Estimates a symbol's beta against a fixed benchmark from month-start closing prices. Beta lists
 * a run of previous month starts before the as-of date and loads both price series once from the
 * price cache into date-keyed dictionaries. It then walks those month starts newest first, and
 * GetPrice picks for each one the first priced day inside a ten-day window. The matched pairs fill
 * a BetaPrices list, whose two Returns methods turn it into aligned return arrays for
 * Numerics.Beta. A missing month or any exception yields NaN instead of a throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MarketData.DataAccess;
using MarketData.Cache;
namespace MarketData.Numerical
{
    /// <summary>
    /// Entries are newest first, as Beta adds them; both Returns methods rely on that order and on
    /// each entry pairing the two prices for the same month.
    /// </summary>
    public class BetaPrices : List<BetaPrice> {
        public BetaPrices():base(){
        }

        public double[] ReturnsBenchmark()
        {
            // N prices give N-1 returns, and an empty list makes the array size negative so the
            // allocation throws. Entry i is the change from the older price i+1 to the newer price
            // i: closes 110 then 100 give (110 - 100) / 100 = 0.10.
            double[] results = new double[this.Count - 1];
            for(int i=this.Count-2; i>=0; i--)
            {
                // A zero older close would divide by zero, so that period counts as a flat 0.0
                // return.
                if(this[i+1].PriceBenchmark.Close == 0.0)
                {
                    results[i] = 0.0;
                }
                else
                {
                    results[i] = (this[i].PriceBenchmark.Close - this[i + 1].PriceBenchmark.Close) / this[i + 1].PriceBenchmark.Close;
                }
            }
            return results;
        }

        public double[] ReturnsSymbol()
        {
            // Same pairing and zero-close rule as ReturnsBenchmark, applied to the symbol's
            // closes, so the two arrays stay index-aligned.
            double[] results = new double[this.Count - 1];
            for (int i = this.Count - 2; i >= 0; i--)
                if(this[i+1].PriceSymbol.Close == 0.0)
                {
                    results[i] = 0.0;
                }
               else
                {
                    results[i] = (this[i].PriceSymbol.Close - this[i + 1].PriceSymbol.Close) / this[i + 1].PriceSymbol.Close;
                }
            return results;
        }
    }
    public class BetaPrice {
        public BetaPrice(string symbol, string benchmark, Price symbolPrice, Price benchmarkPrice, System.DateTime pricingDate) {
            this.Symbol = symbol;
            this.Benchmark = benchmark;
            this.PricingDate = pricingDate;
            this.PriceSymbol = symbolPrice;
            this.PriceBenchmark = benchmarkPrice;
        }
        public System.DateTime PricingDate { get; set; }
        public string Symbol { get; set; }
        public string Benchmark { get; set; }

        public Price PriceSymbol { get; set; }
        public Price PriceBenchmark { get; set; }
    }
    public class BetaGenerator
    {
        private BetaGenerator() { 
        }

        public static double Beta(string symbol, int months=36, bool verbose = true)
        {
            // The symbol's latest stored price date serves as the as-of date.
            return Beta(symbol, PricingDA.GetLatestDate(symbol), months, verbose);
        }
        public static double Beta(string symbol, DateTime asof, int months = 36, bool verbose = true)
        {
            
            try
            {
                string benchmark = "SPY";
                DateGenerator dategenerator = new DateGenerator();
                BetaPrices betaPrices = new BetaPrices();
                DateTime currentdate = dategenerator.GetPrevMonthStart(asof);
                DateTime earliestpricedate = PricingDA.GetEarliestDate(symbol);
                Dictionary<DateTime, Price> symbolPricesByDate = new Dictionary<DateTime, Price>();
                Dictionary<DateTime, Price> benchmarkPricesByDate = new Dictionary<DateTime, Price>();

                // months returns need months + 1 prices, so the default 36 collects 37 month
                // starts; the last one is the oldest and bounds the cache request.
                List<DateTime> dates = new List<DateTime>();
                while (dates.Count < months + 1)
                {
                    dates.Add(currentdate);
                    currentdate = dategenerator.GetPrevMonthStart(currentdate);
                }


                DateTime startdate = dates[dates.Count - 1];
                // Each series is read once for the whole span, so the monthly lookups below only
                // touch the dictionaries.
                Prices tmpSymbolPrices = GBPriceCache.GetInstance().GetPrices(symbol, asof, startdate);
                Prices tmpBenchmarkPrices = Cache.GBPriceCache.GetInstance().GetPrices(benchmark, asof, startdate);

                // Dictionary.Add throws on a repeated date, and the outer catch turns that into
                // NaN.
                foreach (Price tmp in tmpSymbolPrices)
                    symbolPricesByDate.Add(tmp.Date, tmp);

                foreach (Price tmp in tmpBenchmarkPrices)
                    benchmarkPricesByDate.Add(tmp.Date, tmp);

                currentdate = dategenerator.GetPrevMonthStart(asof);
                while (betaPrices.Count < months + 1)
                {
                    BetaPrice price = GetPrice(symbol, benchmark, currentdate, symbolPricesByDate, benchmarkPricesByDate);
                    // One month lacking either price aborts the whole calculation; no month is
                    // skipped.
                    if (price == null)
                    {
                        if (verbose)
                        {
                            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("INFO:Beta({0},{1}).. Cannot calculate Beta.  Missing price on {2}", symbol, MarketData.Utils.Utility.DateTimeToStringMMHDDHYYYY(asof), MarketData.Utils.Utility.DateTimeToStringMMHDDHYYYY(currentdate)));
                        }
                        return double.NaN;
                    }

                    betaPrices.Add(price);

                    currentdate = dategenerator.GetPrevMonthStart(currentdate);
                    // Stops early once the next month start predates the symbol's first stored
                    // price, so a young symbol yields fewer than months + 1 entries and a shorter
                    // return series.
                    if (currentdate < earliestpricedate)
                    {
                        break;
                    }


                }

                double[] ret, bmrk;


                ret = betaPrices.ReturnsSymbol();
                bmrk = betaPrices.ReturnsBenchmark();
                double beta = Numerics.Beta(ref ret, ref bmrk);

                return beta;
            }
            catch(Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return Double.NaN;
            }

           
            
            
            
        }


    
    /// <summary>
    /// Returns null if either series has no price in the window or if anything throws.
    /// </summary>
    private static BetaPrice GetPrice(string symbol, string benchmark, DateTime requestedDate, Dictionary<DateTime, Price> symbolPricesByDate, Dictionary<DateTime, Price> benchmarkPricesByDate)
    {
        try
        {
            // The same day limit applies to both series.
            int maxNoDays = 10;
            Price symbolprice = null;
            Price benchmarkprice = null;
            symbolprice = GetPriceWithinDays(requestedDate, maxNoDays, symbolPricesByDate);
            benchmarkprice = GetPriceWithinDays(requestedDate, maxNoDays, benchmarkPricesByDate);
            if (symbolprice == null || benchmarkprice == null) return null;

            //!! Set prices to date requested.  As we are computing beta over a month, dates are less important.
            symbolprice.Date = requestedDate.Date;
            benchmarkprice.Date = requestedDate.Date;
            return new BetaPrice(symbol, benchmark, symbolprice, benchmarkprice, requestedDate);
        }
        catch(Exception ex)
        {
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
            return null;
        }
    }

    /// <summary>
    /// Returns the first stored price found among the dates DateGenerator.GenerateFutureDates
    /// produces from the requested date, checked in that list's order, or null if none matches.
    /// </summary>
    private static Price GetPriceWithinDays(DateTime requestedDate, int maxDays, Dictionary<DateTime, Price> pricesByDate)
    {
        DateGenerator dateGenerator = new DateGenerator();
        List<DateTime> dates = dateGenerator.GenerateFutureDates(requestedDate, maxDays);

        foreach (DateTime date in dates)
        {
            if (pricesByDate.ContainsKey(date))
            {
                return pricesByDate[date];
            }
        }
        return null;
    }

}
}
