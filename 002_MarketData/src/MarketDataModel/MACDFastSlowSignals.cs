/*
 * A plain container: no member computes anything. Whoever builds it sets Symbol, the date range
 * and both condensed Signals, and those Signals stay null otherwise. Each per-date row holds the
 * MACD and signal line of each setup side by side.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Slow and fast MACD per date for one symbol, with the condensed signals of each.
    /// </summary>
    public class MACDFastSlowSignals : List<MACDFastSlowSignal>
    {
        public MACDFastSlowSignals()
        {
        }

        public MACDFastSlowSignals(IEnumerable<MACDFastSlowSignal> signals)
            : base(signals)
        {
        }

        public string Symbol { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ThruDate { get; set; }
        public Signals SlowCondensedSignals { get; set; }
        public Signals FastCondensedSignals { get; set; }
    }

    public class MACDFastSlowSignal
    {
        public MACDFastSlowSignal()
        {
        }

        public DateTime Date { get; set; }
        public double MACDSlow { get; set; }
        public double SignalSlow { get; set; }
        public double MACDFast { get; set; }
        public double SignalFast { get; set; }
    }
}
