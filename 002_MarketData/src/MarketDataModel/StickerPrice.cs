/*
 * Estimates a buy price for a symbol from its EPS, trailing P/E and a book-value-per-share growth
 * rate, either supplied by the caller or derived from BVPS history. Each constructor fills the
 * fields in a fixed chain: a low P/E of EPS times two, the average of that and the trailing P/E,
 * and a current price of EPS times that average. The chain continues with a ten-year projection at
 * the growth rate, a discount back at 15% a year, and 50% and 80% margin-of-safety prices. All
 * fields start as NaN, and any exception is swallowed, so a failure shows up as NaN in the fields
 * not yet reached.
 */
using System;
using MarketData.DataAccess;
using MarketData.Numerical;

namespace MarketData.MarketDataModel
{
    public class StickerPrice
    {
        double marginOfSafety = double.NaN;
        double marginOfSafety80Pcnt = double.NaN;
        double lowPE = double.NaN; //EPS * 2
        double trailingPE = double.NaN;
        double averageLowTrailing = double.NaN;
        double currentStockEstimatePrice = double.NaN;
        double priceEstimate10y = double.NaN;
        double todaysPriceForRequiredReturn = double.NaN;
        double averageBVPSGrowth=double.NaN;
        ReturnItems bvpsItems = null;

        /// <summary>
        /// Growth is a fraction. With EPS 2, trailing P/E 20 and growth 0.10: low P/E 4, average
        /// 12, current estimate 24, ten-year price 24 × 1.10^10 ≈ 62.25, discounted by 1.15^10 ≈
        /// 4.05 to ≈ 15.39, margin of safety ≈ 7.69, 80% ≈ 12.31. A growth of exactly 0.15 makes
        /// the projection and the discount cancel. If fundamental is null, averageBVPSGrowth is
        /// still set and the rest stay NaN. BVPSItems stays null in this constructor.
        /// </summary>
        public StickerPrice(string symbol,double bvpsGrowthOverride)
        {
            try
            {
                double HISTORIC_GROWTH_RATE_NORMAL = .150;
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol);
                averageBVPSGrowth = bvpsGrowthOverride;
                //Lower PE for future PE is EPS * 2
                lowPE = fundamental.EPS * 2.0;
                trailingPE = fundamental.TrailingPE;
                averageLowTrailing = (lowPE + trailingPE) / 2.0;
                currentStockEstimatePrice = fundamental.EPS * averageLowTrailing;
                priceEstimate10y = currentStockEstimatePrice * Math.Pow((1 + averageBVPSGrowth), 10);
                todaysPriceForRequiredReturn = priceEstimate10y / Math.Pow((1 + HISTORIC_GROWTH_RATE_NORMAL), 10);
                marginOfSafety = todaysPriceForRequiredReturn * .5;
                marginOfSafety80Pcnt = todaysPriceForRequiredReturn * .80;
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Derives growth from the BVPS time series through Numerics.AverageReturnWithSpline, which
        /// is passed bvpsItems. Because bvpsItems is created before that call, it can be non-null
        /// even when a later step throws and the remaining fields stay NaN.
        /// </summary>
        public StickerPrice(string symbol)
        {
            try
            {
                double HISTORIC_GROWTH_RATE_NORMAL = .150;
                TimeSeriesCollection timeSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.BVPS);
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol);
                bvpsItems = new ReturnItems();
                averageBVPSGrowth = Numerics.AverageReturnWithSpline(timeSeries, bvpsItems);
                //Lower PE for future PE is EPS * 2
                lowPE = fundamental.EPS * 2.0;
                trailingPE = fundamental.TrailingPE;
                averageLowTrailing = (lowPE + trailingPE) / 2.0;
                currentStockEstimatePrice = fundamental.EPS * averageLowTrailing;
                priceEstimate10y = currentStockEstimatePrice * Math.Pow((1 + averageBVPSGrowth), 10);
                todaysPriceForRequiredReturn = priceEstimate10y / Math.Pow((1 + HISTORIC_GROWTH_RATE_NORMAL), 10);
                marginOfSafety = todaysPriceForRequiredReturn * .5;
                marginOfSafety80Pcnt = todaysPriceForRequiredReturn * .80;
            }
            catch( Exception ex)
            {

            }
            
        }

        public ReturnItems BVPSItems
        {
            get { return bvpsItems; }
        }

        public double AverageBVPSGrowth
        {
            get { return averageBVPSGrowth; }
        }
        public double MarginOfSafety
        {
            get { return marginOfSafety; }
        }

        public double MarginOfSafety80Pcnt
        {
            get { return marginOfSafety80Pcnt; }

        }
        public double LowPE
        {
            get { return lowPE; }
        }

        public double TrailingPE
        {
            get { return trailingPE; }
        }

        public double AverageLowTrailing
        {
            get { return averageLowTrailing; }
        }

        public double CurrentStockEstimatePrice
        {
            get { return currentStockEstimatePrice; }
        }
        public double PriceEstimate10y
        {
            get { return priceEstimate10y; }
        }

        public double TodaysPriceForRequiredReturn
        {
            get { return todaysPriceForRequiredReturn; }
        }
    }
}
