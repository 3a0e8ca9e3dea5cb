/*
 * Builds a stochastic oscillator series from daily prices. Rolling lowest lows and highest highs
 * over periodN days come from MovingAverageGenerator and are looked up by date for each price. PK
 * places the close inside that range as a percentage. PD is the ratio of two sums over periodX
 * consecutive entries, computed by CalculateHX and CalculateLX.
 */
using System;
using System.Linq;
using MarketData;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MarketData.Generator.MovingAverage;

namespace MarketData.Generator
{
    public class StochasticsGenerator
    {
        public static Stochastics GenerateStochastics(Prices prices, int periodN = 9, int periodX = 3)
        {
            //  RAW STOCHASTIC VALUE(PK) = 100 [(TODAYS CLOSE - LOWEST PRICE N DAYS) / (HIGHEST PRICE N DAYS - LOWEST PRICE N DAYS)]
            //  SLOW STOCHASTIC N% TOTAL = SUM[A: Upper, D: Lower], WHERE A = TODAYS CLOSE - LOWEST PRICE (DAYS) AND D = HIGHEST PRICE (DAYS) - LOWEST PRICE(DAYS).
            //  SLOW STOCHASTIC VALUE(PD) = 100[(N% TOTALS UPPER) / (N% TOTALS LOWER).
            try
            {
                Stochastics stochastics = new Stochastics();
                DMAPricesByDate minByDate = null;
                DMAPricesByDate maxByDate = null;
                DMAPrices poMins = MovingAverageGenerator.GenerateMovingMinsOnLow(prices, periodN);
                DMAPrices poMaxs = MovingAverageGenerator.GenerateMovingMaxOnHigh(prices, periodN);
                minByDate = poMins.GetDMAPricesByDate();
                maxByDate = poMaxs.GetDMAPricesByDate();
                // The last Math.Max(periodN, periodX) + 1 prices get no element, so the
                // periodX-wide sums below stay inside the lists. Example: 100 prices with periods
                // 9 and 3 give an insertionSize of 10 and elements for indexes 0 to 89.
                int insertionSize = Math.Max(periodN, periodX) + 1;
                for (int idx = 0; idx < prices.Count - insertionSize; idx++)
                {
                    Price price = prices[idx];
                    StochasticElement stochasticElement = new StochasticElement();
                    if (!minByDate.ContainsKey(price.Date)) continue; // should never happen.
                    if (!maxByDate.ContainsKey(price.Date)) continue; // should never happen.
                    stochasticElement.Date = price.Date;
                    stochasticElement.Symbol = price.Symbol;
                    stochasticElement.Open = price.Open;
                    stochasticElement.High = price.High;
                    stochasticElement.Low = price.Low;
                    stochasticElement.Close = price.Close;
                    stochasticElement.LN = minByDate[price.Date].MinPrice;
                    stochasticElement.HN = maxByDate[price.Date].MaxPrice;
                    stochasticElement.HX = CalculateHX(idx, prices, poMins, periodX);
                    stochasticElement.LX = CalculateLX(idx, poMaxs, poMins, periodX);
                    // Example: close 52, lowest low 50 and highest high 60 give PK = 100 * 2 / 10
                    // = 20.
                    stochasticElement.PK = 100 * (price.Close - stochasticElement.LN) / (stochasticElement.HN - stochasticElement.LN);
                    // Example with periodX 3: HX = 2 + 3 + 1 = 6 and LX = 10 + 10 + 10 = 30 give
                    // PD = 20.
                    stochasticElement.PD = 100 * (stochasticElement.HX / stochasticElement.LX);
                    stochastics.Add(stochasticElement);
                }
                return stochastics;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// Sums close minus the rolling low over periodK entries from startingIndex, pairing prices
        /// and lnPrices by index; any exception yields NaN.
        /// </summary>
        private static double CalculateHX(int startingIndex, Prices prices, DMAPrices lnPrices, int periodK)
        {
            try
            {
                double currK = 0;
                for (int idx = startingIndex; idx < startingIndex + periodK; idx++)
                {
                    Price price = prices[idx];
                    DMAPrice lnPrice = lnPrices[idx];
                    currK += (price.Close - lnPrice.MinPrice);
                }
                return currK;
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Sums the rolling high-low range over the same periodK entries, again pairing the two
        /// lists by index, and returns NaN on any exception.
        /// </summary>
        private static double CalculateLX(int startingIndex, DMAPrices hnPrices, DMAPrices lnPrices, int periodK)
        {
            try
            {
                double currK = 0;
                for (int idx = startingIndex; idx < startingIndex + periodK; idx++)
                {
                    DMAPrice hnPrice = hnPrices[idx];
                    DMAPrice lnPrice = lnPrices[idx];
                    currK += (hnPrice.MaxPrice - lnPrice.MinPrice);
                }
                return currK;
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    }
}
