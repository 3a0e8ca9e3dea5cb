/*
 * Finds the lowest and highest values across each element's price and band fields in a
 * BollingerBands collection, widening each by five percent. It also releases COM objects and then
 * forces a garbage collection. The range helpers keep no state and read the collection by index
 * from 0 to Count.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Runtime.InteropServices;

namespace MarketData.Helper
{
    public class BollingerBandSheetHelper
    {
        public BollingerBandSheetHelper()
        {
        }

        /// <summary>
        /// Takes the smallest of Open, High, Low, K, L, KL1 and LP1 over all elements, then lowers
        /// it by five percent, so a smallest value of 100 gives 95. An empty collection returns
        /// double.MaxValue less five percent.
        /// </summary>
        private static double GetMinData(BollingerBands bollingerBands)
        {
            double min = double.MaxValue;

            for (int i = 0; i < bollingerBands.Count; i++)
            {
                BollingerBandElement bollingerBandElement = bollingerBands[i];

                if (bollingerBandElement.Open < min)
                {
                    min = bollingerBandElement.Open;
                }

                if (bollingerBandElement.High < min)
                {
                    min = bollingerBandElement.High;
                }

                if (bollingerBandElement.Low < min)
                {
                    min = bollingerBandElement.Low;
                }

                if (bollingerBandElement.K < min)
                {
                    min = bollingerBandElement.K;
                }

                if (bollingerBandElement.L < min)
                {
                    min = bollingerBandElement.L;
                }

                if (bollingerBandElement.KL1 < min)
                {
                    min = bollingerBandElement.KL1;
                }

                if (bollingerBandElement.LP1 < min)
                {
                    min = bollingerBandElement.LP1;
                }
            }

            return min - (min * 0.05);
        }

        /// <summary>
        /// Takes the largest of the same seven fields, then raises it by five percent, so a largest
        /// value of 200 gives 210. The search starts at 0, so an empty collection, or one whose
        /// values are all at or below 0, returns 0.
        /// </summary>
        private static double GetMaxData(BollingerBands bollingerBands)
        {
            double max = 0;

            for (int i = 0; i < bollingerBands.Count; i++)
            {
                BollingerBandElement bollingerBandElement = bollingerBands[i];

                if (bollingerBandElement.Open > max)
                {
                    max = bollingerBandElement.Open;
                }

                if (bollingerBandElement.High > max)
                {
                    max = bollingerBandElement.High;
                }

                if (bollingerBandElement.Low > max)
                {
                    max = bollingerBandElement.Low;
                }

                if (bollingerBandElement.K > max)
                {
                    max = bollingerBandElement.K;
                }

                if (bollingerBandElement.L > max)
                {
                    max = bollingerBandElement.L;
                }

                if (bollingerBandElement.KL1 > max)
                {
                    max = bollingerBandElement.KL1;
                }

                if (bollingerBandElement.LP1 > max)
                {
                    max = bollingerBandElement.LP1;
                }
            }

            return max + (max * 0.05);
        }

        private static void ReleaseObject(object obj)
        {
            try
            {
                // Drops the runtime callable wrapper's reference count to zero. Failures, such as
                // passing an object that is not a COM object, are logged at DEBUG and not
                // rethrown.
                Marshal.FinalReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                obj = null;
            }
            finally
            {
                // Runs whether or not the release succeeded, so every call ends with a full
                // collection.
                GC.Collect();
            }
        }
    }
}
