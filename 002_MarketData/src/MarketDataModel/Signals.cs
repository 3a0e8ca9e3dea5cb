/*
 * Models dated buy and sell signals for a ticker, and lists of them. Signals filters a list by
 * indicator and collapses repeated indicators with CondenseSignals.
 * SignalComparatorByDateDescending orders signals newest first for sorting. Signal holds ticker,
 * date, indicator and a free-text reason, with helpers that group the four strengths into buy and
 * sell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class Signals : List<Signal>
    {
        public Signals()
        {

        }

        public Signals(List<Signal> signals )
        {
            foreach (var signal in signals) this.Add(signal);
        }
        /// <summary>
        /// Each filter property builds a new Signals on every read, holding the same Signal objects
        /// in their original order. The result is never null, just empty when nothing matches.
        /// </summary>
        public Signals WeakBuySignals
        {
            get
            {
                var values = this.Cast<Signal>().Where(signal => signal.SignalIndicator.Equals(Signal.Indicator.WeakBuy));
                if ( values.Count()==0)
                    return new Signals();
                return new Signals(values.ToList());
            }
        }
        public Signals WeakSellSignals
        {
            get
            {
                var values = this.Cast<Signal>().Where(signal => signal.SignalIndicator.Equals(Signal.Indicator.WeakSell));
                if (values.Count() == 0)
                    return new Signals();
                return new Signals(values.ToList());
            }
        }

        public Signals StrongBuySignals
        {
            get
            {
                var values = this.Cast<Signal>().Where(signal => signal.SignalIndicator.Equals(Signal.Indicator.StrongBuy));
                if (values.Count() == 0)
                    return new Signals();
                return new Signals(values.ToList());
            }
        }

        public Signals StrongSellSignals
        {
            get
            {
                var values = this.Cast<Signal>().Where(signal => signal.SignalIndicator.Equals(Signal.Indicator.StrongSell));
                if (values.Count() == 0)
                    return new Signals();
                return new Signals(values.ToList());
            }
        }

        /// <summary>
        /// Keeps the first signal and each later one whose indicator differs from the last kept
        /// signal, so each run collapses to its first entry: WB, WB, SB, SB, WB becomes WB, SB, WB.
        /// Works in list order, so the list must be sorted first if date order matters. An empty
        /// list gives an empty result.
        /// </summary>
        public Signals CondenseSignals()
        {
            Signal prevSignal = null;
            Signals condensedSignals = new Signals();
            for (int i=0;i<Count;i++)
            {
                Signal signal = this[i];
                if (i == 0)
                {
                    prevSignal = signal;
                    condensedSignals.Add(signal); 
                    continue;
                }

                if (signal.SignalIndicator.Equals(prevSignal.SignalIndicator))
                    continue;

                condensedSignals.Add(signal);
                prevSignal = signal;
            }
            return condensedSignals;
        }
    }

    /// <summary>
    /// Reverses the usual comparison, so List.Sort with this comparer puts the latest SignalDate
    /// first.
    /// </summary>
    public class SignalComparatorByDateDescending : IComparer<Signal>
    {
        public int Compare(Signal v1, Signal v2)
        {
            return (v2.SignalDate.CompareTo(v1.SignalDate));
        }
    }   

    public class Signal
    {
        string ticker;
        /// <summary>
        /// StrongBuy is 0, so a Signal made with the default constructor reports StrongBuy until
        /// SignalIndicator is set.
        /// </summary>
        public enum Indicator { StrongBuy = 0, WeakBuy, WeakSell, StrongSell,Neutral};
        Indicator indicator;
        DateTime signalDate;


        string reason;
        public Signal()
        {

        }
        public Signal( string ticker, DateTime signalDate, Indicator indicator)
        {
            this.ticker = ticker;
            this.signalDate = signalDate;
            this.indicator = indicator;
        }

        public string Ticker
        {
            set { this.ticker = value; }
            get { return this.ticker; }
        }

        public Indicator SignalIndicator
        {
            set { this.indicator = value; }
            get { return this.indicator; }
        }

        /// <summary>
        /// Two-letter codes used by ToString; ?? is returned only for values outside the enum.
        /// </summary>
        public string SignalIndicatorString
        {
            get
            {
                if (indicator == Indicator.StrongBuy)
                    return "SB";
                else if (indicator == Indicator.WeakBuy)
                    return "WB";
                else if (indicator == Indicator.WeakSell)
                    return "WS";
                else if (indicator == Indicator.StrongSell)
                    return "SS";
                else if (indicator == Indicator.Neutral)
                    return "NE";
                else
                    return "??";
            }
        }

        public DateTime SignalDate
        {
            set { this.signalDate = value; }
            get { return this.signalDate; }
        }

        
        public bool IsWeakBuy()
        {
            return (Indicator.WeakBuy == this.indicator);
        }

        public bool IsWeakSell()
        {
            return (Indicator.WeakSell == this.indicator);
        }

        public bool IsStrongBuy()
        {
            return (this.indicator == Indicator.StrongBuy);
        }

        public bool IsStrongSell()
        {
            return (Indicator.StrongSell == this.indicator);
        }

        /// <summary>
        /// Neutral counts as neither buy nor sell.
        /// </summary>
        public bool IsSell()
        {
            if (IsStrongSell() || IsWeakSell())
                return true;
            return false;
        }

        public bool IsBuy()
        {
            if (IsStrongBuy() || IsWeakBuy())
                return true;
            return false;
        }

        public bool IsNeutral()
        {
            return (Indicator.Neutral == this.indicator);
        }
    

        public string Reason
        {
            get { return this.reason; }
            set { this.reason = value;}
        }
        /// <summary>
        /// Ticker, date and indicator code joined by commas; Reason is not written.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(ticker).Append(Constants.CH_COMMA).Append(Utility.DateTimeToStringMMSDDSYYYY(signalDate))
                .Append(Constants.CH_COMMA).Append(this.SignalIndicatorString);
            return sb.ToString();
        }

    }
}
