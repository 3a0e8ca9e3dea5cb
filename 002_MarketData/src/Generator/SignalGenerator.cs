/*
 * Turns three kinds of indicator series into a list of dated buy and sell signals, each rated
 * strong or weak and given a text reason: pairs of moving averages, stochastic K/D values, and
 * MACD against its signal line. Every overload walks its input from the last index down to index
 * 0, which the code treats as oldest to newest. Most rules compare the current element with the
 * one before it in time, or with the signal just emitted. The moving-average overload first calls
 * Align, which deletes entries from both input lists in place so that their dates pair up by
 * index. Each overload logs any exception at DEBUG and returns null instead of throwing.
 */
using System.Collections.Generic;
using System;
using MarketData;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System.Collections;
using MarketData.Generator;

namespace MarketData.Generator
{
    public class SignalGenerator
    {
        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private SignalGenerator()
        {
        }

        // A) A positive difference between the short and long term average is a bullish signal, while
        // a negative difference is a bearish signal.
        // B) A change in the sign of these differences is a valid trading signal. If the short-term
        // average rises above the long-term average, the currency pair could either stay even or
        // record additional gains, so it is a bullish crossover. At this time we can buy the currency
        // pair and unwind the position if the short-term average crosses the long-term average in
        // either direction.
        // C) Using the above rule, we can create a simple long-term trading rule: go long (i.e. buy) if
        // the short-term moving average is above its long-term counterpart, and go short (i.e. sell)
        // if the short-term moving average is below the long-term one.
        // https://ieeexplore.ieee.org/abstract/document/7214525
        public static Signals GenerateSignals(DMAPrices shortMA, DMAPrices longMA)
        {
            try
            {
                Signals crossoverSignals = new Signals();
                // Align changes the caller's shortMA and longMA, removing any date missing from
                // the other list; the loop below then reads shortMA[idx] and longMA[idx] as the
                // same day.
                Align(shortMA, longMA);
                // Runs from the oldest entry (last index) to the newest (index 0), so signals are
                // appended in chronological order and idx + 1 always points to the previous day.
                for (int idx = shortMA.Count - 1; idx >= 0; idx--)
                {
                    Signal newSignal = new Signal();
                    Signal prevSignal = null;
                    DMAPrice prevShortMA = null;
                    DMAPrice currShortMA = shortMA[idx];
                    DMAPrice prevLongMA = null;
                    DMAPrice currLongMA = longMA[idx];
                    newSignal.Ticker = currShortMA.Symbol;
                    newSignal.SignalDate = currShortMA.Date;
                    // The oldest entry has no previous day to compare with, so it is rated only by
                    // which average is on top, and always as a strong signal.
                    if (idx == shortMA.Count - 1) // oldest entry.
                    {
                        // Equal averages fall to the else branch and count as StrongSell.
                        if (currShortMA.AVGPrice > currLongMA.AVGPrice)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                            newSignal.Reason = "Crossover.";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                            newSignal.Reason = "Crossover.";
                        }
                        crossoverSignals.Add(newSignal);
                        continue;
                    }

                    // not the first entry.
                    prevSignal = crossoverSignals[crossoverSignals.Count - 1]; // get last item in newSignal.
                    // idx + 1 is the prior, older entry; it exists here because the oldest index
                    // was handled and skipped above.
                    prevShortMA = shortMA[idx + 1];
                    prevLongMA = longMA[idx + 1];
                    // Compares today's order of the averages with yesterday's: a change of side is
                    // a "Crossover." and strong, no change is "Existing Crossover maintained." and
                    // weak. Example: yesterday short 10, long 11; today short 12, long 11 gives
                    // StrongBuy, while yesterday short 11.5, long 11 would give WeakBuy.
                    if (currShortMA.AVGPrice > currLongMA.AVGPrice)
                    {
                        // Strict less-than: if yesterday's averages were equal, moving above today
                        // counts as WeakBuy, not as a crossover.
                        if (prevShortMA.AVGPrice < prevLongMA.AVGPrice)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                            newSignal.Reason = "Crossover.";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                            newSignal.Reason = "Existing Crossover maintained.";
                        }
                    }
                    else
                    {
                        // Today's equal averages land in this branch; a sell crossover needs
                        // yesterday's short average strictly above the long one.
                        if (prevShortMA.AVGPrice > prevLongMA.AVGPrice)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                            newSignal.Reason = "Crossover.";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakSell;
                            newSignal.Reason = "Existing Crossover maintained.";
                        }
                    }
                    crossoverSignals.Add(newSignal);
                    continue;
                }
                // The list is oldest first and holds one signal per date left after alignment.
                return crossoverSignals;
            }
            catch (Exception ex)
            {
                // Any exception is logged at DEBUG and swallowed; callers get null, not a partial
                // list.
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// Rates each stochastic element first by a K/D crossover against the previous element.
        /// Only when there is no crossover does it use the band its PK lies in, together with the
        /// previous PK. Low PK values outside every band can inherit the last crossover signal.
        /// </summary>
        public static Signals GenerateSignals(Stochastics stochastics)
        {
            try
            {
                Signals crossoverSignals = new Signals();
                // prevStochastic and prevSignal stay null for the first element, so no crossover
                // rule and no previous-band rule can fire on it.
                StochasticElement prevStochastic = null;
                Signal prevSignal = null;
                // Set true by a crossover and reset by each band branch; the final else branch
                // leaves it unchanged.
                bool isCrossover = false;

                for (int idx = stochastics.Count - 1; idx >= 0; idx--)
                {
                    Signal newSignal = new Signal();
                    StochasticElement currStochastic = stochastics[idx];
                    newSignal.Ticker = currStochastic.Symbol;
                    newSignal.SignalDate = currStochastic.Date;
                    // Crossover checks run before any band check. Example: previous PK 15, PD 20
                    // and current PK 30, PD 25 give StrongBuy, because K moved from at or below D
                    // to above it.
                    if (currStochastic.PK > currStochastic.PD && prevStochastic != null && prevStochastic.PK <= prevStochastic.PD)
                    {
                        newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                        newSignal.Reason = "currStochastic.PK>currStochastic.PD";
                        isCrossover = true;
                    }
                    else if (currStochastic.PK <= currStochastic.PD && prevStochastic != null && prevStochastic.PK > prevStochastic.PD)
                    {
                        newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                        newSignal.Reason = "currStochastic.PK <= currStochastic.PD";
                        isCrossover = true;
                    }
                    else if (currStochastic.PKInRange(20, 50))
                    {
                        isCrossover = false;
                        if (prevStochastic != null && (prevStochastic.PK < 20))
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                            newSignal.Reason = "currStochastic.PKInRange(20, 50),prevStochastic.PK < 20 ";
                        }
                        else if (prevStochastic != null && prevStochastic.PK > 50)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakSell;
                            newSignal.Reason = "currStochastic.PKInRange(20, 50),prevStochastic.PK > 50";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                            newSignal.Reason = "currStochastic.PKInRange(20, 50),prevStochastic.PKInRange(20,50)";
                        }
                    }
                    else if (currStochastic.PK > 50 && currStochastic.PK < 80)
                    {
                        isCrossover = false;
                        if (prevStochastic != null && prevStochastic.PK < 51)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                            newSignal.Reason = "currStochastic.PKInRange(51, 79),prevStochastic.PK < 51";
                        }
                        else if (prevStochastic != null && prevStochastic.PK > 79)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                            newSignal.Reason = "currStochastic.PKInRange(51, 79),prevStochastic.PK > 79";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                            newSignal.Reason = "currStochastic.PKInRange(51, 79),prevStochastic.PKInRange(51,79)";
                        }
                    }
                    else if (currStochastic.PKInRange(80, 100))
                    {
                        isCrossover = false;
                        if (prevStochastic != null && prevStochastic.PK < 80)
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                            newSignal.Reason = "currStochastic.PKInRange(80,100),prevStochastic.PK < 80";
                        }
                        else if (prevStochastic != null && prevStochastic.PK > 90) // it is overheated, sell.
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                            newSignal.Reason = "currStochastic.PKInRange(80,100),prevStochastic.PK > 90";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                            newSignal.Reason = "currStochastic.PKInRange(80,100),prevStochastic.PK >80,prevStochastic.PK<90";
                        }
                    }
                    else
                    {
                        // Catches any PK the range checks above do not take. prevSignal is not
                        // null here, because isCrossover can only be true from an earlier
                        // iteration, and every iteration sets prevSignal. Since this branch keeps
                        // isCrossover, a run of such elements keeps repeating the crossover's
                        // indicator.
                        if (isCrossover)
                        {
                            newSignal.SignalIndicator = prevSignal.SignalIndicator;
                            newSignal.Reason = "currStochastic<20, previous crossover holds.";
                        }
                        else
                        {
                            newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                            newSignal.Reason = "currStochastic<20, no crossover identified";
                        }
                    }
                    crossoverSignals.Add(newSignal);
                    // Both trackers move forward only after the signal is stored, so the next
                    // element compares against this one.
                    prevStochastic = currStochastic;
                    prevSignal = crossoverSignals[crossoverSignals.Count - 1];
                }
                return crossoverSignals;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// Rates each MACD element by whether MACD is above its signal line. Strength depends on
        /// the sign of MACD, on whether the histogram's magnitude grew since the previous day, and
        /// on whether the previous emitted signal was already on the same side.
        /// </summary>
        public static Signals GenerateSignals(MACDSignals macdSignals)
        {
            try
            {
                Signals signals = new Signals();
                SignHolder currOneDaysAgoShort = new SignHolder();
                SignHolder currOneDaysAgoLong = new SignHolder();
                for (int idx = macdSignals.Count - 1; idx >= 0; idx--)
                {
                    Signal newSignal = new Signal();
                    Signal lastSignal = null;
                    MACDSignal oneDayAgoSignal = null;
                    MACDSignal currSignal = macdSignals[idx];
                    newSignal.Ticker = currSignal.Symbol;
                    newSignal.SignalDate = currSignal.Date;
                    // The oldest entry has no earlier day. Above the line it is StrongBuy when
                    // MACD is negative and WeakBuy otherwise; at or below the line it is
                    // StrongSell when MACD is positive and WeakSell otherwise.
                    if (idx == macdSignals.Count - 1) // oldest entry.
                    {
                        currOneDaysAgoShort.SetValue(currSignal.MACD);
                        currOneDaysAgoLong.SetValue(currSignal.Signal);
                        if (currSignal.MACD > currSignal.Signal)
                        {
                            if (currSignal.MACD < 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "MACD is above the signal line and the MACD is less than zero.";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                                newSignal.Reason = "MACD is above the signal line and the MACD is greater than or equal to zero.";
                            }
                        }
                        else
                        {
                            if (currSignal.MACD > 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "MACD is less than or equal to the signal line and MACD is above zero.";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakSell;
                                newSignal.Reason = "MACD is less than or equal to the signal line and MACD is less than or equal to zero";
                            }
                        }
                        signals.Add(newSignal);
                        continue;
                    }

                    // not the first entry.
                    lastSignal = signals[signals.Count - 1]; // get last item in newSignal.
                    // The older neighbour, used only for its histogram.
                    oneDayAgoSignal = macdSignals[idx + 1];
                    currOneDaysAgoShort.SetValue(currSignal.MACD);
                    currOneDaysAgoLong.SetValue(currSignal.Signal);
                    if (currSignal.MACD > currSignal.Signal)
                    {
                        // Previous signal already a buy: the first three branches all give
                        // StrongBuy, so the result is StrongBuy when the histogram's absolute
                        // value grew or MACD is negative, and WeakBuy otherwise. Example: a
                        // histogram of 0.3 yesterday and 0.5 today gives StrongBuy even with a
                        // positive MACD.
                        if (lastSignal.IsBuy())
                        {
                            if (Math.Abs(currSignal.Histogram) > Math.Abs(oneDayAgoSignal.Histogram) && currSignal.MACD < 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "The current MACD is above the signal and the histogram is widening and MACD is below zero";
                            }
                            else if (Math.Abs(currSignal.Histogram) > Math.Abs(oneDayAgoSignal.Histogram))
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "The current MACD is above the signal and the histogram is widening.";
                            }
                            else if (currSignal.MACD < 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "The current MACD is above the signal and less than zero.";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                                newSignal.Reason = "The current MACD is above the signal line but so was the previous MACD.";
                            }
                        }
                        else
                        {
                            // A fresh move above the line gives WeakBuy only when MACD is positive
                            // and the signal line is zero or above; every other case is StrongBuy.
                            if (currSignal.MACD > 0 && currSignal.Signal < 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "The current MACD is above the signal, MACD is above zero, signal is below zero.";
                            }
                            else if (currSignal.MACD > 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakBuy;
                                newSignal.Reason = "The current MACD is above the signal but the MACD is above zero.";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongBuy;
                                newSignal.Reason = "The current MACD is above the signal and the MACD is less than zero";
                            }
                        }
                    }
                    else
                    {
                        // Mirror of the buy side: with the previous signal already a sell, a
                        // widening histogram or a positive MACD gives StrongSell, and otherwise
                        // WeakSell.
                        if (lastSignal.IsSell())
                        {
                            if (Math.Abs(currSignal.Histogram) > Math.Abs(oneDayAgoSignal.Histogram) && currSignal.MACD > 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal, the histogram is widening, and MACD is above zero";
                            }
                            else if (Math.Abs(currSignal.Histogram) > Math.Abs(oneDayAgoSignal.Histogram))
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal, the histogram is widening.";
                            }
                            else if (currSignal.MACD > 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal line and MACD is above zero";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal line.";
                            }
                        }
                        else
                        {
                            // A fresh move to or below the line gives WeakSell only when MACD is
                            // negative and the signal line is zero or below; every other case is
                            // StrongSell.
                            if (currSignal.MACD < 0 && currSignal.Signal > 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal line, MACD is below zero, signal is above zero";
                            }
                            else if (currSignal.MACD < 0)
                            {
                                newSignal.SignalIndicator = Signal.Indicator.WeakSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal line and MACD is below zero.";
                            }
                            else
                            {
                                newSignal.SignalIndicator = Signal.Indicator.StrongSell;
                                newSignal.Reason = "The current MACD is below or equal to the signal and MACD is greater than or equal to zero.";
                            }
                        }
                    }
                    signals.Add(newSignal);
                    continue;
                }
                // Only this overload re-sorts its output: signals were built oldest first and are
                // reordered with SignalComparatorByDateDescending before returning.
                signals.Sort(new SignalComparatorByDateDescending());
                return signals;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// Trims both lists in place so they hold the same set of dates. Example: if short holds
        /// D1, D2, D3 and long holds D2, D3, D4, then D1 is removed from short and D4 from long.
        /// Nothing is reordered, so pairing by index afterwards also needs both lists sorted the
        /// same way.
        /// </summary>
        private static void Align(DMAPrices shortMA, DMAPrices longMA)
        {
            // The date lookups keep only the first entry seen for each date; later duplicates are
            // ignored here.
            Dictionary<DateTime, DMAPrice> shortDictionary = new Dictionary<DateTime, DMAPrice>();
            Dictionary<DateTime, DMAPrice> longDictionary = new Dictionary<DateTime, DMAPrice>();
            List<DateTime> removeShortOccurrences = new List<DateTime>();
            List<DateTime> removeLongOccurrences = new List<DateTime>();

            for (int idx = 0; idx < shortMA.Count; idx++)
            {
                DMAPrice price = shortMA[idx];
                if (!shortDictionary.ContainsKey(price.Date))
                    shortDictionary.Add(price.Date, price);
            }
            for (int idx = 0; idx < longMA.Count; idx++)
            {
                DMAPrice price = longMA[idx];
                if (!longDictionary.ContainsKey(price.Date))
                    longDictionary.Add(price.Date, price);
            }

            // Removals are collected first and applied afterwards, so neither list is changed
            // while it is being scanned.
            for (int idx = 0; idx < shortMA.Count; idx++)
            {
                DMAPrice price = shortMA[idx];
                if (!longDictionary.ContainsKey(price.Date))
                    removeShortOccurrences.Add(price.Date);
            }

            for (int idx = 0; idx < longMA.Count; idx++)
            {
                DMAPrice price = longMA[idx];
                if (!shortDictionary.ContainsKey(price.Date))
                    removeLongOccurrences.Add(price.Date);
            }
            for (int idx = 0; idx < removeShortOccurrences.Count; idx++)
            {
                DateTime date = removeShortOccurrences[idx];
                // The object removed is the first entry with that date, as stored in the lookup
                // above.
                DMAPrice dMAPrice = shortDictionary[date];
                shortMA.Remove(dMAPrice);
            }

            for (int idx = 0; idx < removeLongOccurrences.Count; idx++)
            {
                DateTime date = removeLongOccurrences[idx];
                DMAPrice dMAPrice = longDictionary[date];
                longMA.Remove(dMAPrice);
            }
        }

        /// <summary>
        /// Each element is cast to Signal, so any other object in the list throws
        /// InvalidCastException; output goes to the trace log at DEBUG.
        /// </summary>
        static void PrintSignals(ArrayList signals)
        {
            for (int idx = 0; idx < signals.Count; idx++)
            {
                Signal signal = (Signal)signals[idx];
                MDTrace.WriteLine(LogLevel.DEBUG, signal.ToString());
            }
        }
    }
}
