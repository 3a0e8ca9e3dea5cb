/*
 * Checks whether a symbol's closes have run above the K value of Bollinger bands built from cached
 * prices, looking only at the first dayCount band entries. The overloads differ in their test. One
 * flags any single entry above K by more than 1.5 percent. Another needs more than
 * violationThreshhold such entries. A third does the same with a margin set by the caller.
 * OverExtendedCount counts entries closing above K at any margin. Each one fetches four times
 * dayCount prices so the bands have history to build on.
 */
using MarketData.Cache;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Generator.Indicators
{
    public class OverExtendedIndicator : object
    {
        /// <summary>
        /// The margin, in percent, that a close must exceed K by to count in the first two
        /// overloads.
        /// </summary>
        private static double marginPercent = 1.5;

        private OverExtendedIndicator()
        {
        }

        public static bool? IsOverextended(string symbol, DateTime pricingDate, int dayCount = 20)
        {
            bool overExtended = false;
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, dayCount * 4);

            // No prices returns null, meaning undetermined, while a null band set below returns
            // false.
            if (prices == null || prices.Count == 0)
                return null;

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, dayCount);
            if (bollingerBands == null)
                return false;

            bollingerBands = new BollingerBands(bollingerBands.Take(dayCount).ToList());
            // Example: K = 100 and Close = 101.6 gives 1.6 percent, which is above 1.5, so the
            // symbol is overextended.
            BollingerBandElement bb = bollingerBands.Where(x => x.Close > x.K
                               && ((x.Close - x.K) / x.K) * 100 > marginPercent).FirstOrDefault();

            if (bb != null)
                overExtended = true;

            return overExtended;
        }

        public static bool? IsOverextended(string symbol, DateTime pricingDate, int dayCount = 20, int violationThreshhold = 1)
        {
            bool overExtended = false;
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, dayCount * 4);

            if (prices == null || prices.Count == 0)
                return null;

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, dayCount);

            if (bollingerBands == null)
                return false;

            bollingerBands = new BollingerBands(bollingerBands.Take(dayCount).ToList());
            List<BollingerBandElement> bb = bollingerBands.Where(x => x.Close > x.K
                               && ((x.Close - x.K) / x.K) * 100 > marginPercent).ToList();

            if (bb == null)
                return null;

            // The count must strictly exceed the threshold, so with the default of 1, two
            // qualifying entries are needed.
            if (bb.Count > violationThreshhold)
                overExtended = true;

            return overExtended;
        }

        /// <summary>
        /// Works like the overload above, but the margin comes from paramMarginPercent, which
        /// defaults to 1.0 rather than the 1.5 field.
        /// </summary>
        public static bool? IsOverextended(string symbol, DateTime pricingDate, int dayCount = 20, int violationThreshhold = 1, double paramMarginPercent = 1.0)
        {
            bool overExtended = false;
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, dayCount * 4);

            if (prices == null || prices.Count == 0)
                return null;

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, dayCount);

            if (bollingerBands == null)
                return false;

            bollingerBands = new BollingerBands(bollingerBands.Take(dayCount).ToList());
            List<BollingerBandElement> bb = bollingerBands.Where(x => x.Close > x.K
                               && ((x.Close - x.K) / x.K) * 100 > paramMarginPercent).ToList();

            if (bb == null)
                return null;

            if (bb.Count > violationThreshhold)
                overExtended = true;

            return overExtended;
        }

        public static int? OverExtendedCount(string symbol, DateTime pricingDate, int dayCount = 20)
        {
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, pricingDate, dayCount * 4);

            if (prices == null || prices.Count == 0)
                return null;

            BollingerBands bollingerBands = BollingerBandGenerator.GenerateBollingerBands(prices, dayCount);

            if (bollingerBands == null)
                return null;

            bollingerBands = new BollingerBands(bollingerBands.Take(dayCount).ToList());
            // No margin applies here, so any close above K counts and the result runs from 0 to
            // dayCount.
            List<BollingerBandElement> bb = bollingerBands.Where(x => x.Close > x.K).ToList();


            if (bb == null)
                return null;

            return bb.Count;
        }

    }
}
