/*
 * Holds one dated price bar for a symbol (open, high, low, close and volume) together with six
 * further numeric values that are only stored and printed here, never computed. It renders the
 * whole row as one comma-separated line. Every field is reached through a plain get/set property,
 * so callers fill an instance after construction.
 */
using System;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class BollingerBandElement
    {
        /// <summary>
        /// All fields start at their type defaults (DateTime.MinValue, null, 0) until set, and
        /// nothing here checks that High is at least Low or that any value is in range.
        /// </summary>
        private DateTime date;
        private string symbol;
        private double open;
        private double high;
        private double low;
        private double close;
        private long volume;
        private double smaN;
        private double stdevN;
        private double k;
        private double l;
        private double kl1;
        private double lp1;

        public BollingerBandElement()
        {
        }

        public DateTime Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        public string Symbol
        {
            get { return this.symbol; }
            set { this.symbol = value; }
        }

        public double Open
        {
            get { return this.open; }
            set { this.open = value; }
        }

        public double High
        {
            get { return this.high; }
            set { this.high = value; }
        }

        public double Low
        {
            get { return this.low; }
            set { this.low = value; }
        }

        public double Close
        {
            get { return this.close; }
            set { this.close = value; }
        }

        public double SMAN
        {
            get { return this.smaN; }
            set { this.smaN = value; }
        }

        public double StDevN
        {
            get { return this.stdevN; }
            set { this.stdevN = value; }
        }

        public long Volume
        {
            get { return this.volume; }
            set { this.volume = value; }
        }

        public double K
        {
            get { return this.k; }
            set { this.k = value; }
        }

        public double L
        {
            get { return this.l; }
            set { this.l = value; }
        }

        public double KL1
        {
            get { return this.kl1; }
            set { this.kl1 = value; }
        }

        public double LP1
        {
            get { return this.lp1; }
            set { this.lp1 = value; }
        }

        /// <summary>
        /// Writes thirteen columns with no header and no quoting, so a Symbol containing a comma
        /// would shift every later column, and a null Symbol leaves its column empty. The columns
        /// follow the field declarations rather than the property order: Volume comes right after
        /// Close, before SMAN.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The date goes through the shared Utility formatter, while the numbers use
            // StringBuilder's default formatting, which follows the current culture.
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(this.Date)).Append(",");
            sb.Append(this.Symbol).Append(",");
            sb.Append(this.Open).Append(",");
            sb.Append(this.High).Append(",");
            sb.Append(this.Low).Append(",");
            sb.Append(this.Close).Append(",");
            sb.Append(this.Volume).Append(",");
            sb.Append(this.SMAN).Append(",");
            sb.Append(this.StDevN).Append(",");
            sb.Append(this.K).Append(",");
            sb.Append(this.L).Append(",");
            sb.Append(this.KL1).Append(",");
            sb.Append(this.LP1);
            return sb.ToString();
        }
    }
}
