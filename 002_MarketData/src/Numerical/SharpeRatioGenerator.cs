/*
 * Computes a Sharpe ratio from a symbol's monthly prices: returns from Prices.GetReturns give a
 * mean and a volatility, and a monthly risk-free rate from YieldCurveDA is subtracted from the
 * mean before dividing. The string overload returns only the ratio. The holding overload runs the
 * same steps for the holding's symbol and writes the ratio, mean return, risk premium and
 * volatility back onto the object it was given, which it also returns. Both report failure as NaN
 * instead of throwing.
 */
using System;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MarketData.DataAccess;
namespace MarketData.Numerical
{
    public class SharpeRatioGenerator
    {
        private SharpeRatioGenerator()
        {
        }
        /// <summary>
        /// Returns (mean monthly return - monthly risk-free rate) / volatility of returns. Returns NaN when
        /// no prices are found or any step throws.
        /// </summary>
        public static double GenerateSharpeRatio(string symbol, DateTime startDate, int months = 12)
        {
           
            try
            {
                DateGenerator dateGenerator = new DateGenerator();
                Prices prices = Prices.GetMonthlyPrices(symbol, startDate, months);
                // A null or empty result gives NaN before the risk-free lookup, which needs
                // prices[0].
                if (prices == null || prices.Count == 0) return double.NaN;
                
                 // The annual rate is looked up at the month start of the first price and made a monthly
                 // fraction. For example, a stored 4.5 becomes 0.045 / 12 = 0.00375 before it is subtracted
                 // from the mean monthly return.
                 double riskFreecurrent = YieldCurveDA.GetRiskFreeRate(dateGenerator.GetCurrMonthStart(prices[0].Date))/100/12;

                float[] returns = prices.GetReturns();
                double averageReturn = Numerics.Mean(ref returns);
                double riskpremium = averageReturn - riskFreecurrent;
                double volatility = Numerics.Volatility(ref returns);
                // This is double division, so a volatility of 0 gives an infinity or NaN here
                // instead of an exception, and the catch does not see it.
                double sharpeRatio = (averageReturn - riskFreecurrent) / volatility;

                return sharpeRatio;


            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return Double.NaN;
            }
        }


        /// <summary>
        /// Mutates and returns the caller's holding; every path assigns all four result properties,
        /// using NaN for empty prices or failure.
        /// </summary>
        public static PortfolioHoldingWithSharpeRatio GenerateSharpeRatio(PortfolioHoldingWithSharpeRatio portfolioHoldingWithSharpeRatio, DateTime startDate, int months = 12)
        {
            
            try {
                DateGenerator dateGenerator = new DateGenerator();
                    
                Prices prices = Prices.GetMonthlyPrices(portfolioHoldingWithSharpeRatio.Symbol, startDate, months);
                if (prices == null || prices.Count == 0)
                {
                    portfolioHoldingWithSharpeRatio.SharpeRatio = double.NaN;
                    portfolioHoldingWithSharpeRatio.AverageReturn = double.NaN;
                    portfolioHoldingWithSharpeRatio.RiskPremium = double.NaN;
                    portfolioHoldingWithSharpeRatio.Volatility = double.NaN;

                    return portfolioHoldingWithSharpeRatio;
                }

                // Uses the same percent-to-monthly-fraction conversion as the symbol overload.
                double riskFreecurrent = YieldCurveDA.GetRiskFreeRate(dateGenerator.GetCurrMonthStart(prices[0].Date)) / 100 / 12;

                float[] returns = prices.GetReturns();
                double averageReturn = Numerics.Mean(ref returns);
                // The premium is the ratio's numerator, stored on the holding alongside the other
                // results.
                double riskpremium = averageReturn - riskFreecurrent;
                double volatility = Numerics.Volatility(ref returns);
                double sharpeRatio = (averageReturn - riskFreecurrent) / volatility;
                portfolioHoldingWithSharpeRatio.SharpeRatio = sharpeRatio;
                portfolioHoldingWithSharpeRatio.AverageReturn = averageReturn;
                portfolioHoldingWithSharpeRatio.RiskPremium = riskpremium;
                portfolioHoldingWithSharpeRatio.Volatility = volatility;


                return portfolioHoldingWithSharpeRatio;


            } catch(Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                // Every result is reset to NaN, so no values from an earlier run survive a
                // failure.
                portfolioHoldingWithSharpeRatio.SharpeRatio = double.NaN;
                portfolioHoldingWithSharpeRatio.AverageReturn = double.NaN;
                portfolioHoldingWithSharpeRatio.RiskPremium = double.NaN;
                portfolioHoldingWithSharpeRatio.Volatility = double.NaN;
                return portfolioHoldingWithSharpeRatio;
            }


           



        }
    }
}
