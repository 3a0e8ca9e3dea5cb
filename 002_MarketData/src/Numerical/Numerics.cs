/*
 * Static numeric helpers for price and return series. They cover rounding, array conversion and
 * reversal, central tendency, dispersion and higher moments, least-squares slopes, period returns,
 * drawdowns, correlation matrices and a one-sample Kolmogorov–Smirnov test. Most statistics are
 * built on Mean, StdDev and Covariance, so the NaN-or-zero results those give for empty,
 * single-element or mismatched input carry through to Standardize, Skewness, Correlation, Beta and
 * the rest. Many methods take arrays by ref, but only ZeroForNaNOrInfinity, Floor, Percentile and
 * KSTest change what the caller sees. The return helpers treat values[i+1] as the value that
 * precedes values[i].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MarketData;
using MarketData.Utils;
using MarketData.MarketDataModel;
using System.Linq.Expressions;

namespace MarketData.Numerical
{
    /// <summary>
    /// Holds no fields and every member is static, so calls share no state and may be made in any
    /// order.
    /// </summary>
    public class Numerics
    {
        /// <summary>
        /// Buckets returned by GetCorrelationType, listed from the most negative to the most
        /// positive; the cut-off values live in that method.
        /// </summary>
        public enum CorrelationType { PerfectDownhill, StrongDownhill, ModerateDownhill, WeakDownhill, NoLinearRelationship, WeakUphill, ModerateUphill, StrongUphill, PerfectUphill };

        /// <summary>
        /// Rounds to two decimals with midpoints away from zero, so 0.125 becomes 0.13 and -0.125
        /// becomes -0.13 rather than the banker's 0.12.
        /// </summary>
        public static double Round(double x)
        {
            return Math.Round(x, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Removes NAN and INFINITY values
        /// </summary>
        /// <param name="floatArray"></param>
        public static void ZeroForNaNOrInfinity(ref float[] floatArray)
        {
            // Works in place through the array reference, and the caller sees the change. NaN,
            // positive infinity and negative infinity all become 0, so the result can no longer
            // tell a missing value from a real zero.
            for (int i = 0; i < floatArray.Length; i++)
            {
                if (float.IsNaN(floatArray[i]))
                    floatArray[i] = 0;
                else if (float.IsInfinity(floatArray[i]))
                    floatArray[i] = 0;
            }
        }

        /// <summary>
        /// Widening each float to double is exact, so the result carries float precision and no
        /// extra information.
        /// </summary>
        public static double[] ToDouble(float[] floatArray)
        {
            var result = new double[floatArray.Length];
            for (int i = 0; i < floatArray.Length; i++)
                result[i] = floatArray[i];
            return result;
        }

        /// <summary>
        /// The narrowing cast rounds each value to the nearest float, and doubles beyond float
        /// range become infinity.
        /// </summary>
        public static float[] ToFloat(double[] doubleArray)
        {
            var result = new float[doubleArray.Length];
            for (int i = 0; i < doubleArray.Length; i++)
                result[i] = (float)doubleArray[i];
            return result;
        }

        /// <summary>
        /// Builds and returns a new array, so the caller's array is left as it was despite the ref
        /// parameter; for example [1, 2, 3] gives [3, 2, 1].
        /// </summary>
        public static float[] Reverse(ref float[] x)
        {

            float[] result = new float[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                result[i] = x[x.Length - i - 1];
            }

            return result;
        }


        /// <summary>
        /// Same reversal into a new array for doubles; the input is not modified.
        /// </summary>
        public static double[] Reverse(ref double[] x)
        {

            double[] result = new double[x.Length];

            for (int i = 0; i < x.Length; i++)
            {
                result[i] = x[x.Length - i - 1];
            }

            return result;
        }

        public static double[] RemoveOutliers(double[] observations, int deviations = 2)
        {
            // StdDev returns NaN for fewer than two observations, and every comparison with NaN is
            // false, so such input yields an empty array.
            var stddev = Numerics.StdDev(ref observations);
            // The multiplier is forced positive and to at least 1: -3 becomes 3, and 0 becomes 1.
            deviations = Math.Abs(deviations);

            if (deviations < 1)
                deviations = 1;

            // remove any outliers (plus or minus deviation)
            return observations.Cast<double>().Where(value => (value < deviations * stddev) && (value > deviations * -1.0 * stddev)).ToArray();
        }


        public static LeastSquaresResult LeastSquares(double[] observations)
        {
            return LeastSquaresHelper.CalculateLeastSquares(observations);
        }

        /// <summary>
        /// The fit and its goodness-of-fit value both come from LeastSquaresHelper; this method
        /// only forwards the observations.
        /// </summary>
        public static LeastSquaresResultWithR2 LeastSquaresWithR2(double[] observations)
        {
            return LeastSquaresHelper.CalculateLeastSquaresWithR2(observations);
        }

        /// <summary>
        /// Compute the r2 goodness of filt
        /// </summary>
        /// <param name="observations"></param>
        /// <returns></returns>
        public static double RSquared(double[] observations)
        {
            // Any exception, such as a null array reaching observations.Length or a failure inside
            // LeastSquares, makes the method return NaN instead of throwing.
            try
            {
                var fitted = new double[observations.Length];
                var sqrVals = new double[observations.Length];
                var ssFit = 0d;
                var r2 = 0d;
                LeastSquaresResult ls = null;
                var mean = Mean(ref observations);
                var numer = 0d;

                // numer is the total sum of squares, the squared distance of each observation from
                // the mean.
                foreach (var ob in observations)
                    numer += Math.Pow(ob - mean, 2);

                ls = LeastSquares(observations);
                var slope = ls.Slope * -1;
                var yIntercept = ls.YIntercept;

                // Fitted values are evaluated at the one-based positions 1..n, the same x
                // positions the single-array Slope overloads use.
                for (var i = 0; i < observations.Length; i++)
                    fitted[i] = yIntercept + (slope * (i + 1));

                // difference        
                for (var i = 0; i < observations.Length; i++)
                    sqrVals[i] = Math.Pow(fitted[i] - mean, 2);

                foreach (var v in sqrVals)
                    ssFit += v;

                // This is the ratio of the fitted values' spread around the mean to the data's
                // spread around it. When every observation is equal, numer is 0, and the
                // floating-point division gives NaN or infinity rather than throwing.
                r2 = ssFit / numer;
                return r2;
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// The line passes through the point of means, so an xMean of 3, a yMean of 2 and a slope
        /// of 0.5 give 2 - 1.5 = 0.5.
        /// </summary>
        public static double YIntercept(double xMean, double yMean, double slope)
        {
            return yMean - (slope * xMean);
        }

        /// <summary>
        /// Return the slope of the least squares line that passes through the points defined in the two arrays.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double Slope(ref double[] x, ref double[] y)
        {
            // This is the one-pass closed form, where s0 is Σxy, s1 is Σx, s2 is Σy and s3 is Σx².
            // The slope is then (Σxy − ΣxΣy/n) / (Σx² − (Σx)²/n). For x = 1,2,3 and y = 2,4,6, the
            // sums are 28, 6, 12 and 14, giving (28 − 24) / (14 − 12) = 2.
            double s0 = 0;
            double s1 = 0;
            double s2 = 0;
            double s3 = 0;
            // Mismatched lengths give NaN instead of an exception. Empty arrays and constant x
            // also end in NaN or infinity through the division.
            if (x.Length != y.Length)
                return double.NaN;
            for (int i = 0; i < x.Length; i++)
            {
                s0 += (x[i] * y[i]);
                s1 += x[i];
                s2 += y[i];
                s3 += x[i] * x[i];
            }
            return (s0 - ((s1 * s2) / x.Length)) / (s3 - ((s1 * s1) / x.Length));
        }

        /// <summary>
        /// Return the slope of the least squares line that passes through the points defined in the array.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public static float Slope(float[] y)
        {
            // Regresses y against the positions 1..n as slope = Σ(x−x̄)(y−ȳ) / Σ(x−x̄)². For y =
            // 3,5,7, x̄ is 2 and ȳ is 5, so the numerator is (−1)(−2) + 0 + (1)(2) = 4 and the
            // denominator is 2, giving 2.
            float slope = 0;
            float sum = 0;
            float[] x = new float[y.Length];
            for (int i = 0; i < y.Length; i++)
                x[i] = (float)(i + 1);

            var average_y = Mean(ref y);
            var average_x = Mean(ref x);

            for (int i = 0; i < y.Length; i++)
            {
                var variablex = x[i];
                slope += (variablex - average_x) * (y[i] - average_y);
                sum += (float)Math.Pow((variablex - average_x), 2);
            }
            // A single element gives a zero denominator and so NaN. An empty array skips the loop,
            // leaves sum at 0 and also returns NaN.
            if (0f == sum)
                return float.NaN;

            return (slope / sum);
        }

        /// <summary>
        /// Return the slope of the least squares line that passes through the points defined in the array.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double Slope(ref double[] y)
        {
            // Same positional regression as the float overload, accumulated in double; each
            // squared x deviation passes through a float cast before it is added.
            double slope = 0;
            double sum = 0;
            double[] x = new double[y.Length];
            for (int i = 0; i < y.Length; i++)
                x[i] = (double)(i + 1);

            var average_y = Mean(ref y);
            var average_x = Mean(ref x);

            for (int i = 0; i < y.Length; i++)
            {
                var variablex = x[i];
                slope += (variablex - average_x) * (y[i] - average_y);
                sum += (float)Math.Pow((variablex - average_x), 2);
            }
            if (0d == sum)
                return double.NaN;

            return (slope / sum);
        }


        /// <summary>
        /// Return the slope of the least squares line that passes through the points defined in the array.
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double Slope(double[] y)
        {
            // Same computation as Slope(ref double[]), taking the array by value; an empty or
            // single-element array returns NaN.
            double slope = 0;
            double sum = 0;
            double[] x = new double[y.Length];
            for (int i = 0; i < y.Length; i++)
                x[i] = (double)(i + 1);

            var average_y = Mean(ref y);
            var average_x = Mean(ref x);

            for (int i = 0; i < y.Length; i++)
            {
                var variablex = x[i];
                slope += (variablex - average_x) * (y[i] - average_y);
                sum += (float)Math.Pow((variablex - average_x), 2);
            }
            if (0d == sum)
                return double.NaN;

            return (slope / sum);
        }

        /// <summary>
        /// Computes the median for the array provided.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static double Median(ref double[] values)
        {
            // Unlike Mean, which returns NaN, this throws for an empty array, so callers must
            // guard or catch.
            int length = values.Length;

            if (length == 0)
                throw new Exception("Numerics::cannot calculate median of an empty array");
            if (length == 1)
                return values[0];

            // Sorting a copy leaves the caller's order untouched even though the array is passed
            // by ref.
            double[] tmp = new double[length];
            Array.Copy(values, 0, tmp, 0, length);
            Array.Sort(tmp);

            double median;
            // if array length is even, we average the two middle elements
            if (length % 2 == 0)
            {
                // For [4, 1, 3, 2], the sorted array is [1, 2, 3, 4] and the middle pair tmp[2] +
                // tmp[1] = 5 gives 2.5.
                double tmpval = (double)tmp[length / 2] + (double)(tmp[(length / 2) - 1]);
                median = tmpval / 2;
            }
            else
            {
            
                // For an odd length such as [5, 1, 3], the sorted array is [1, 3, 5] and index (3
                // − 1) / 2 = 1 picks 3.
                median = tmp[(length - 1) / 2];
            }
            return median;
        }

        /// <summary>
        /// Rounds each value down in place, toward negative infinity, so -1.5 becomes -2 and 1.5
        /// becomes 1.
        /// </summary>
        public static void Floor(ref double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = Math.Floor(values[i]);
            }
        }

        /// <summary>
        /// Returns the value at a floor-based rank. Fewer than five values give NaN.
        /// </summary>
        public static float Percentile(int perc, ref float[] values)
        {
            if (values.Length < 5)
                return float.NaN;

            // Array.Sort reorders the caller's array in place, so the caller sees its values
            // sorted after the call.
            Array.Sort(values);
            // perc·n is an integer product divided as float, and the rank is one-based. For perc
            // 25 and n 8, that is 200 / 100 = 2, giving index 1, the second smallest value.
            int idx = (int)Math.Floor((double)(perc * values.Length / 100f)) - 1;

            // The clamp maps a rank below 1 (for example perc 0 gives −1) to the smallest value,
            // and any perc of 100 or more to the largest.
            if (idx < 0)
                idx = 0;
            else if (idx >= values.Length)
                idx = values.Length - 1;

            return values[idx];
        }

        public static float Min(ref float[] values)
        {
            // An empty array returns 0, which cannot be told apart from a true minimum of 0.
            if (values.Length == 0)
                return 0;

            float min = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                    min = values[i];
            }
            return min;
        }
        /// <summary>
        /// Double overload with the same rule that an empty array returns 0.
        /// </summary>
        public static double Min(ref double[] values)
        {
            if (values.Length == 0)
                return 0;

            double min = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < min)
                    min = values[i];
            }
            return min;
        }

        /// <summary>
        /// An empty array returns 0, the same value a genuine maximum of 0 would give.
        /// </summary>
        public static float Max(ref float[] values)
        {
            if (values.Length == 0)
                return 0;

            float max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                    max = values[i];
            }
            return max;
        }

        /// <summary>
        /// Callers must pass at least one element, because an empty array reaches values[0] and
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static double Max(ref double[] values)
        {
            double max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                    max = values[i];
            }
            return max;
        }

        /// <summary>
        /// Both null and empty input return NaN, and NaN then flows into every statistic built on
        /// Mean.
        /// </summary>
        public static float Mean(ref float[] values)
        {
            if (values == null)
                return float.NaN;
            
            int size = values.Length;
            // The running total is a float, so long series accumulate float rounding before the
            // single division.
            float mean = 0;

            if (size == 0)
                return float.NaN;

            for (int i = 0; i < size; i++)
            {
                mean += values[i];
            }

            return (mean / (float)size);
        }

        /// <summary>
        /// Double overload with the same rule that null or empty input returns NaN.
        /// </summary>
        public static double Mean(ref double[] values)
        {
            if (values == null)
                return double.NaN;

            int size = values.Length;
            double mean = 0;

            if (values.Length == 0)
                return double.NaN;

            for (int i = 0; i < size; i++)
            {
                mean += values[i];
            }
            return (mean / (double)size);
            
        }

        /// <summary>
        /// Averages absolute values, so [-2, 4] gives 3. Unlike Mean, an empty array returns 0
        /// rather than NaN.
        /// </summary>
        public static float MeanAbs(ref float[] values)
        {
            int size = values.Length;
            float mean = 0.0f;

            if (size == 0)
                return mean;

            for (int i = 0; i < size; i++)
            {
                mean += Math.Abs(values[i]);
            }
            return (mean / (float)size);

        }

        /// <summary>
        /// This is an nth root of the product. An empty array returns 1, the starting product.
        /// </summary>
        public static float GeometricMean(ref float[] values)
        {
            float power = 1.0f;
            var n = values.Length;

            if (n == 0)
                return power;

            for (int i = 0; i < n; i++)
            {
                // Zeros are multiplied in as 1 but still counted in n, so [0, 4] gives the square
                // root of 4, which is 2, while [2, 8] gives the square root of 16, which is 4.
                if (0d == values[i])
                    power *= 1f;
                else
                    power *= values[i];
            }

            // A negative product is rooted by its magnitude and the sign is put back, so [-2, 8]
            // gives -4 instead of the NaN that Math.Pow gives for a negative base.
            var isNeg = power < 0;
            var p = Math.Pow(isNeg ? power * -1d : power, 1d / n);

            if (isNeg)
                p *= -1d;

            return (float)p;
        }

        /// <summary>
        /// The empty-array check returns the same 0 the loop would give.
        /// </summary>
        public static float Sum(ref float[] x)
        {
            float sum = 0;
            int n = x.Length;

            if (n == 0)
                return sum;

            for (int i = 0; i < n; i++)
                sum += x[i];

            return sum;
        }

        public static double Sum(ref double[] x)
        {
            double sum = 0;
            int n = x.Length;

            if (n == 0)
                return sum;

            for (int i = 0; i < n; i++)
                sum += x[i];
            return sum;
        }

        /// <summary>
        /// Sample standard deviation scaled by the square root of 252. Fewer than two values
        /// propagate StdDev's NaN.
        /// </summary>
        public static float AnnualizedVolatility(ref float[] values)
        {
            return (float)(Math.Sqrt(252) * StdDev(ref values));
        }

        public static double AnnualizedVolatility(ref double[] values)
        {
            return (double)(Math.Sqrt(252)* StdDev(ref values));
        }

        /// <summary>
        /// Same value as StdDev, the n − 1 sample standard deviation.
        /// </summary>
        public static float Volatility(ref float[] values)
        {
            return StdDev(ref values);
        }

        public static double Volatility(ref double[] values)
        {
            return StdDev(ref values);
        }

        /// <summary>
        /// Turns each value into its distance from the mean in sample standard deviations, so [1,
        /// 2, 3] gives [-1, 0, 1].
        /// </summary>
        public static float[] Standardize(ref float[] values)
        {
            float[] standardValue = new float[values.Length];
            float mean = Mean(ref values);
            float volatility = Volatility(ref values);

            // A zero spread returns the caller's own array rather than a copy, so writing to the
            // result changes the input. With fewer than two values the spread is NaN, this test
            // fails and every element becomes NaN.
            if (0f == volatility) return values;

            for (int i = 0; i < values.Length; i++)
            {
                standardValue[i] = (values[i] - mean) / volatility;
            }
            return standardValue;
        }

        /// <summary>
        /// Only values below the mean add squared deviations, but the divisor is n − 1 over all
        /// values. For [1, 2, 3], only 1 contributes (1 − 2)² = 1, and the square root of 1 / 2 is
        /// about 0.707. Zero or one value returns 0.
        /// </summary>
        public static float DownStd(ref float[] values)
        {
            float mean;
            float sum = 0;
            if (1 >= values.Length)
                return sum;

            mean = Mean(ref values);

            foreach (float x in values)
            {

                if (x < mean)
                    sum += (float)Math.Pow(x - mean, 2.0);
            }

            return (float)Math.Sqrt((float)(sum / (float)(values.Length - 1)));
        }

        /// <summary>
        /// Returns the share of strictly positive values, with zeros counted as misses, so [0.1,
        /// -0.2, 0, 0.3] gives 2 / 4 = 0.5. An empty array gives NaN.
        /// </summary>
        public static float BattingAverage(ref float[] values)
        {
            float successCount = 0;

            if (values.Length == 0)
                return float.NaN;
            
            foreach (float x in values)
            {
                if (x > 0)
                    successCount++;
            }

            return successCount / (float)values.Length;
        }

        public static double AverageReturnWithSpline(TimeSeriesCollection timeSeriesCollection)
        {
            List<Element> valuesElements = new List<Element>();
            List<Element> chartResults = null;
            List<float> chartResultsList = new List<float>();

            if (null == timeSeriesCollection || 0 == timeSeriesCollection.Count)
                return double.NaN;

            // Knots are added from the last index to the first, each keyed by Utility.DateToLong
            // of its AsOf date.
            for (int i = timeSeriesCollection.Count - 1; i >= 0; i--)
            {
                var tse = timeSeriesCollection[i];
                valuesElements.Add(new Element(Utility.DateToLong(tse.AsOf), tse.Value));
            }

            var lastAsOf = timeSeriesCollection[timeSeriesCollection.Count - 1].AsOf;
            var firstAsOf = timeSeriesCollection[0].AsOf;
            // Samples are taken in one-year steps from the last element's date up to the first
            // element's. When the last date is later than the first, no samples are taken, and
            // AverageReturn then returns NaN for the empty array.
            for (var dt = lastAsOf; dt <= firstAsOf; dt = dt.AddYears(1))
            {
                chartResults = new List<Element>();
                chartResults.Add(new Element(Utility.DateToLong(dt), 0));
                // PerformSpline receives a fresh array holding one query Element at date dt, and
                // the level is read back from that Element's Row afterwards.
                CatmullRom.PerformSpline(valuesElements.ToArray(), chartResults.ToArray());
                var val = chartResults[0].Row;

              
                chartResultsList.Add((float)val);
            }

            // Reversing puts the latest yearly sample at index 0, matching AverageReturn's rule
            // that values[i+1] precedes values[i].
            var reverseList = new List<float>();
            for (int i = chartResultsList.Count - 1; i >= 0; i--)
            {
                reverseList.Add(chartResultsList[i]);
            }

            var chartResultsArray = reverseList.ToArray();

            var result = AverageReturn(ref chartResultsArray);
            return result;
        }

        public static double AverageReturnWithSpline(TimeSeriesCollection timeSeriesCollection, ReturnItems returnItems)
        {
            List<Element> valuesElements = new List<Element>();
            List<Element> chartResults = null;
            // The caller's list is cleared before the null and empty checks, so it comes back
            // empty on the NaN path as well.
            returnItems.Clear();

            if (null == timeSeriesCollection || 0 == timeSeriesCollection.Count)
                return double.NaN;

            for (int i = timeSeriesCollection.Count - 1; i >= 0; i--)
            {
                var tse = timeSeriesCollection[i];
                valuesElements.Add(new Element(Utility.DateToLong(tse.AsOf), tse.Value));
            }

            var lastAsOf = timeSeriesCollection[timeSeriesCollection.Count - 1].AsOf;
            var firstAsOf = timeSeriesCollection[0].AsOf;
            // Same yearly sampling walk as the single-argument overload, but each sample is kept
            // in returnItems in date order as a ReturnItem.
            for (var dt = lastAsOf; dt <= firstAsOf; dt = dt.AddYears(1))
            {
                chartResults = new List<Element>();
                chartResults.Add(new Element(Utility.DateToLong(dt), 0));
                CatmullRom.PerformSpline(valuesElements.ToArray(), chartResults.ToArray());
                var val = chartResults[0].Row;
                returnItems.Add(new ReturnItem(dt, val));
            }

            // returnItems serves as both output and workspace: after the call it holds the yearly
            // samples together with whatever CalculateReturns derives. The mean is taken over
            // ToFloat's values.
            returnItems.CalculateReturns();
            float[] returnVals = null;
            returnVals = returnItems.ToFloat();
            var result = Mean(ref returnVals);
            return result;
        }

        public static double AverageReturn(TimeSeriesCollection timeSeriesCollection)
        {
            // A null or empty collection returns NaN. Otherwise the collection's ToFloat values go
            // to the array overload, which holds the return rules.
            if (null == timeSeriesCollection || 0 == timeSeriesCollection.Count)
                return double.NaN;

            float[] values = timeSeriesCollection.ToFloat();
            return AverageReturn(ref values);
   
        }


        /// <summary>
        /// This is the mean of simple period returns between neighbours. For [110, 100, 50], the
        /// returns are (110 − 100) / 100 = 0.1 and (100 − 50) / 50 = 1.0, so the mean is 0.55.
        /// </summary>
        public static double AverageReturn(ref float[] values)
        { 
            try
            {

                // A single element passes this check but produces no returns, and Mean of the
                // empty list returns NaN.
                if (values.Length == 0)
                    return double.NaN;

                List<double> returnItems = new List<double>();
                for (int i = 0; i < values.Length - 1; i++)
                {
                    float current = values[i];
                    float previous = values[i + 1];
                    // A zero predecessor records a return of 0, which still counts in the average,
                    // instead of dividing by zero.
                    if (0 == previous)
                        returnItems.Add(0);
                    else
                    {
                        double returnValue = double.NaN;
                        if (previous == 0)
                            returnValue = 0;
                        else
                            returnValue = (float)((current - previous) / Math.Abs(previous));
                        returnItems.Add(returnValue);
                    }
                }

                double[] returnValues = returnItems.ToArray();
                return Mean(ref returnValues);
            }
            catch(Exception )
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// Averages only the first top − 1 neighbour returns from the head of the array; with top =
        /// 3, [110, 100, 50, …] gives 0.55.
        /// </summary>
        public static double AverageReturnTop(ref float[] values, int top)
        {
            try
            {
                // At least two values, and at least top of them, are required. A top of 1 gives an
                // empty return array and NaN. A top of 0 makes the array size negative, and the
                // resulting exception is caught as NaN.
                if (values.Length == 0 || values.Length == 1 || values.Length < top)
                    return double.NaN;

                double[] returnItems = new double[top - 1];

                for (int i = 0; i < top - 1; i++)
                {
                    float current = values[i];
                    float previous = values[i + 1];
                    if (0 == previous)
                        returnItems[i] = 0;
                    else
                        returnItems[i] = (float)((current - previous) / Math.Abs(previous));
                }

                return Mean(ref returnItems);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }
    

        /// <summary>
        /// Needs at least one element, since it reads both ends of the array.
        /// </summary>
        public static double AnnualReturn(ref float[] values)
        {
            double annual = double.NaN;
            double newPx = values[values.Length - 1];
            double oldPx = values[0];
            // The change runs from the last element to values[0], relative to the last element's
            // magnitude.
            double totalRet = (oldPx - newPx) / Math.Abs(newPx);
            double total_days = values.Length / 365.0;
            // The compounding exponent is 365 / n. With 365 values, where values[0] is 110 and the
            // last is 100, the change is 0.1 and the annual figure is 1.1¹ − 1 = 0.1.
            annual = Math.Pow(1 + totalRet, 1 / (double)total_days) - 1;
            return annual;
        }

        /// <summary>
        /// Returns average gain divided by average loss. For [2, 4, -1, -3], gains average 3 and
        /// losses 2, giving 1.5. Zeros are ignored.
        /// </summary>
        public static float PowerHitting(ref float[] values)
        {
            float sumPositive = 0;
            long countPositive = 0;
            float sumNegative = 0;
            long countNegative = 0;

            if (values.Length == 0)
                return float.NaN;            
                        
            foreach(var x in values)
            {
                if(x > 0)
                {
                    sumPositive += x;
                    countPositive++;
                }
                else if(x < 0)
                {
                    sumNegative += -x;
                    countNegative++;
                }
            }

            // This is (sumPositive / countPositive) / (sumNegative / countNegative) rearranged
            // into one division. With no losses or no gains, it becomes 0 / 0 and the result is
            // NaN.
            var hittingPower = countNegative * sumPositive / ((float)countPositive * (float)sumNegative);

            return hittingPower;
        }

        public static float Product(ref float[] values)
        {
            float product = 1.0f;

            // An empty array returns 0 rather than the multiplicative identity 1.
            if(values.Length == 0)
                return 0.0f;

            foreach(float x in values)
            {
                product *= x;
            }
            return product;
        }

        /// <summary>
        /// Running product, so [1.1, 0.9, 1.2] gives [1.1, 0.99, 1.188]; an empty array gives an
        /// empty array.
        /// </summary>
        public static float[] CumProduct(ref float[] values)
        {
            if(values.Length == 0)
                return new float[0];

            float[] products = new float[values.Length];
            products[0] = values[0];
            
            for (int i = 1; i < values.Length; i++) 
            {
                products[i] = products[i - 1] * values[i];
            }

            return products;
        }

        /// <summary>
        /// One-pass sample standard deviation, the square root of (nΣx² − (Σx)²) / (n(n − 1)). For
        /// [1, 2, 3], (3·14 − 36) / 6 = 1, giving 1. Null input or fewer than two values gives NaN.
        /// </summary>
        public static float StdDev(ref float[] values)
        {
            long n;
            float x, sum_x = 0, sum_x2 = 0;

            if (values == null || 2 > (n = values.Length))
                return float.NaN;

            for(int i=0;i<n;i++)
            {
                x = values[i];
                sum_x += x;
                sum_x2 += (x * x);
            }
            // Math.Abs stops a tiny negative numerator, which can come from rounding in the
            // one-pass sums, from turning the square root into NaN.
            return (float)Math.Sqrt(Math.Abs((n * sum_x2 - sum_x * sum_x) / (n * (n - 1))));
        }

        /// <summary>
        /// Double overload with the same one-pass formula and the same NaN rule for null or fewer
        /// than two values.
        /// </summary>
        public static double StdDev(ref double[] values)
        {
            long n;
            double x, sum_x = 0, sum_x2 = 0;

            if (values == null || 2 > (n = values.Length))
                return double.NaN;

            for (int i = 0; i < n; i++)
            {
                x = values[i];
                sum_x += x;
                sum_x2 += (x * x);
            }
            return (double)Math.Sqrt(Math.Abs((n * sum_x2 - sum_x * sum_x) / (n * (n - 1))));
        }
        /// <summary>
        /// Zero or one sample returns 0, not StdDev's NaN; longer input is weighted by ApplyDecay.
        /// </summary>
        public static float StdDevWithDecay(ref float[] x)
        {
            if (1 >= x.Length)
                return 0;
            
            return ApplyDecay(ref x);
        }

        /// <summary>
        /// Population covariance, which divides by n rather than n − 1. For x = [1, 2, 3] and y =
        /// [2, 4, 6], the products of deviations 2, 0 and 2 give 4 / 3.
        /// </summary>
        public static float Covariance(ref float[] x, ref float[] y)
        {
            if (0 == x.Length && 0 == y.Length)
                return 0;

            int count;
            float result = 0.0f, average1, average2;

            // Empty or mismatched arrays return 0 rather than NaN, so callers cannot tell them
            // apart from uncorrelated data.
            if (0 == (count = x.Length) || count != y.Length)
                return 0;

            average1 = Mean(ref x);
            average2 = Mean(ref y);

            for (int i=0;i<count;i++)
            {
                result += (x[i] - average1) * (y[i] - average2);
            }


            return result / count;
        }

        /// <summary>
        /// Double overload with the same population divisor and the same 0 result for empty or
        /// mismatched input.
        /// </summary>
        public static double Covariance(ref double[] x, ref double[] y)
        {
            if (0 == x.Length && 0 == y.Length)
                return 0;

            int count;
            double result = 0.0d, average1, average2;

            if (0 == (count = x.Length) || count != y.Length)
                return 0;

            average1 = Mean(ref x);
            average2 = Mean(ref y);

            for (int i = 0; i < count; i++)
            {
                result += (x[i] - average1) * (y[i] - average2);
            }


            return result / count;
        }
        
        /// <summary>
        /// This is a population variance, so it differs from StdDev² by (n − 1) / n: [1, 2, 3]
        /// gives 2 / 3 here but 1 from StdDev squared.
        /// </summary>
        public static float Variance(ref float[] xarray)
        {
            return Covariance(ref xarray, ref xarray);
        }

        public static double Variance(ref double[] xarray)
        {
            return Covariance(ref xarray, ref xarray);
        }

        /// <summary>
        /// Sums cubed deviations and divides by n·s³, with s the sample standard deviation. The
        /// symmetric [1, 2, 3] gives 0.
        /// </summary>
        public static float Skewness(ref float[] x)
        {
            if (0 == x.Length)
                return float.NaN;

            float average1, stdev, result = 0.0f;
            int count;
            average1 = Mean(ref x);
            stdev = StdDev(ref x);

            if (float.NaN == stdev)
                return float.NaN;
            
            count = x.Length;

            for(int i=0;i<count;i++)
            {
                result += (x[i] - average1) * (x[i] - average1) * (x[i] - average1);
            }
            return result / (count * stdev * stdev * stdev);
        }

        /// <summary>
        /// Sums fourth-power deviations and divides by n·s⁴ with no 3 subtracted, so [1, 2, 3]
        /// gives 2 / 3.
        /// </summary>
        public static float Kurtosis(ref float[] x)
        {

            if (0 == x.Length)
                return float.NaN;

            float average1, stdev, result = 0.0f;
            int count;
            average1 = Mean(ref x);
            stdev = StdDev(ref x);

            if (float.NaN == stdev)
                return float.NaN;

            count = x.Length;

            for (int i = 0; i < count; i++)
            {
                result += (x[i] - average1) * (x[i] - average1) * (x[i] - average1) * (x[i] - average1);
            }
            return result / (count * stdev * stdev * stdev * stdev);
        }

        /// <summary>
        /// Keeps the first occurrence of each x and appends that index's y to result, so the two
        /// lists stay paired. ArrayList.Contains scans the list on each step, so the pass is
        /// quadratic in the input length.
        /// </summary>
        private static float[] RemoveDuplicates(float[] x, float[] y, ArrayList result)
        {
            ArrayList lstXContainer = new ArrayList();
            int duplicateCount = 0;

            for (int i = 0; i < x.Length; i++)
            {
                if (!lstXContainer.Contains(x[i]))
                {
                    lstXContainer.Add(x[i]);
                    result.Add(y[i]);
                    // Despite its name, this ends as the number of distinct x values, which sizes
                    // the returned array.
                    duplicateCount++;
                }
            }
            
            float[] newX = new float[duplicateCount];
            lstXContainer.CopyTo(newX);

            return newX;
        }

        /// <summary>
        /// The x reference is replaced with a NaN-free copy, which is then sorted, so the caller's
        /// variable ends up pointing at the filtered, sorted array.
        /// </summary>
        public static KSTest KSTest(ref float[] x)
        {
            var alpha = 0.05f;
            // This value is returned when nothing remains after the NaNs are dropped.
            KSTest result = new KSTest(0, double.NaN, double.NaN, double.NaN);
            ArrayList indices = new ArrayList();

            for (int i = 0; i < x.Length; i++)
                if (!float.IsNaN(x[i]))
                    indices.Add(x[i]);

            x = new float[indices.Count];
            indices.CopyTo(x); // remove NaNs

            if (0 == x.Length)
            {
                return result;
            }

            var n = x.Length;
            for (int i = 0; i < n; i++)
                if (float.IsNaN(x[i]))
                    return result;

            // y holds the empirical CDF steps, y[0] = 0 and y[i] = i / n, so n = 4 gives 0, 0.25,
            // 0.5, 0.75 and 1.
            float[] y = new float[n + 1];
            Array.Sort(x);

            // computes the ecdf using Aykac's method of counting "corrected numbers".
            y[0] = 0;
            for (int i = 1; i <= n; i++)
            {
                y[i] = (float)i / (float)n;
               
            }

            //corrections
            ArrayList duplicate = new ArrayList();
            // On sorted x, the first copy of a value at index i keeps y[i], the ECDF just below
            // that value. For x = [-1, 0, 0, 2], the result is xnew = [-1, 0, 2] and ynew = [0,
            // 0.25, 0.75] before the final 1 is appended.
            float[] xnew = RemoveDuplicates(x, y, duplicate);

            duplicate.Add(y[y.Length - 1]);
            float[] ynew = new float[duplicate.Count];
            duplicate.CopyTo(ynew);

            //Create normal CDF
            double[] arrayCDF = new double[xnew.Length];
            // 0.5·erfc(−x/√2) is the standard normal CDF. Because the data are not standardised
            // first, the comparison is against mean 0 and variance 1.
            for (int i = 0; i < xnew.Length; i++)
                arrayCDF[i] = xnew[i] * -1 / Math.Sqrt(2);
            arrayCDF = ERFCore(arrayCDF, 1);
            for (int i = 0; i < arrayCDF.Length; i++)
            {
                arrayCDF[i] = arrayCDF[i] * .5f;
            }
            double[] fvCDFNew = new double[arrayCDF.Length];
            Array.Copy(arrayCDF, fvCDFNew, arrayCDF.Length);

            // ynew has one more entry than xnew. At each distinct value, dplus compares the ECDF
            // just below it and dminus compares the ECDF at it against the normal CDF.
            double[] dplus = new double[ynew.Length - 1];
            double[] dminus = new double[ynew.Length - 1];

            for (int i = 0; i < dplus.Length; i++)
            {
                dplus[i] = ynew[i] - fvCDFNew[i];
                dminus[i] = ynew[i + 1] - fvCDFNew[i];
            }

            double[] diff = new double[dplus.Length + dminus.Length];
            Array.Copy(dplus, 0, diff, 0, dplus.Length);
            Array.Copy(dminus, 0, diff, dplus.Length, dminus.Length);

            for (int i = 0; i < diff.Length; i++)
            {
                diff[i] = Math.Abs(diff[i]);
                              
            }

            // alpha is halved to 0.025 before it is used in the large-sample critical value
            // formula.
            float significant = alpha / 2;

            // The array is sorted only so that the last entry, the largest absolute gap D, can be
            // read.
            Array.Sort(diff);
            //Tukey's procedure
            double D = diff[diff.Length - 1];

            // Above 20 observations the critical value comes from a closed-form expression capped
            // at 1 − significant. Otherwise it is read from the table row for n, always in column
            // 2. n is at least 1 here, so the index n − 1 stays within the 20 rows.
            double table;
            if (n > 20)
            {
                var tmp = 0.09037 * Math.Pow(-1 * Math.Log10(significant), 1.5) + 0.01515 * Math.Pow(Math.Log10(significant), 2) - 0.08467 * (double)significant - 0.11143;
                var kalpha = Math.Sqrt(-0.5 * Math.Log(significant) / n);
                var cal = kalpha - 0.16693 / n - tmp / Math.Pow(n, 1.5);
                table = Math.Min(cal, (1 - significant));
            }
            else
            {

                double[][] perTable = new double[20][]{   
                new double[5]{ .995, .99, .975, .95, .9 }, 
                new double[5]{ .92929, .9, .84189, .77639, .68377},
                new double[5]{ .829, .78456, .7076, .63604, .56481},
                new double[5]{ .73424, .68887, .62394, .56522, .49265},
                new double[5]{ .66853, .62718, .56328, .50945, .44698},
                new double[5]{ .61661, .57741, .51926, .46799, .41037},
                new double[5]{ .57581, .53844, .48342, .43607, .38148},
                new double[5]{ .54179, .50654, .45427, .40962, .35831},
                new double[5]{ .51332, .4796, .43001, .38746, .3391},
                new double[5]{ .48893, .45662, .40925, .36866, .3226},
                new double[5]{ .4677, .4367, .39122, .35242, .30829},
                new double[5]{ .44905, .41918, .37543, .33815, .29577},
                new double[5]{ .43247, .40362, .36143, .32549, .2847},
                new double[5]{ .41762, .3897, .3489, .31417, .27481},
                new double[5]{ .4042, .37713, .3376, .30397, .26588 },
                new double[5]{ .39201, .36571, .32733, .29472, .25778 },
                new double[5]{ .38086, .35528, .31796, .28627, .25039 },
                new double[5]{ .37062, .34569, .30936, .27851, .2436 },
                new double[5]{ .36117, .33685, .30143, .27136, .23735 },
                new double[5]{ .35241, .32866, .29408, .26473, .23156 }};
                           
                table = perTable[n - 1][2];
            }

            // A result of 1 in the returned KSTest means D exceeded the critical value, and 0
            // means it did not.
            bool d0 = D > table ? true : false;

            //Hypothesis test using the Kolomogorov distribution
            double iKolSigma = Math.Max((Math.Sqrt((double)n) + .12 +
            (.11 / Math.Sqrt((double)n))) * D, 0);

            // The probability uses λ = (√n + 0.12 + 0.11/√n)·D and the alternating series
            // 2Σ(−1)^(j−1)·e^(−2j²λ²) over j = 1..101, clamped to [0, 1]. With D = 0, every term
            // is ±1, the 101 terms sum to 1, and doubling gives 2, which is clamped to 1.
            int[] m = new int[101];
            double fSum = 0;
            for (int j = 0; j < m.Length; j++)
            {
                m[j] = j + 1;
                fSum += (Math.Pow(-1, m[j] - 1) * Math.Exp((-2 * iKolSigma * iKolSigma) * Math.Pow(m[j], 2)));
            
            }
            fSum = 2 * fSum;
            if (fSum < 0)
                fSum = 0;
            if (fSum > 1)
                fSum = 1;
            
            result = new KSTest(d0 ? 1 : 0, fSum, D, table);
            return result;
        }

        private static double[] ERFCore(double[] x, int jint)
        {
            // Entries start as NaN. A NaN input fails every range test below and so keeps that
            // value unless the large-range cleanup resets it.
            double[] result = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                result[i] = double.NaN;
          
            // The float literal 0.46875 is exactly 15/32, so a is exact in double. It splits the
            // inputs into |x| ≤ a, a < |x| ≤ 4, and |x| > 4.
            double a = .46875f;
	        //Compute the index of value
            ArrayList indices = new ArrayList();
            int count = 0;
            for (int i = 0; i < x.Length; i++)
			    if( Math.Abs(x[i])<= a ){
				    indices.Add(i);
				    count++;
			    }
            int[] index0 = new int[count];
            indices.CopyTo(index0);

            //Evaluate the rational approximation if avlue in x is located within an interval of [0, alpha]
            if (index0.Length != 0)
            {
                // Coefficient arrays for the small-range rational function; p[4] seeds the
                // numerator, and q has an implicit leading 1.
                double[] p = new double[5] { 3.161123743870565596, 113.8641541510501890, 377.485237685302021, 3209.377589138469472, 0.1857777061846031527 };
                double[] q = new double[4] { 23.60129095234412093, 244.0246379344441733, 1282.616526077372275, 2844.236833439170620 };
                double[] temp1 = new double[index0.Length]; 
                double[] temp2 = new double[index0.Length];
                double[] temp3 = new double[index0.Length];
                double[] temp4 = new double[index0.Length];

                // In this range, t = |x|, the polynomials are in z = t², and the denominator is
                // seeded with z itself.
                for (int i = 0; i < temp1.Length; i++)
                {
                    temp1[i] = Math.Abs(x[index0[i]]);
                    temp2[i] = temp1[i] * temp1[i];
                    temp3[i] = p[4] * temp2[i];
                    temp4[i] = temp2[i];
                }

                // Three Horner steps over p[0..2] and q[0..2], followed by adding p[3] and q[3],
                // finish degree-4 polynomials in z.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < temp1.Length; j++)
                    {
                        temp3[j] = (temp3[j] + p[i]) * temp2[j];
                        temp4[j] = (temp4[j] + q[i]) * temp2[j];
                    }
                }

                for (int i = 0; i < index0.Length; i++)
                {
                    // Multiplying by the signed x gives an odd function, so negative small inputs
                    // need no reflection later; the value stored is 1 minus it.
                    result[index0[i]] = x[index0[i]] * (temp3[i] + p[3]) / (temp4[i] + q[3]);
                    result[index0[i]] = 1 - result[index0[i]];
                }
            }

            //Compute index of data in range
            ArrayList indices2 = new ArrayList();
            int count2 = 0;
            for (int i = 0; i < x.Length; i++)
                if (Math.Abs(x[i]) > a && (Math.Abs(x[i])) <= 4)
                {
                    indices2.Add(i);
                    count2++;
                }
           
            int[] indexRange = new int[count2];
            indices2.CopyTo(indexRange);

   
           
            //Evaluate the rational approximation if value in x is located within an interval of (alpha, 4]
            if (indexRange.Length != 0)
            {
                // Middle-range coefficients; here the polynomials are in t = |x| itself, seeded
                // with p[8]·t and t.
                double[] p = new double[9] { .5641884969886700871, 8.883149794388375941, 
                                            66.11919063714162955, 298.6351381974001311, 
                                            881.952221241769090, 1712.047612634070584, 
                                            2051.078377826071468, 1230.339354797997358, 
                                            2.15311535474403846e-8 };
                double[] q = new double[8] { 15.74492611070983473, 117.6939508913124990, 
                                            537.1811018620098575, 1621.389574566690189, 
                                            3290.799235733459663, 4362.619090143247158, 
                                            3439.367674143721636, 1230.339354803749420 };
                double[] temp1 = new double[indexRange.Length];
                double[] temp2 = new double[indexRange.Length];
                double[] temp3 = new double[indexRange.Length];
                double[] temp4 = new double[indexRange.Length];
                double[] temp5 = new double[indexRange.Length];

                for (int i = 0; i < temp1.Length; i++)
                {
                    temp1[i] = Math.Abs(x[indexRange[i]]);
                    temp3[i] = p[8] * temp1[i];
                    temp4[i] = temp1[i];
                }

                // Seven Horner steps over indices 0..6, with p[7] and q[7] added at the division,
                // give degree-8 polynomials.
                for (int i = 0; i <= 6; i++)
                {
                    for (int j = 0; j < temp1.Length; j++)
                    {
                        temp3[j] = (temp3[j] + p[i]) * temp1[j];
                        temp4[j] = (temp4[j] + q[i]) * temp1[j];
                    }

                }

                for (int i = 0; i < indexRange.Length; i++)
                {
                    result[indexRange[i]] = (temp3[i] + p[7]) / (temp4[i] + q[7]);
                }

                for (int i = 0; i < temp1.Length; i++)
                {
                    // r is t truncated to a multiple of 1/16, and since t > 0 here, the Floor
                    // branch always applies. Because r² + (t − r)(t + r) = t², the two
                    // exponentials multiply to e^(−t²), and r·r is exact in double.
                    temp2[i] = ((temp1[i] * 16) > 0) ? Math.Floor(temp1[i] * 16) / 16 : Math.Ceiling(temp1[i] * 16) / 16;
                    temp5[i] = (temp1[i] - temp2[i]) * (temp1[i] + temp2[i]);
                    result[indexRange[i]] = (Math.Exp(temp2[i] * temp2[i] * -1)) * (Math.Exp(temp5[i] * -1)) * result[indexRange[i]];
                }
            }

            //Compute the index of values that are located within the range of  (4, infinity]
            ArrayList indices3 = new ArrayList();
            int count3 = 0;
            for (int i = 0; i < x.Length; i++)
                if (Math.Abs(x[i]) > 4)
                {
                    indices3.Add(i);
                    count3++;
                }

            int[] indexInfinity = new int[count3];
            indices3.CopyTo(indexInfinity);
            
            if (indexInfinity.Length != 0)
            {
                // Large-range coefficients; the polynomials are in z = 1/t², with p[5] seeding the
                // numerator.
                double[] p = new double[6] { .30532663496123236354, .36034489994980444871, 
              .1257817261112292462, .01608378514874227663, 
           .65874916152983783e-3, .16315387137302096640e-1 };

                double[] q = new double[5]{ 2.568520192289822421, 1.872952849923460472, 
           .5279051029514284122, .6051834131244131772e-1, 
           .2335204976268691853e-2 };

                double[] temp1 = new double[indexInfinity.Length];
                double[] temp2 = new double[indexInfinity.Length];
                double[] temp3 = new double[indexInfinity.Length];
                double[] temp4 = new double[indexInfinity.Length];
                double[] temp5 = new double[indexInfinity.Length];

                for (int i = 0; i < temp1.Length; i++)
                {
                    temp1[i] = Math.Abs(x[indexInfinity[i]]);
                    temp2[i] = 1 / (temp1[i] * temp1[i]);
                    temp3[i] = p[5] * temp2[i];
                    temp4[i] = temp2[i];
                }

                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < temp1.Length; j++)
                    {
                        temp3[j] = (temp3[j] + p[i]) * temp2[j];
                        temp4[j] = (temp4[j] + q[i]) * temp2[j];
                    }
                }

                for (int i = 0; i < indexInfinity.Length; i++)
                {
                    // The value becomes (1/√π − z·P/Q) / t, and the same split exponential below
                    // then scales it by e^(−t²).
                    result[indexInfinity[i]] = temp2[i] * (temp3[i] + p[4]) / (temp4[i] + q[4]);
                    result[indexInfinity[i]] = ((1 / Math.Sqrt(Math.PI)) - result[indexInfinity[i]]) / temp1[i];
                }

                for (int i = 0; i < temp1.Length; i++)
                {
                    temp2[i] = ((temp1[i] * 16) > 0) ? Math.Floor(temp1[i] * 16) / 16 : Math.Ceiling(temp1[i] * 16) / 16;
                    temp5[i] = (temp1[i] - temp2[i]) * (temp1[i] + temp2[i]);
                    result[indexInfinity[i]] = Math.Exp(temp2[i] * temp2[i] * -1) * Math.Exp(temp5[i] * -1) * result[indexInfinity[i]];
                }

                ArrayList indexInf = new ArrayList();
                int countInf = 0;
                // The scan covers every entry of result, not only the large-|x| ones, and sets any
                // NaN or infinite value to 0.
                for (int i = 0; i < result.Length; i++)
                    if (double.IsInfinity(result[i]) || double.IsNaN(result[i])
                        || double.IsNegativeInfinity(result[i]) || double.IsPositiveInfinity(result[i]))
                    {
                        indexInf.Add(i);
                        countInf++;
                    }

                int[] zeroIndex = new int[countInf];
                indexInf.CopyTo(zeroIndex);

                for (int i = 0; i < zeroIndex.Length; i++)
                    result[zeroIndex[i]] = result[zeroIndex[i]] = result[zeroIndex[i]] = 0;

            }
            ArrayList indexNinfinity = new ArrayList();
            int countN = 0;
            // Below −a, ranges two and three were evaluated at |x|, so erfc(−t) = 2 − erfc(t)
            // restores the negative side.
            for (int i = 0; i < x.Length; i++)
                if (x[i] < (a * -1))
                {
                    indexNinfinity.Add(i);
                    countN++;
                }
           
            int[] indexNegInfinity = new int[countN];
            indexNinfinity.CopyTo(indexNegInfinity);

            for (int i = 0; i < indexNegInfinity.Length; i++)
            {
                result[indexNegInfinity[i]] = 2 - result[indexNegInfinity[i]];
            }

            // The result is handed back as a fresh copy of the working array.
            double[] arrayInverseCDF = new double[result.Length];
            Array.Copy(result, arrayInverseCDF, result.Length);
            return arrayInverseCDF;
          
        }

        /// <summary>
        /// Covariance divides by n but StdDev by n − 1, so the factor n / (n − 1) aligns them. For
        /// x = [1, 2, 3] and y = [2, 4, 6], (4/3)·3/2 = 2 divided by 1·2 gives 1. A constant series
        /// gives 0 / 0, which is NaN.
        /// </summary>
        public static float Correlation(ref float[] x, ref float[] y)
        {
            float stdev1 = StdDev(ref x);
            float stdev2 = StdDev(ref y);
            return Covariance(ref x, ref y) * x.Length / (stdev1 * stdev2 * (x.Length - 1));
        }

        /// <summary>
        /// Checks run from the top down, so 0.65 falls to ModerateUphill and −0.3 to WeakDownhill.
        /// Values strictly between −0.3 and 0.3, and NaN, which fails every test, return
        /// NoLinearRelationship. The comparisons are made in double, so a float 0.7f, which is
        /// 0.6999999881, lands in ModerateUphill.
        /// </summary>
        public static Numerics.CorrelationType GetCorrelationType(float correlationCovarianeResult)
        {
            if (correlationCovarianeResult >= 1)
                return Numerics.CorrelationType.PerfectUphill;
            if (correlationCovarianeResult >= .7)
                return Numerics.CorrelationType.StrongUphill;
            if (correlationCovarianeResult >= .5)
                return Numerics.CorrelationType.ModerateUphill;
            if (correlationCovarianeResult >= .3)
                return CorrelationType.WeakUphill;
            if (correlationCovarianeResult <= -1)
                return Numerics.CorrelationType.PerfectDownhill;
            if (correlationCovarianeResult <= -.7)
                return Numerics.CorrelationType.StrongDownhill;
            if (correlationCovarianeResult <= -.5)
                return Numerics.CorrelationType.ModerateDownhill;
            if (correlationCovarianeResult <= -.3)
                return CorrelationType.WeakDownhill;
            return CorrelationType.NoLinearRelationship;
        }

        /// <summary>
        /// Each column is treated as a variable and each row as an observation. The entry result[k,
        /// i] holds the correlation of columns i and k, so a constant column yields NaN entries.
        /// </summary>
        public static float[,] Correlation(ref float[,] matrix, int rows, int cols)
        {
            float[,] result = new float[cols, cols];
            // The two buffers are reused for every pair, which works because Correlation reads
            // them before the next GetXY call overwrites them.
            float[] xTmp = new float[rows];
            float[] yTmp = new float[rows];
            int l = 0;
            for (int i = 0; i < cols; i++)
            {
                int j = 0;
                for (int k = 0; k < cols; k++)
                {
                    GetXY(i, k, ref matrix, ref xTmp, ref yTmp, rows);
                    result[j, l] = Correlation(ref xTmp, ref yTmp);
                    j++;
                }
                l++;
            }
            return result;
        }

        public static float[,] CreateCorrelationMatrix(ref float[,] values, bool transpose)
        {
            int cols = values.GetLength(1); // get column
            int rows = values.GetLength(0); // get row
            
            // Without transposing, columns are the variables. With transposing, rows become the
            // variables, and Transpose swaps rows and cols through ref so the right sizes reach
            // Correlation.
            if (!transpose)
                return Correlation(ref values, rows, cols);
            
            float[,] transposed = Transpose(ref values, ref rows, ref cols);
            return Correlation(ref transposed, rows, cols);
           
        }

        /// <summary>
        /// Reads source as row-major srcRows×srcCols and writes element (r, c) to c·srcRows + r. A
        /// 2×3 array [1, 2, 3, 4, 5, 6] becomes [1, 4, 2, 5, 3, 6], and the two counts are swapped
        /// through ref.
        /// </summary>
        public static float[] Transpose(ref int srcRows, ref int srcCols, ref float[] source)
        {
            float[] target = new float[srcRows * srcCols];

            long targetRow = 0;
            long targetCol = 0;

            for (int r = 0; r < srcRows; r++)
            {
                targetRow = 0;

                for (int c = 0; c < srcCols; c++)
                {
                    target[targetRow * srcRows + targetCol] = source[r * srcCols + c];
                    targetRow++;
                }

                targetCol++;
            }

            int Temp = srcRows;
            srcRows = srcCols;
            srcCols = Temp;

            return target;
        }

        /// <summary>
        /// Same transpose for a rectangular array; the returned array is srcCols×srcRows, and the
        /// caller's row and column counts are swapped on return.
        /// </summary>
        public static float[,] Transpose(ref float[,] source, ref int srcRows, ref int srcCols)
        {
            float[,] target = new float[srcCols, srcRows];

            long targetRow = 0;
            long targetCol = 0;

            for (int r = 0; r < srcRows; r++)
            {
                targetRow = 0;

                for (int c = 0; c < srcCols; c++)
                {
                    target[targetRow, targetCol] = source[r, c];
                    targetRow++;
                }

                targetCol++;
            }

            int Temp = srcRows;
            srcRows = srcCols;
            srcCols = Temp;

            return target;
        }

        /// <summary>
        /// Computes xᵀ·A·y, where A must be at least elements×elements. Each column i of A is
        /// dotted with x to build xᵀA, which is then dotted with y. For x = y = [1, 1] and A = [[1,
        /// 2], [3, 4]], xᵀA is [4, 6] and the result is 10.
        /// </summary>
        public static float TransposeXAY(ref float[] x, ref float[,] a, ref float[] y, int elements)
        {
            float[] xaTmp = new float[elements];
            float[] xaResult = new float[elements];
            for (int i = 0; i < elements; i++)
            {
                GetX(i, ref a, ref xaTmp, elements);
                xaResult[i] = MMult(ref x, ref xaTmp);
            }
            return MMult(ref xaResult, ref y);
        }

        /// <summary>
        /// Dot product of two vectors; mismatched lengths return 0 instead of throwing.
        /// </summary>
        public static float MMult(ref float[] rowVector, ref float[] colVector)
        {
            float result = 0;
            int n;
            if (!((n = rowVector.Length) == colVector.Length))
                return result;
            for (int i = 0; i < n; i++)
                result += rowVector[i] * colVector[i];
            return result;
        }

        /// <summary>
        /// Copies two columns of the matrix into buffers the caller provides, which must hold at
        /// least rows entries.
        /// </summary>
        private static void GetXY(int xColumn, int yColumn, ref float[,] matrix, ref float[] x, ref float[] y, int rows)
        {
            for (int i = 0; i < rows; i++)
            {
                x[i] = matrix[i, xColumn];
                y[i] = matrix[i, yColumn];
            }
        }

        /// <summary>
        /// Copies one matrix column into the caller's buffer, which must hold at least rows
        /// entries.
        /// </summary>
        private static void GetX(int xColumn, ref float[,] matrix, ref float[] x, int rows)
        {
            for (int i = 0; i < rows; i++)
            {
                x[i] = matrix[i, xColumn];
            }
        }

        /// <summary>
        /// Both covariance and variance divide by n, so n cancels. For an asset of [2, 4, 6] and a
        /// benchmark of [1, 2, 3], (4/3) / (2/3) = 2. Empty input gives 0 / 0, which is NaN.
        /// </summary>
        public static double Beta(ref double[] assetReturns, ref double[] benchmarkReturns)
        {
            return Covariance(ref assetReturns, ref benchmarkReturns) / Variance(ref benchmarkReturns);
        }



        // apply a decay factor
        private static float ApplyDecay(ref float[] samples)
        {
            int sampleCount = samples.Length;
            // Decay supplies one weight per sample through its indexer.
            Decay decay = new Decay(sampleCount);
            float result = 0;
            float mean = 0;
            float stdDev = 0;
            float value = 0;
            float squareValue = 0;

            //compute mean
            for (int sample = 0; sample < sampleCount; sample++)
            {
                mean += (float)samples[sample];
            }
            mean = mean / sampleCount;

            //compute variance with decay  later summation
            for (int sample = 0; sample < sampleCount; sample++)
            {

                squareValue = (float)Math.Pow((samples[sample] - mean), 2);

                // Each squared deviation is weighted by decay[sample]·n. When every weight equals
                // 1/n, the sum reduces to the plain sample variance.
                value = squareValue * decay[sample] * sampleCount;
                result += value;

            }
            // Return the variance.
            result = result / (sampleCount - 1);
            // Return the st dev
            stdDev = (float)Math.Sqrt(Math.Abs(result));
            return stdDev;
        }

        /// <summary>
        /// Returns average / stddev · √samples, so an average of 0.5, a stddev of 2 and 16 samples
        /// give 0.25·4 = 1. Zero samples or a zero stddev give NaN.
        /// </summary>
        public static float TStatistic(float average, float stddev, int samples)
        {
            if (samples == 0 || 0f == stddev)
                return float.NaN;

            return (float)(average / stddev * Math.Sqrt(0.0 + samples));
        }

        /// <summary>
        /// Divides each estimate by its standard error. A zero error gives 0 rather than infinity,
        /// and mismatched lengths give an empty array.
        /// </summary>
        public static double[] TStatistic(ref double[] leastSquaresEstimates, ref double[] standardErrors)
        {
            double[] result;
            int n;
            if (!((n = leastSquaresEstimates.Length) == standardErrors.Length))
                return new double[0];

            result = new double[n];

            for (int i = 0; i < n; i++)
            {
                if (0d == standardErrors[i])
                    result[i] = 0d;
                else
                    result[i] = leastSquaresEstimates[i] / standardErrors[i];
            }
            return result;

        }

        /// <summary>
        /// Tracks the running peak and keeps the most negative value of price / peak − 1. For [100,
        /// 120, 90, 130, 117], 90 / 120 − 1 = −0.25 beats 117 / 130 − 1 = −0.1. The result is 0 or
        /// negative, and fewer than two prices give 0.
        /// </summary>
        public static double MaxDrawdown(System.Double[] prices)
        {
            if (prices.Length <= 1)
                return 0.0;

            double max = prices[0];
            double draw = 0;

            for (int i = 1; i < prices.Length; i++)
            {
                double elem = prices[i];

                if (elem > max)
                    max = elem;
                else if (elem < max)
                    draw = Math.Min(draw, elem / max - 1.0);
            }

            return draw;
        }

        /// <summary>
        /// Float overload with the same running-peak walk, and the same 0 for fewer than two
        /// prices.
        /// </summary>
        public static float MaxDrawdown(float[] prices)
        {
            if (prices.Length <= 1)
                return 0;

            float max = prices[0];
            float draw = 0;

            for (int i = 1; i < prices.Length; i++)
            {
                float elem = prices[i];

                if (elem > max)
                    max = elem;
                else if (elem < max)
                    draw = Math.Min(draw, elem / max - 1.0f);
            }

            return draw;
        }


        /// <summary>
        /// Mirrors MaxDrawdown by tracking the running low and keeping the largest value of price /
        /// low − 1, so [100, 80, 120, 90] gives 120 / 80 − 1 = 0.5.
        /// </summary>
        public static float MaxUpside(float[] prices)
        {
            if (prices.Length <= 1)
                return 0;

            float min = prices[0];
            float draw = 0;

            for (int i = 1; i < prices.Length; i++)
            {
                float elem = prices[i];

                // The else keeps a price that sets a new low from being compared against itself.
                if (elem < min)
                    min = elem;

                else if (elem > min)
                    draw = Math.Max(draw, (elem / min - 1.0f));
            }

            return draw;
        }
    }
}
