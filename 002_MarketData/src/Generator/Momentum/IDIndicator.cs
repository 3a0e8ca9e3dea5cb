/*
 * Scores a price series from its decay-weighted returns: the percentage of negative days minus the
 * percentage of positive days, multiplied by +1 when the weighted sum is positive and by -1
 * otherwise. CandidateSelector ranks lower scores first.
 */
using MarketData.MarketDataModel;
using System;
using System.Linq;

namespace MarketData.Generator.Momentum
{
    public class IDIndicator
    {
        private IDIndicator() 
        {
        }

        public static double Calculate(Prices prices) 
        {
            double score = 0;
            double negAllDays = 0;
            float[] returns = prices.GetReturns();
            ExponentialDecay expDecay = new ExponentialDecay();
            expDecay.Prime(returns, 2);

            for (int i = 0; i < returns.Length; i++) 
                returns[i] = returns[i] * (float)expDecay[i];

            double positive = returns.Cast<float>().Where(value => value > 0).Count();            
            double negative = returns.Cast<float>().Where(value => value < 0).Count();            

            for (int i = 0; i < returns.Length; i++)
                negAllDays += returns[i];

            double pnFactor = negAllDays > 0 ? 1 : -1;
            // Example: 100 returns with 60 positive, 30 negative and a positive sum give 1 * (30 -
            // 60) = -30. An empty series gives 0/0, which is NaN.
            score = pnFactor * ( (negative / returns.Length * 100) - (positive / returns.Length * 100));

            return score;

        }
    }
}
