using System;
using MarketData.Cache;
using MarketData.MarketDataModel;
using MarketData.Utils;

namespace MarketData.Generator
{
    public class VolatilityGenerator
    {
        private VolatilityGenerator()
        {
        }

        /// <summary>
        /// Average true range of the dayCount days up to date, times multiplier; NaN without dayCount+1 prices.
        /// </summary>
        public static double CalculateVolatility(string symbol, DateTime date, int dayCount, double multiplier)
        {
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, date, dayCount + 1);
            // One extra price is needed for the previous close of the oldest day. A dayCount below
            // 1 would divide by zero.
            if (prices == null || prices.Count < dayCount + 1 || dayCount < 1)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, $"Not enough prices for the average true range of '{symbol}' on {date.ToShortDateString()}");
                return double.NaN;
            }
            double sumTrueRange = 0;
            for (int i = 0; i < dayCount; i++)
            {
                Price price = prices[i];
                double prevClose = prices[i + 1].Close;
                // prices[i+1] is the day before prices[i]. A High of 12, a Low of 10 and a
                // previous close of 9 give max(2, 3, 1) = 3.
                sumTrueRange += Math.Max(price.High - price.Low, Math.Max(Math.Abs(price.High - prevClose), Math.Abs(price.Low - prevClose)));
            }
            return (sumTrueRange / dayCount) * multiplier;
        }
    }
}
