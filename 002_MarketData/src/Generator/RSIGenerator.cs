using System;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;

namespace MarketData.Generator
{
    public class RSIGenerator
    {
        /// <summary>
        /// Private, so the class is used only through its static method.
        /// </summary>
        private RSIGenerator()
        {
        }

        /// <summary>
        /// Wilder's RSI over the dayCount prices up to date, oldest first; one element per date from the rsiDays-th change on.
        /// </summary>
        public static RSICollection GenerateRSI(string symbol, DateTime date, int dayCount = 30, int rsiDays = 14)
        {
            try
            {
                Prices prices = PricingDA.GetPrices(symbol, date, dayCount);
                // At least rsiDays+1 prices are needed to form rsiDays changes. With rsiDays 14,
                // 15 prices give one element and 30 prices give 16.
                if (prices == null || prices.Count <= rsiDays)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"Not enough prices for RSI of '{symbol}' on {date.ToShortDateString()}");
                    return null;
                }
                // The averages run forward in time, so the list must be oldest first from here on.
                prices.Reverse();
                RSICollection rsiCollection = new RSICollection();
                double sumGain = 0, sumLoss = 0, averageGain = 0, averageLoss = 0;
                for (int i = 1; i < prices.Count; i++)
                {
                    double change = prices[i].Close - prices[i - 1].Close;
                    double gain = change > 0 ? change : 0;
                    double loss = change < 0 ? -change : 0;
                    if (i < rsiDays)
                    {
                        sumGain += gain;
                        sumLoss += loss;
                        continue;
                    }
                    if (i == rsiDays)
                    {
                        // The first average is a plain mean of the first rsiDays changes,
                        // including this one.
                        averageGain = (sumGain + gain) / rsiDays;
                        averageLoss = (sumLoss + loss) / rsiDays;
                    }
                    else
                    {
                        // With rsiDays 14, the new average is 13/14 of the old average plus 1/14
                        // of today's value.
                        averageGain = (averageGain * (rsiDays - 1) + gain) / rsiDays;
                        averageLoss = (averageLoss * (rsiDays - 1) + loss) / rsiDays;
                    }
                    RSIElement element = new RSIElement();
                    element.Symbol = prices[i].Symbol;
                    element.Date = prices[i].Date;
                    element.Close = prices[i].Close;
                    element.Change = change;
                    element.Gain = gain;
                    element.Loss = loss;
                    element.AverageGain = averageGain;
                    element.AverageLoss = averageLoss;
                    // With no losses, RS is infinite, or NaN when gains are also 0. In both cases
                    // RSI is set to 100.
                    element.RS = averageGain / averageLoss;
                    element.RSI = 0 == averageLoss ? 100 : 100 - (100 / (1 + element.RS));
                    element.RSIDays = rsiDays;
                    rsiCollection.Add(element);
                }
                return rsiCollection;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }
    }
}
