/*
 * Holds per-date stochastic rows for a symbol: the bar's prices, the LN, HN, HX and LX values, and
 * PK and PD, which the header labels %K and %D. Stochastics is the list form. Its CSV header's
 * column order matches StochasticElement.ToString, and it can be turned into a date lookup through
 * StochasticElementsByDate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Date-keyed lookup filled by Stochastics.GetBollingerBandElementsByDate.
    /// </summary>
    public class StochasticElementsByDate : Dictionary<DateTime,StochasticElement>
    {

        public StochasticElementsByDate()
        {

        }
    }
    public class Stochastics : List<StochasticElement>
    {
        public static string GetHeader()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Date,").Append("Symbol,").Append("Open,").Append("High,").Append("Low,").Append("Close,").Append("LN,").Append("HN,").Append("HX,").Append("LX,").Append("%K,").Append("%D");
            return sb.ToString();
        }

        /// <summary>
        /// Maps each date to its first element in list order. Later elements with the same date are
        /// ignored, so no duplicate-key exception is thrown.
        /// </summary>
        public StochasticElementsByDate GetBollingerBandElementsByDate()
        {
            StochasticElementsByDate stochastics = new StochasticElementsByDate();
            for (int i = 0; i < Count; i++)
            {
                StochasticElement be = this[i];
                if (!stochastics.ContainsKey(be.Date))
                    stochastics.Add(be.Date, be);
            }
            return stochastics;
        }
    }
    public class StochasticElement
    {
        DateTime date;
        string symbol;
        double open;
        double high;
        double low;
        double close;
        double ln;
        double hn;
        double hx;
        double lx;
        double pd;
        double pk;

        public StochasticElement()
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


        public double LN
        {
            get { return this.ln; }
            set { this.ln = value; }
        }

        public double HN
        {
            get { return this.hn; }
            set { this.hn = value; }
        }
       public double HX
       {
           get { return this.hx; }
           set { this.hx = value; }
       }

        public double LX
        {
            get { return this.lx; }
            set { this.lx = value; }
        }
        public double PD
        {
            get { return this.pd; }
            set { this.pd = value; }
        }

        public double PK
        {
            get { return this.pk; }
            set { this.pk = value; }
        }
        
        /// <summary>
        /// Inclusive on both ends: PK 20 is in the range 20 to 80. A NaN PK, or a low bound above
        /// the high bound, always gives false.
        /// </summary>
        public bool PKInRange(double lowRange, double highRange )
        {
            if (PK >= lowRange && PK <= highRange)
                return true;
            return false;
        }

        /// <summary>
        /// Numbers use default double formatting with no rounding, unlike Price.ToString. PK is
        /// written before PD to match the %K,%D header order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(Date)).Append(",");
            sb.Append(this.Symbol).Append(",");
            sb.Append(this.Open).Append(",");
            sb.Append(this.High).Append(",");
            sb.Append(this.Low).Append(",");
            sb.Append(this.Close).Append(",");
            sb.Append(this.LN).Append(",");
            sb.Append(this.HN).Append(",");
            sb.Append(this.HX).Append(",");
            sb.Append(this.LX).Append(",");
            sb.Append(this.PK).Append(",");
            sb.Append(this.PD);
            return sb.ToString();
        }
    }
}
