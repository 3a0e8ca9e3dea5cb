using MarketData.Cache;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Linq;
using static MarketData.Utils.Utility;

namespace MarketData.Generator.PELVOROMomentum
{
    public class QualityIndicatorCandidate
    {
        public QualityIndicatorCandidate()
        {

        }
        public String Symbol { get; set; }
        public double CumReturn252 { get; set; }
        public double IDIndicator { get; set; }
        public double Score { get; set; }
        public int DayCount { get; set; }
        public double PE { get; set; }
        public double Beta { get; set; }
        public double Return1D { get; set; }
    }
    /// <summary>
    /// Static-only helper; the private constructor prevents instances.
    /// </summary>
    public class IDIndicator
    {
        private IDIndicator()
        {

        }
        /**
         * Attempts to identify whether a stock's near-term returns reflect recent returns or a disparate return profile.
         */
        public static double Calculate(Prices prices)
        {
            double idIndicator = 0;

            double cumulativeReturn = 0;
            float[] a = prices.GetReturns();
            ExponentialDecay exp = new ExponentialDecay();
            exp.Prime(a, 2);
            // exponential decay to emphasize near-term returns
            for (int i = 0; i < a.Length; i++)
                a[i] = a[i] * (float)exp[i];
            // look at all the positive and negative returns
            double positive = a.Cast<float>().Where(value => value > 0).Count();
            double negative = a.Cast<float>().Where(value => value < 0).Count();
            // and get the cumulative return
            for (int i = 0; i < a.Length; i++)
                cumulativeReturn += a[i];
            // we'll use this to determine direction (plus or minus)
            double sign = cumulativeReturn > 0 ? 1.0 : -1.0;
            idIndicator = sign * ((negative / a.Length) * 100.0 - (positive / a.Length) * 100.0);

            return idIndicator;
        }
    }
}
