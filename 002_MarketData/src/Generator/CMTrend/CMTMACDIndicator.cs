/*
 * Decides whether a symbol is in a MACD downtrend on a trade date. It pulls cached prices, builds
 * MACD values and signals from them, and checks the first MACDSignalDays signals for weak or
 * strong sells. The private constructor leaves only the static method for use.
 */
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator.Indicators;
using MarketData.MarketDataModel;
using System;
using System.Linq;

namespace MarketData.Generator.CMTrend
{
    public class CMTMACDIndicator : object
    {
        private CMTMACDIndicator()
        {
        }

        public static bool IsMACDDowntrend(DateTime tradeDate, string symbol, CMTParams parameters)
        {
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, parameters.MACDSignalDays * 3);

            // A missing price series, or one whose first entry is not dated on the trade date,
            // counts as a downtrend.
            if (prices == null || prices.Count == 0 || prices[0].Date.Date != tradeDate.Date)
            {
                return true;
            }

            MACDSetup macdSetup = new MACDSetup(parameters.MACDSetup);
            MACDSignals macdSignals = MACDGenerator.GenerateMACD(prices, macdSetup);

            Signals signals = SignalGenerator.GenerateSignals(macdSignals);
            // With MACDSignalDays = 10, 30 prices were fetched and at most the first 10 signals
            // are checked.
            signals = new Signals(signals.Take(parameters.MACDSignalDays).ToList());

            int weakSells = signals.Cast<Signal>().Where(signal => signal.IsWeakSell()).Count();
            int strongSells = signals.Cast<Signal>().Where(signal => signal.IsStrongSell()).Count();

            if (parameters.MACDRejectWeakSells && weakSells > 0)
                return true;
            else if (parameters.MACDRejectStrongSells && strongSells > 0)
                return true;
            else
                return false;
        }


    }
}
