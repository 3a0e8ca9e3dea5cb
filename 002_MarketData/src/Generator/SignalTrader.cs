/*
 * Back-tests a series of signals against daily closing prices, using a portfolio that holds at
 * most one position at a time. Prices and signals are first indexed by date, and then the trade
 * dates are walked in order. A date is used only if every input has an entry for it. A strong buy
 * spends cash on as many whole shares as possible at the close and sets HasOpenPosition; a strong
 * sell closes that position at the close, normally only at or above the buy price. The first
 * overload adds a stop-loss exit, and the second filters buys with two extra signal series.
 */
using MarketData;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;

namespace MarketData.Generator
{
    public class SignalTrader
    {
        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private SignalTrader()
        {

        }

        /// <summary>
        /// stopLossThreshold is a fraction of the buy price, such as 0.1 for ten percent.
        /// stopLossDays is the number of days the position must be held beyond before a stop-loss
        /// sale is allowed.
        /// </summary>
        public static Portfolio TradeSignals(DateRange tradeDates, Signals signals, Prices prices, double initialCash, double stopLossThreshold, int stopLossDays)
        {
            Dictionary<DateTime, Price> priceDictionary = new Dictionary<DateTime, Price>();
            Dictionary<DateTime, Signal> signalDictionary = new Dictionary<DateTime, Signal>();
            Portfolio portfolio = new Portfolio(initialCash);

            for (int idx = 0; idx < prices.Count; idx++)
            {
                Price price = prices[idx];
                // Dictionary.Add throws on a repeated date and nothing here catches it, so
                // duplicate price or signal dates end the call with an ArgumentException.
                priceDictionary.Add(price.Date, price);
            }
            for (int idx = 0; idx < signals.Count; idx++)
            {
                Signal signal = signals[idx];
                signalDictionary.Add(signal.SignalDate, signal);
            }

            // Dates are processed in tradeDates order, and the portfolio's cash and open-position
            // flag carry over from one date to the next.
            for (int idx = 0; idx < tradeDates.Count; idx++)
            {
                DateTime currDate = tradeDates[idx];
                if (!priceDictionary.ContainsKey(currDate))
                    continue;
                if (!signalDictionary.ContainsKey(currDate))
                    continue;
                {
                    Signal signal = signalDictionary[currDate];
                    if (signal.IsStrongBuy() && !portfolio.HasOpenPosition)
                    {
                        if (portfolio.AvailableCash > 0)
                        {
                            ModelTrade modelTrade = new ModelTrade();
                            Price price = priceDictionary[signal.SignalDate];
                            modelTrade.Symbol = price.Symbol;
                            modelTrade.Price = price.Close;
                            // The int cast drops fractions, so only whole shares are bought.
                            // Example: 10,000 cash at a close of 33 buys 303 shares for an
                            // exposure of 9,999, leaving 1 in cash.
                            modelTrade.Shares = (int)(portfolio.AvailableCash / modelTrade.Price);
                            modelTrade.TradeDate = price.Date;
                            modelTrade.Exposure = modelTrade.Shares * modelTrade.Price;
                            modelTrade.Type = ModelTrade.TradeType.Buy;
                            portfolio.AvailableCash -= modelTrade.Price * modelTrade.Shares;
                            portfolio.Add(modelTrade);
                            portfolio.HasOpenPosition = true;
                        }
                    }
                    else if (signal.IsStrongSell() && portfolio.HasOpenPosition)
                    {
                        ModelTrade modelTrade = new ModelTrade();
                        // The last trade is the buy that opened the position, because
                        // HasOpenPosition becomes true only right after a buy is added.
                        ModelTrade lastModelTrade = portfolio.GetLastTrade();
                        Price price = priceDictionary[signal.SignalDate];
                        // With a zero threshold there is no stop loss, so a close below the buy
                        // price means keep holding; continue moves straight to the next date.
                        if (0 == stopLossThreshold && price.Close < lastModelTrade.Price)
                            continue;

                        int days = (price.Date - lastModelTrade.TradeDate).Days;
                        // Example: a buy at 50 with threshold 0.1 gives a stop price of 45. A
                        // close of 44 after 31 days with stopLossDays 30 sells; a close of 48 is
                        // below cost but above the stop, so the position is kept.
                        double stopLossPrice = lastModelTrade.Price - lastModelTrade.Price * stopLossThreshold;
                        bool isStopLossCondition = (price.Close < stopLossPrice && days > stopLossDays);
                        if (!isStopLossCondition && price.Close < lastModelTrade.Price)
                            continue;

                        if (isStopLossCondition)
                            modelTrade.Comment = "Stop Loss. price decrease " + string.Format("{0:p}", stopLossThreshold) + ", holding days (" + days + ") >" + stopLossDays;

                        // Proceeds are the held shares times today's close, added to whatever cash
                        // was left after the buy.
                        portfolio.AvailableCash += lastModelTrade.Shares * price.Close;
                        modelTrade.Symbol = price.Symbol;
                        modelTrade.Price = price.Close;
                        // The sell record's share count is the whole cash balance divided by the
                        // close, and GainLoss and Return are measured from that count. Example:
                        // 303 shares bought at 33 (exposure 9,999, cash 1) and sold at 40 give
                        // cash 12,121, 303 shares, a sell exposure of 12,120, GainLoss 2,121 and
                        // Return about 0.212.
                        modelTrade.Shares = (int)(portfolio.AvailableCash / modelTrade.Price);
                        modelTrade.Type = ModelTrade.TradeType.Sell;
                        modelTrade.TradeDate = price.Date;
                        double sellExposure = modelTrade.Price * modelTrade.Shares;
                        modelTrade.GainLoss = sellExposure - lastModelTrade.Exposure;
                        modelTrade.Return = (sellExposure - lastModelTrade.Exposure) / lastModelTrade.Exposure;
                        modelTrade.DaysHeld = days;
                        portfolio.Add(modelTrade);
                        portfolio.HasOpenPosition = false;
                    }
                }
            }
            return portfolio;
        }
        
        /// <summary>
        /// signals decides when to act, while supportSignals and crossoverSignals only gate buys.
        /// There is no stop loss here: a strong sell is ignored while the close is below the buy
        /// price.
        /// </summary>
        public static Portfolio TradeSignals(DateRange tradeDates, Signals signals, Signals supportSignals, Signals crossoverSignals, Prices prices, double initialCash)
        {
            Dictionary<DateTime, Price> priceDictionary = new Dictionary<DateTime, Price>();
            Dictionary<DateTime, Signal> signalDictionary = new Dictionary<DateTime, Signal>();
            Dictionary<DateTime, Signal> supportSignalDictionary = new Dictionary<DateTime, Signal>();
            Dictionary<DateTime, Signal> crossoverSignalDictionary = new Dictionary<DateTime, Signal>();
            // Holds the main signal of the last date that was not skipped; a buy is blocked when
            // that signal was itself a strong buy.
            Signal lastActionSignal = null;
            MDTrace.WriteLine(LogLevel.DEBUG, "[SignalTrader::TradeSignals]");
            Portfolio portfolio = new Portfolio(initialCash);
            int days = 0;
            int tradeCount = 0;
            int avgDays = 0;
            for (int idx = 0; idx < prices.Count; idx++)
            {
                Price price = prices[idx];
                priceDictionary.Add(price.Date, price);
            }
            for (int idx = 0; idx < supportSignals.Count; idx++)
            {
                Signal signal = supportSignals[idx];
                supportSignalDictionary.Add(signal.SignalDate, signal);
            }
            for (int idx = 0; idx < signals.Count; idx++)
            {
                Signal signal = signals[idx];
                signalDictionary.Add(signal.SignalDate, signal);
            }
            for (int idx = 0; idx < crossoverSignals.Count; idx++)
            {
                Signal signal = crossoverSignals[idx];
                crossoverSignalDictionary.Add(signal.SignalDate, signal);
            }
            for (int idx = 0; idx < tradeDates.Count; idx++)
            {
                DateTime currDate = tradeDates[idx];
                if (!priceDictionary.ContainsKey(currDate))
                    continue;
                if (!supportSignalDictionary.ContainsKey(currDate))
                    continue;
                if (!signalDictionary.ContainsKey(currDate))
                    continue;
                if (!crossoverSignalDictionary.ContainsKey(currDate))
                    continue;
                {
                    Signal signal = signalDictionary[currDate];
                    Signal supportSignal = supportSignalDictionary[currDate];
                    Signal crossoverSignal = crossoverSignalDictionary[currDate];
                    Price price = priceDictionary[signal.SignalDate];
                    if (signal.IsStrongBuy() && portfolio.AvailableCash > 0 && !portfolio.HasOpenPosition)
                    {
                        // A skipped buy leaves lastActionSignal unchanged, so a run of strong buys
                        // stays blocked until some other signal passes through and is recorded
                        // below.
                        if (lastActionSignal != null && lastActionSignal.IsStrongBuy()) continue;
                        // A buy is also refused when the crossover series says buy but the support
                        // series does not.
                        if (crossoverSignal.IsBuy() && !supportSignal.IsBuy()) continue;
                        ModelTrade modelTrade = new ModelTrade();
                        modelTrade.Symbol = price.Symbol;
                        modelTrade.Price = price.Close;
                        modelTrade.Shares = (int)(portfolio.AvailableCash / modelTrade.Price);
                        modelTrade.TradeDate = price.Date;
                        modelTrade.Type = ModelTrade.TradeType.Buy;
                        modelTrade.Exposure = modelTrade.Shares * modelTrade.Price;
                        portfolio.AvailableCash -= modelTrade.Price * modelTrade.Shares;
                        portfolio.Add(modelTrade);
                        portfolio.HasOpenPosition = true;

                    }
                    else if (signal.IsStrongSell() && portfolio.HasOpenPosition)
                    {
                        ModelTrade modelTrade = new ModelTrade();
                        ModelTrade lastModelTrade = portfolio.GetLastTrade();
                        // Selling below cost is refused, and the continue also skips the
                        // lastActionSignal update.
                        if (price.Close < lastModelTrade.Price) continue;
                        portfolio.AvailableCash += lastModelTrade.Shares * price.Close;
                        modelTrade.Symbol = price.Symbol;
                        modelTrade.Price = price.Close;
                        modelTrade.Shares = (int)(portfolio.AvailableCash / modelTrade.Price);
                        modelTrade.Type = ModelTrade.TradeType.Sell;
                        modelTrade.TradeDate = price.Date;
                        double sellExposure = modelTrade.Price * modelTrade.Shares;
                        modelTrade.GainLoss = sellExposure - lastModelTrade.Exposure;
                        modelTrade.Return = (sellExposure - lastModelTrade.Exposure) / lastModelTrade.Exposure;
                        modelTrade.DaysHeld = (price.Date - lastModelTrade.TradeDate).Days;
                        portfolio.Add(modelTrade);
                        portfolio.HasOpenPosition = false;
                        ++tradeCount;
                        days += (price.Date - lastModelTrade.TradeDate).Days;
                        avgDays = (days / tradeCount);
                    }
                    // Recorded for every date that reaches this point, whether or not a trade was
                    // made.
                    lastActionSignal = signal;
                }
            }
            return portfolio;
        }
    }
}
