/*
 * Models one price bar for a symbol: open, high, low, close, volume, adjusted close, previous
 * close and the feed it came from. A Price is a mutable set of properties over private fields. The
 * copy constructor and Clone both copy all ten fields, IsValid screens a bar, and ToString writes
 * one CSV row whose columns line up with the static Header. Adding a field means updating the copy
 * constructor and Clone, and also Header and ToString if the field belongs in the output.
 */
using System;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class Price
    {
        /// <summary>
        /// Other is 0, so it is also the value of any default PriceSource; the others follow as 1
        /// to 4, and SourceAsString maps each to its name.
        /// </summary>
        public enum PriceSource { Other=0,BigCharts,Yahoo,Fidelity,Google };
        private string symbol;
        private DateTime date;
        private double open;
        private double high;
        private double low;
        private double close;
        private long volume;
        private double adjClose;
        private double prevClose;
        /// <summary>
        /// Same as the zero value, so a new Price reports Other until Source is set.
        /// </summary>
        private PriceSource source=PriceSource.Other;

        public Price()
        {

        }

        /// <summary>
        /// Copies field by field through the properties, giving the same result as Clone. The
        /// Symbol string reference is shared, which is harmless because strings are immutable.
        /// </summary>
        public Price(Price price)
        {
            this.Symbol = price.Symbol;
            this.Date = price.Date;
            this.Open = price.Open;
            this.High = price.High;
            this.Low = price.Low;
            this.Close = price.Close;
            this.Volume = price.Volume;
            this.AdjClose = price.AdjClose;
            this.PrevClose = price.PrevClose;
            this.Source = price.Source;
        }

        /// <summary>
        /// Builds a fresh Price and copies the same ten values as the copy constructor; the two
        /// must be kept in step when a field is added.
        /// </summary>
        public Price Clone()
        {
            Price price = new Price();

            price.Symbol = this.Symbol;
            price.Date = this.Date;
            price.Open = this.Open;
            price.High = this.High;
            price.Low = this.Low;
            price.Close = this.Close;
            price.Volume = this.Volume;
            price.AdjClose = this.AdjClose;
            price.PrevClose = this.PrevClose;
            price.Source = this.Source;

            return price;
        }
        public PriceSource Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        public string SourceAsString()
        {
            switch (this.Source)
            {
                case PriceSource.Other:
                    return "Other";
                case PriceSource.BigCharts:
                    return "BigCharts";
                case PriceSource.Yahoo:
                    return "Yahoo";
                case PriceSource.Fidelity:
                    return "Fidelity";
                case PriceSource.Google:
                    return "Google";
                default:
                    // Reached only for values outside the declared enum, such as an integer cast
                    // to PriceSource.
                    return Constants.CONST_QUESTION;
            }
        }
        public string Symbol
        {
            set { this.symbol = value; }
            get { return this.symbol; }
        }

        public DateTime Date
        {
            set { this.date = value; }
            get { return this.date; }
        }

        public double Open
        {
            set { this.open = value; }
            get { return this.open; }
        }

        public double High
        {
            set { this.high = value; }
            get { return this.high; }
        }

        public double Low
        {
            set { this.low = value; }
            get { return this.low; }
        }

        public double Close
        {
            set { this.close = value; }
            get { return this.close; }
        }

        public long Volume
        {
            set { this.volume = value; }
            get { return this.volume; }
        }

        public double AdjClose
        {
            set { this.adjClose = value; }
            get { return this.adjClose; }
        }

        /// <summary>
        /// PrevClose is carried through copies, but IsValid does not check it and neither Header
        /// nor ToString includes it.
        /// </summary>
        public double PrevClose
        {
            set { this.prevClose = value; }
            get { return this.prevClose; }
        }
        /// <summary>
        /// A bar is invalid when the symbol is null, the date is one Utility.IsEpoch flags, or any
        /// of open, high, low, close or adjusted close is NaN. Volume and PrevClose are not
        /// checked. Numeric fields default to 0, not NaN, so a bar with a symbol and date but no
        /// prices set still passes.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if( symbol == null)
                    return false;
                if( Utility.IsEpoch(date))
                    return false;
                if( Double.IsNaN(open))
                    return false;
                if( Double.IsNaN(high))
                    return false;
                if( Double.IsNaN(low))
                    return false;
                if( Double.IsNaN( close))
                    return false;
                if (Double.IsNaN(adjClose))
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Nine column names, in the same order in which ToString writes its nine fields.
        /// </summary>
        public static string Header
        {
            get { return "Symbol,Date,Open,High,Low,Close,Volume,Adj Close,Source"; }
        }
        /// <summary>
        /// Prices and adjusted close are formatted to two decimals in the current culture, volume
        /// as a raw integer, and the source through SourceAsString. A null symbol appends nothing,
        /// so the row then starts with a comma.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(symbol).Append(",");
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(this.Date)).Append(",");
            sb.Append(string.Format("{0:0.00}", this.Open)).Append(",");
            sb.Append(string.Format("{0:0.00}", this.High)).Append(",");
            sb.Append(string.Format("{0:0.00}", this.Low)).Append(",");
            sb.Append(string.Format("{0:0.00}", this.Close)).Append(",");
            sb.Append(this.Volume).Append(",");
            sb.Append(string.Format("{0:0.00}",this.AdjClose)).Append(",");
            sb.Append(SourceAsString());
            return sb.ToString();
       }
    }
}
