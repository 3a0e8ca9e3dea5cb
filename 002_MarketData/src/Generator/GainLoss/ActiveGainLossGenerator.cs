/*
 * Builds a day-by-day gain/loss series for a set of portfolio trades. It loads the shared
 * LocalPriceCache singleton with the trades and builds a date list from the earliest trade date to
 * the latest pricing date, or to a date the caller supplies. It then walks that list from its last
 * entry to its first. For each date it adds up gain, exposure, cost basis and market value from
 * GainLossHelper across the trades open on that date. Each date's result is stored under its date,
 * and all results are returned as a sorted GainLossCollection.
 */
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.Utils;
using System;
using System.Collections.Generic;
namespace MarketData.Generator.GainLoss {
    public class ActiveGainLossGenerator : IActiveGainLossGenerator {
        public ActiveGainLossGenerator( ) {
        }

        #region IActiveGainLossGenerator Members

        public GainLossCollection GenerateGainLoss( PortfolioTrades portfolioTrades, DateTime? maxDateRef = null) {
            // Null or empty input returns null, not an empty collection.
            if(portfolioTrades == null || portfolioTrades.Count == 0) {
                return null;
            }
            LocalPriceCache lpc = MarketData.Cache.LocalPriceCache.GetInstance();
            lpc.Add(portfolioTrades);
            //First get  the min and max dates we're going to be generating on
            DateTime minDate = portfolioTrades.GetMinTradeDate();
            DateTime maxDate = PricingDA.GetLatestDate();
            if(maxDateRef.HasValue)
                maxDate = maxDateRef.Value;   

            // Dictionary.Add throws on a repeated key, so the generated date list must hold each
            // date only once.
            Dictionary<DateTime, GainLossItem> yield = new Dictionary<DateTime, GainLossItem>();
            DateGenerator dg = new DateGenerator();
            List<DateTime> dates = dg.GenerateHistoricalDates(maxDate, minDate);

            //For performance we will iterate from the most recent date back
            //The logic being that GetTrade is too expensive, so the more we can
            //Narrow the results ahead of time the better.                        
            for(int i = dates.Count - 1; i >= 0; i--) { 
            
                DateTime date = dates[i];
                double? gain = null;
                double exposure = 0,cb = 0, mp = 0;
                PortfolioTrades trades = portfolioTrades.GetOpenTradesOn(date);
                // A date with no open trades still gets an item with zero values, so it appears in
                // the output.
                if(trades == null || trades.Count == 0) { //The Weekend
                    yield.Add(date, new GainLossItem(date, 0, 0, false));
                    continue;
                }
                //Load the cache with just the list of securites you're going to need the price for
                if(!LocalPriceCache.GetInstance().ContainsPrice(trades.Symbols, date)) {
                    // Missing prices are fetched only for the final date. Any earlier date without
                    // cached prices is skipped and gets no item at all.
                    if(date.Date.Equals(maxDate)) {
                        //This special case exists because GetPrices will not find .FDIC pricing for us

                        LocalPriceCache.GetInstance().Add(trades.Symbols, date);
                    } else {
                        continue;
                    }
                }
                foreach(PortfolioTrade trade in trades) {
                    double? cb1 = null;
                    double? gain1 = null;
                    double? mp1 = null;
                    double? exp = null;

                    cb1 = GainLossHelper.GetCostBasis(date, trade);
                    gain1 = GainLossHelper.GetGainLoss(date, trade);
                    mp1 = GainLossHelper.GetMarketValue(date, trade);

                    // A trade with no gain is left out of all four totals, so cost basis and
                    // market value cover the same trades as the gain.
                    if(gain1 == null) {
                        continue;
                    }

                    // The gain stays null until some trade adds to it, which keeps "no data" apart
                    // from a real zero.
                    if(gain == null)
                        gain = gain1;
                    else
                        gain += gain1;

                    exp = GainLossHelper.GetExposure(date, trade);
                    if(exp != null) {
                        exposure += exp.Value;
                    }
                    if(cb1 != null) {
                        cb += cb1.Value;
                    }
                    if(mp1 != null) {
                        mp += mp1.Value;
                    }
                }
                GainLossItem item = null;
                double pct = 0;
                // For example, a cost basis of 1000 and a market value of 1100 give
                // (1100-1000)/1000*100 = 10. A zero cost basis leaves pct at 0.
                if(0 != cb) {
                    pct = (mp - cb) / cb * 100;
                }
                // When no trade gave a gain, the date is only logged and left out of the result.
                if(gain == null) {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("ActiveGainLossGenerator:GenerateGainLoss 'GainLossHoldings' is null for on {0}", Utility.DateTimeToStringMMHDDHYYYY(date)));
                } else {
                    if(gain != null)
                        item = new GainLossItem(date, gain.Value, pct, exposure,false);
                    else
                        item = new GainLossItem(date, gain.Value, pct, exposure,false);
                    yield.Add(date, item);

                }
            }
            GainLossCollection rtn = new GainLossCollection(yield.Values);
            // The order of the dictionary's values is not relied on; Sort sets the final order.
            rtn.Sort();
            return rtn;
        }

        #endregion
    }
}
