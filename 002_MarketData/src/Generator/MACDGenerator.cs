/*
 * Builds moving-average convergence/divergence series for a symbol with two parameter sets and
 * merges them by date. Prices run back from the previous business day. The price-level overload
 * runs with slow (12, 26, 9) and fast (8, 17, 9) settings, and each signal set is condensed. Fast
 * values are joined onto the slow rows by date, then the rows are sorted. Both overloads log
 * exceptions and return null.
 */
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MarketData.Generator
{
    public class MACDGenerator
    {
        private MACDGenerator()
        {
        }

        /// <summary>
        /// Returns null for a null symbol, no previous business day, no prices or any exception.
        /// dayCount sets how far back the window reaches.
        /// </summary>
        public static MACDFastSlowSignals GenerateMACD(string symbol, int dayCount = 120)
        {
            try
            {
                DateGenerator dateGenerator = new DateGenerator();
                var date = DateTime.Now;
                if (symbol == null)
                    return null;
                // Upper-casing keeps the lookups and the returned Symbol consistent for mixed-case
                // input.
                symbol = symbol.ToUpper();

                var dict = new Dictionary<DateTime, MACDFastSlowSignal>();
                date = dateGenerator.GetPrevBusinessDay(DateTime.Now);
                if (Utility.IsEpoch(date))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"No price dates for '{symbol}'");
                    return null;
                }
                DateTime dateHistory = dateGenerator.GenerateHistoricalDate(date, dayCount);
                var prices = PricingDA.GetPrices(symbol, date, dateHistory);
                if (prices == null || prices.Count == 0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, $"No price dates for '{symbol}'");
                    return null;
                }

                var price = prices[0];
                var name = PricingDA.GetNameForSymbol(symbol);
                var macdSetupSlow = new MACDSetup(12, 26, 9);
                var macdSetupFast = new MACDSetup(8, 17, 9);
                var slowMacds = GenerateMACD(prices, macdSetupSlow);
                var fastMacds = GenerateMACD(prices, macdSetupFast);
                var slowSignals = SignalGenerator.GenerateSignals(slowMacds);
                var fastSignals = SignalGenerator.GenerateSignals(fastMacds);

                slowSignals = slowSignals.CondenseSignals();
                fastSignals = fastSignals.CondenseSignals();

                // Slow rows define the result's dates; a duplicate date keeps its first row.
                for (int i = 0; i < slowMacds.Count; i++)
                {
                    var mcds = slowMacds[i];
                    if (!dict.ContainsKey(mcds.Date))
                    {
                        var fastSlowSignal = new MACDFastSlowSignal()
                        {
                            Date = mcds.Date,
                            SignalSlow = mcds.Signal,
                            MACDSlow = mcds.MACD,
                        };

                        dict.Add(mcds.Date, fastSlowSignal);
                    }
                }

                // Fast dates with no slow row are dropped, and slow dates with no fast row keep
                // default fast fields.
                for (int i = 0; i < fastMacds.Count; i++)
                {
                    var mcds = fastMacds[i];
                    if (!dict.ContainsKey(mcds.Date))
                    {
                        continue;
                    }
                    var fastSlowSignal = dict[mcds.Date];
                    fastSlowSignal.SignalFast = mcds.Signal;
                    fastSlowSignal.MACDFast = mcds.MACD;
                }

                var fastSlowSignals = new MACDFastSlowSignals(dict.Values);
                fastSlowSignals.Symbol = symbol;
                // The dates are read from the list's ends, which treats it as newest first; Sort
                // then orders the rows ascending.
                fastSlowSignals.FromDate = prices[prices.Count - 1].Date;
                fastSlowSignals.ThruDate = prices[0].Date;
                fastSlowSignals.Sort(new MACDFastSlowSignalsComparerAsc());
                fastSlowSignals.SlowCondensedSignals = slowSignals;
                fastSlowSignals.FastCondensedSignals = fastSignals;

                return fastSlowSignals;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// For index i, Fast and Slow are plain means of GetPrices(i, length) windows, and MACD is
        /// their difference. Signal is the mean of the MACD window of length Signal, and Histogram
        /// is MACD minus Signal.
        /// </summary>
        public static MACDSignals GenerateMACD(Prices prices, MACDSetup macdSetup)
        {
            try
            {
                MACDSignals macdSignals = new MACDSignals();
                for (int i = 0; i < prices.Count; i++)
                {
                    MACDSignal signal = new MACDSignal();
                    float[] p = null;
                    var price = prices[i];
                    signal.Symbol = price.Symbol;
                    signal.Date = price.Date;
                    p = prices.GetPrices(i, macdSetup.Fast);
                    // The first null window ends the loop; later indices are not tried.
                    if (p == null)
                        break;
                    signal.Fast = Numerics.Mean(ref p);
                    p = prices.GetPrices(i, macdSetup.Slow);
                    if (p == null)
                        break;
                    signal.Slow = Numerics.Mean(ref p);
                    signal.MACD = signal.Fast - signal.Slow;
                    macdSignals.Add(signal);
                }

                for (int i = 0; i < macdSignals.Count; i++)
                {
                    var signal = macdSignals[i];
                    // Where no window exists, Signal keeps its initial value and Histogram still
                    // uses it.
                    var p = macdSignals.GetMACD(i, macdSetup.Signal);
                    if (p != null)
                        signal.Signal = Numerics.Mean(ref p);
                    signal.Histogram = signal.MACD - signal.Signal;
                }

                return macdSignals;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }
    }
}
