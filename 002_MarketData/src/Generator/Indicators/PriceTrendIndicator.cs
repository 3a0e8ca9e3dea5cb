using System;
using MarketData.MarketDataModel;
using MarketData.Numerical;

namespace MarketData.Generator.Indicators
{
    public class PriceTrendIndicatorResult
    {
        public bool IsUpTrend { get; set; }
        public double LowPriceSlope { get; set; }
    }

    public class PriceTrendIndicator
    {
        private PriceTrendIndicator()
        {
        }

        /// <summary>
        /// Up trend when the least squares slopes of both the highs and the lows of the newest dayCount prices (newest first) are positive.
        /// </summary>
        public static PriceTrendIndicatorResult IsUptrend(Prices prices, int dayCount)
        {
            PriceTrendIndicatorResult result = new PriceTrendIndicatorResult() { IsUpTrend = false, LowPriceSlope = double.NaN };
            if (prices == null || prices.Count < dayCount || dayCount < 2)
                return result;
            float[] highs = prices.GetPricesHigh(0, dayCount);
            float[] lows = prices.GetPricesLow(0, dayCount);
            highs = Numerics.Reverse(ref highs);
            lows = Numerics.Reverse(ref lows);
            double highPriceSlope = Numerics.Slope(highs);
            result.LowPriceSlope = Numerics.Slope(lows);
            result.IsUpTrend = highPriceSlope > 0 && result.LowPriceSlope > 0;
            return result;
        }
    }
}
