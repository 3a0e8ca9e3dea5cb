/*
 * Checks whether a symbol's recent prices crossed its 20-period Bollinger Bands. Both methods work
 * the same way. Each fetches a price history from the shared price cache and builds the bands. It
 * then keeps the first dayCount band elements and searches them for a break. The upper check
 * reports only whether any element's High exceeds K. The lower check returns the date of the first
 * element whose Close is at or below L, or Utility.Epoch if none.
 */
using MarketData.Cache;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Linq;

namespace MarketData.Generator.Indicators
{
    public class BandBreakIndicator
    {
        private BandBreakIndicator()
        {

        }

        /// <summary>
        /// Determine if the High breaks above the Upper Bollinger Band in the last N days
        /// </summary>
        public static bool IsUpperBandBreakHigh(string symbol, DateTime pricingDate, int dayCount = 20)
        {
            bool result = false;
            // The lookback is four times the window, with a floor of 60 days. For example, the
            // default 20 gives 80 days, while dayCount 10 gives 40, which is raised to 60.
            int days = dayCount * 4;
            if (days < 60)
                days = 60;
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, days);
            if (prices == null || prices.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"*** IsUpperBandBreakHigh: Failed to retrieve prices for {symbol} on {pricingDate.ToShortDateString()} for {days} days. ***");
                return result;
            }
            BollingerBands bandsAll = BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            // A null band series counts as no break.
            if (bandsAll == null)
                return false;
            // There is no length check here, unlike the lower-band method. Take simply yields
            // fewer elements when fewer than dayCount bands exist.
            BollingerBands bandsN = new BollingerBands(bandsAll.Take(dayCount).ToList());
            BollingerBandElement bandBreak = bandsN.Where(x => x.High > x.K).FirstOrDefault();
            if (bandBreak != null)
                result = true;
            return result;
        }

        /// <summary>
        /// Determine if the Close breaks the Lower Bollinger Band in the last N days, returning the date of the break
        /// </summary>
        public static DateTime IsLowerBandBreakClose(string symbol, DateTime pricingDate, int dayCount = 20)
        {
            // Utility.Epoch is the "no break found" result for every early exit and for a clean
            // window.
            DateTime result = Utility.Epoch;
            int days = dayCount * 4;
            if (days < 60)
                days = 60;
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, days);
            if (prices == null || prices.Count == 0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"*** IsLowerBandBreakClose: Failed to retrieve prices for {symbol} on {pricingDate.ToShortDateString()} for {days} days. ***");
                return result;
            }
            BollingerBands bandsAll = BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            // Too few band elements to cover dayCount also reports no break, rather than scanning
            // a shorter window.
            if (bandsAll == null || bandsAll.Count < dayCount)
                return result;
            BollingerBands bandsN = new BollingerBands(bandsAll.Take(dayCount).ToList());
            // The comparison uses <=, so a Close exactly equal to L counts as a break. Only the
            // first such element's date is returned.
            BollingerBandElement bandBreak = bandsN.Where(x => x.Close <= x.L).FirstOrDefault();
            if (bandBreak != null)
            {
                result = bandBreak.Date;
            }
            return result;
        }

    }
}
