/*
 * Scores momentum by fitting a least-squares line to the log closes. The slope is annualized over
 * 252 periods, and the result is weighted by the fit's R squared, so a steady trend scores higher
 * than a noisy one with the same slope.
 */
using MarketData.MarketDataModel;
using MarketData.Numerical;
using System;

namespace MarketData.Generator.PELVOROMomentum
{
    public class ScoreIndicator
    {
        private ScoreIndicator()
        {
            
        }
        ///<summary>
        ///Calculate Score Momentum Indicator
        ///</summary>
        ///<param name="prices">List of prices</param>
        public static double Calculate(Prices prices)
        {
            double score = double.NaN;
            if( prices == null || prices.Count == 0)
                return double.NaN;
            double[] vals = new double[prices.Count];
            // The index mapping reverses the price order. The last price lands at vals[0], and
            // prices[0] lands at the end.
            for (int i = prices.Count - 1; i >= 0; --i)
            { 
                Price p = prices[i];
                vals[prices.Count - i - 1] = Math.Log(p.Close);
            }

            LeastSquaresResultWithR2 result = LeastSquaresHelper.CalculateLeastSquaresWithR2(vals);
            double slope = result.Slope;
            // The growth factor is exp(slope)^252. For example, slope 0.001 gives exp(0.252),
            // about 1.287.
            double annualGrowth = Math.Pow(Math.Exp(slope), 252);
            // The factor is always positive, so the sign is restored by hand to mark a falling
            // trend. A slope of -0.001 gives about -0.777.
            if (slope < 0)
                annualGrowth *= -1;

            score = result.RSquared * annualGrowth;
            return score;
        }
    }
}
