/*
 * Holds one set of analyst price targets for a symbol on a date and writes it as a comma-separated
 * row whose columns match Header.
 */
using System;
using System.Linq;
using System.Text;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Store the anaylst price target.
    /// </summary>
    public class AnalystPriceTarget
    {
        /// <summary>
        /// Plain fields behind the pass-through properties; the setters do no validation, so any
        /// double, NaN included, is kept as given.
        /// </summary>
        DateTime date;
        string symbol;
        double meanTargetPrice;
        double medianTargetPrice;
        double highTargetPrice;
        double lowTargetPrice;

        public AnalystPriceTarget()
        {
        }

        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }

        public String Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                symbol = value;
            }
        }

        public double MeanTargetPrice
        {
            get
            {
                return meanTargetPrice;
            }
            set
            {
                meanTargetPrice = value;
            }
        }

        public double MedianTargetPrice
        {
            get
            {
                return medianTargetPrice;
            }
            set
            {
                medianTargetPrice = value;
            }
        }

        public double HighTargetPrice
        {
            get
            {
                return highTargetPrice;
            }
            set
            {
                highTargetPrice = value;
            }
        }

        public double LowTargetPrice
        {
            get
            {
                return lowTargetPrice;
            }
            set
            {
                lowTargetPrice = value;
            }
        }
        /// <summary>
        /// Header builds a new string on each read and lists the six columns in the same order
        /// ToString writes them, so a change to one needs the same change to the other.
        /// </summary>
        public static string Header
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Date").Append(",");
                sb.Append("Symbol").Append(",");
                sb.Append("MeanTargetPrice").Append(",");
                sb.Append("MedianTargetPrice").Append(",");
                sb.Append("HighTargetPrice").Append(",");
                sb.Append("LowTargetPrice");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Date goes through Utility.DateTimeToStringMMSDDSYYYY and each target price is rounded to
        /// two decimals by the 0.00 format, so 123.456 becomes 123.46 and 7 becomes 7.00.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(MarketData.Utils.Utility.DateTimeToStringMMSDDSYYYY(Date)).Append(",");
            // Reads the symbol field directly; a null symbol appends nothing and leaves that
            // column empty.
            sb.Append(symbol).Append(",");
            sb.Append(String.Format("{0:0.00}", MeanTargetPrice)).Append(",");
            sb.Append(String.Format("{0:0.00}", MedianTargetPrice)).Append(",");
            sb.Append(String.Format("{0:0.00}", HighTargetPrice)).Append(",");
            sb.Append(String.Format("{0:0.00}", LowTargetPrice));
            return sb.ToString();
        }
    }
}
