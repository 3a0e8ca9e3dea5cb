using System;

namespace MarketData.Generator
{
    public class GrahamGenerator
    {
        /// <summary>
        /// Stock Intrinsic value = EPS x (8.5 + 2 x expected annual growth rate)
        /// </summary>
        /// <param name="eps"></param>
        /// <param name="growth"></param>
        /// <returns></returns>
        public static double IntrinsicValue(double eps, double growth)
        {
            // Growth arrives as a fraction and is scaled to percent, so 0.1 gives EPS*(8.5+20).
            return eps * (8.5 + 2 * (growth * 100));
        }

        /// <summary>
        /// Revised Stock Intrinsic value = EPS x (8.5 + 2 x expected annual growth rate) x 4.4 / current yield on AAA corporate bonds
        /// </summary>
        /// <param name="eps"></param>
        /// <param name="growth"></param>
        /// <returns></returns>
        public static double IntrinsicValueRevised(double eps, double growth, double riskFreeRate)
        {
            // This is the 4.4 bond-yield constant, despite the variable name. The divisor is
            // expected in percent, as yield curve values are.
            var growth_rate = 4.4;
            return eps * (8.5 + 2 * (growth * 100)) *
                   growth_rate / riskFreeRate;
        }

        /// <summary>
        /// Graham number = square root of (Graham's constant × EPS × BVPS)
        /// </summary>
        /// <param name="eps"></param>
        /// <param name="bvps"></param>
        /// <returns></returns>
        public static double GrahamNumber(double eps, double bvps)
        {
            var grahamConstant = 22.5; // 22.5 for annual EPS and BVPS 
            // A negative EPS or BVPS makes the product negative, and Math.Sqrt then returns NaN.
            return Math.Sqrt(grahamConstant * eps * bvps);
        }
    }
}
