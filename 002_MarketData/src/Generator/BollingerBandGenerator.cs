/*
 * Computes Bollinger bands for a price series held newest first. For each index, it takes the
 * window of closes from GetPrices and builds one element that copies that day's price fields and
 * adds the window mean, the window standard deviation and four bands derived from them. The loop
 * stops at the first index where GetPrices returns null, so the result can hold fewer elements
 * than prices. Any exception is logged at debug level and turns the whole result into null.
 */
using System;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;

namespace MarketData.Generator
{
    public class BollingerBandGenerator
    {
        /// <summary>
        /// The private constructor leaves the static method as the only way in.
        /// </summary>
        private BollingerBandGenerator()
        {
        }

        /// <summary>
        /// Bands over the N closes from each price back (prices newest first): K/L at 2 standard deviations from SMAN, KL1/LP1 at 1.
        /// </summary>
        public static BollingerBands GenerateBollingerBands(Prices prices, int movingAverageDays = 20)
        {
            try
            {
                if (prices == null)
                    return null;
                BollingerBands bollingerBands = new BollingerBands();
                for (int i = 0; i < prices.Count; i++)
                {
                    // The window starts at index i and reaches back movingAverageDays closes; a
                    // null window ends the run rather than skipping the day.
                    float[] closes = prices.GetPrices(i, movingAverageDays);
                    if (closes == null)
                        break;
                    Price price = prices[i];
                    BollingerBandElement element = new BollingerBandElement();
                    element.Date = price.Date;
                    element.Symbol = price.Symbol;
                    element.Open = price.Open;
                    element.High = price.High;
                    element.Low = price.Low;
                    element.Close = price.Close;
                    element.Volume = price.Volume;
                    element.SMAN = Numerics.Mean(ref closes);
                    element.StDevN = Numerics.StdDev(ref closes);
                    // With SMAN 12 and StDevN 2: K is 16, L is 8, KL1 is 14 and LP1 is 10.
                    element.K = element.SMAN + 2 * element.StDevN;
                    element.L = element.SMAN - 2 * element.StDevN;
                    element.KL1 = element.SMAN + element.StDevN;
                    element.LP1 = element.SMAN - element.StDevN;
                    bollingerBands.Add(element);
                }
                return bollingerBands;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // Callers get null both for null prices and for any failure part way through,
                // never a partial set of bands.
                return null;
            }
        }
    }
}
