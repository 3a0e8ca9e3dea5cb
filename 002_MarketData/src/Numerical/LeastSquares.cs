/*
 * Fits a straight line by ordinary least squares to a series of observations placed at evenly
 * spaced x positions 1, 2, ..., n, and returns the fitted values together with the slope and
 * intercept. LeastSquaresHelper has only static methods, and its two entry points run the same
 * centered-sums computation. The R2 variant also reports how much of the variance the line
 * explains. Results come back as LeastSquaresResult objects, whose Extend method can later prepend
 * extrapolated points. Any exception during a fit is logged at DEBUG level and turned into a null
 * result, so callers must check for null.
 */
using System;
using MarketData.Utils;

namespace MarketData.Numerical
{
    public class LeastSquaresResult
    {
        /// <summary>
        /// Fitted value for each observation position, in the same order as the input series.
        /// </summary>
        public double[] LeastSquares { get; set; }
        public double YIntercept { get; set; }
        public double XIntercept { get; set; }
        public double Slope { get; set; }

        /// <summary>
        /// Prepends itemCount points before the existing fitted values, each equal to the value
        /// after it plus slope, so the series grows backward from its first element. For example,
        /// LeastSquares {10, 12} with itemCount 2 and slope 2 becomes {14, 12, 10, 12}. A null or
        /// empty array is left unchanged.
        /// </summary>
        public void Extend(int itemCount, double slope)
        {
            if (null == LeastSquares || 0 == LeastSquares.Length) return;
            double[] extended = new double[itemCount + LeastSquares.Length];
            Array.Copy(LeastSquares, 0, extended, itemCount, LeastSquares.Length);
            // Runs from the slot just before the copied data down to 0, so each slot reads a
            // neighbour that is already filled.
            for (int i = itemCount - 1; i >= 0; --i)
            {
                extended[i] = extended[i + 1] + slope;
            }
            LeastSquares = extended;
        }
    }

    public class LeastSquaresResultWithR2 : LeastSquaresResult
    {
        public double RSquared { get; set; }
    }

    public class LeastSquaresHelper
    {
        /// <summary>
        /// Private constructor: the helper is used only through its static methods.
        /// </summary>
        private LeastSquaresHelper()
        {
        }

        public static LeastSquaresResult CalculateLeastSquares(double[] observations)
        {
            //Calculate the least squares regression line. yˆ=mx+b has the following solution: 
            //m = sum((x – xbar)(y – ybar)) / sum((x – xbar)^2), b = yˆ – m(x). 
            //Where:  
            //• yˆ is the average of the y values  
            //• xbar is the average of the x values 
            try
            {
                LeastSquaresResult ret = new LeastSquaresResult();
                double[] X = new double[observations.Length];
                double[] XMXBar = new double[observations.Length];
                double[] YMYBar = new double[observations.Length];
                double[] XMXBarYMYBar = new double[observations.Length];
                double[] XMXBarSquared = new double[observations.Length];
                double[] y = new double[observations.Length];
                double xbar = double.NaN;
                double ybar = double.NaN;
                double m = double.NaN;
                double b = double.NaN;

                // Observations are treated as equally spaced, with x running from 1 to n rather
                // than from 0. For {2, 4, 6} this gives X = {1, 2, 3}, xbar = 2 and ybar = 4.
                for (int i = 1; i <= X.Length; ++i) X[i - 1] = i;
                xbar = Numerics.Mean(ref X);
                ybar = Numerics.Mean(ref observations);
                for (int i = 0; i < observations.Length; ++i)
                {
                    XMXBar[i] = X[i] - xbar;
                    YMYBar[i] = observations[i] - ybar;
                    XMXBarYMYBar[i] = XMXBar[i] * YMYBar[i];
                    XMXBarSquared[i] = XMXBar[i] * XMXBar[i];
                }
                // Continuing {2, 4, 6}: the deviation products sum to 4 and the squared x
                // deviations sum to 2, so m = 2. With a single observation both sums are 0, and m
                // becomes NaN rather than throwing.
                m = Numerics.Sum(ref XMXBarYMYBar) / Numerics.Sum(ref XMXBarSquared);
                b = Numerics.YIntercept(xbar, ybar, m);
                // Evaluates the line at the same x positions 1..n used for the fit.
                for (int i = 0; i < y.Length; ++i) y[i] = m * X[i] + b;
                ret.LeastSquares = y;
                ret.YIntercept = b;
                // XIntercept receives xbar, the mean x position.
                ret.XIntercept = xbar;
                // Slope is stored with its sign flipped. CalculateLeastSquaresWithR2 stores m as
                // computed, so the two results carry opposite signs for the same data.
                ret.Slope = m * -1.00;
                return ret;
            }
            catch (Exception e)
            {
                // A null observations array also ends here: reading its Length throws, and the
                // method returns null.
                MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same fit as CalculateLeastSquares, plus R squared computed as the explained sum of
        /// squares divided by the total sum of squares around ybar.
        /// </summary>
        public static LeastSquaresResultWithR2 CalculateLeastSquaresWithR2(double[] observations)
        {
            //Calculate the least squares regression line. yˆ=mx+b has the following solution: 
            //m = sum((x – xbar)(y – ybar)) / sum((x – xbar)^2), b = yˆ – m(x). 
            //Where:  
            //• yˆ is the average of the y values  
            //• xbar is the average of the x values 
            try
            {
                LeastSquaresResultWithR2 ret = new LeastSquaresResultWithR2();
                double[] X = new double[observations.Length];
                double[] XMXBar = new double[observations.Length];
                double[] YMYBar = new double[observations.Length];
                double[] XMXBarYMYBar = new double[observations.Length];
                double[] XMXBarSquared = new double[observations.Length];
                double[] y = new double[observations.Length];
                double xbar = double.NaN;
                double ybar = double.NaN;
                double m = double.NaN;
                double b = double.NaN;

                for (int i = 1; i <= X.Length; ++i) X[i - 1] = i;
                xbar = Numerics.Mean(ref X);
                ybar = Numerics.Mean(ref observations);
                for (int i = 0; i < observations.Length; ++i)
                {
                    XMXBar[i] = X[i] - xbar;
                    YMYBar[i] = observations[i] - ybar;
                    XMXBarYMYBar[i] = XMXBar[i] * YMYBar[i];
                    XMXBarSquared[i] = XMXBar[i] * XMXBar[i];
                }
                m = Numerics.Sum(ref XMXBarYMYBar) / Numerics.Sum(ref XMXBarSquared);
                b = Numerics.YIntercept(xbar, ybar, m);
                for (int i = 0; i < y.Length; ++i) y[i] = m * X[i] + b;
                ret.LeastSquares = y;
                ret.YIntercept = b;
                ret.XIntercept = xbar;
                // Here the slope keeps the sign it was computed with.
                ret.Slope = m;
                // Calculate R Squared
                double[] estimateYArray = new double[observations.Length];
                double[] distanceSquaredArray = new double[observations.Length];
                double totalDistanceSquared = 0.00D;
                double explainedDistanceSquared = 0.00D;

                foreach (double d in observations)
                    totalDistanceSquared += Math.Pow((d - ybar), 2);
                // b + m*(i+1) reproduces the fitted value y[i], because X[i] is i + 1.
                for (int i = 0; i < observations.Length; ++i)
                    estimateYArray[i] = (b + (m * (i + 1)));
                for (int i = 0; i < observations.Length; ++i)
                    distanceSquaredArray[i] = Math.Pow((estimateYArray[i] - ybar), 2);
                foreach (double d in distanceSquaredArray)
                    explainedDistanceSquared += d;
                // When the fitted values match the observations exactly, both sums are equal and
                // RSquared is 1. If all observations are equal, the total is 0, and double
                // division yields NaN or infinity instead of throwing.
                ret.RSquared = (explainedDistanceSquared / totalDistanceSquared);
                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
                return null;
            }
        }
    }
}
