/*
 * One day's RSI calculation for a symbol. It runs from the closing price and its change, through
 * gain, loss and their averages, to RS and RSI, plus the number of days used. Header and ToString
 * produce a matching eleven-column CSV header and row.
 */
using MarketData.Utils;
using System;
using System.Linq;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class RSIElement
    {
        public string Symbol { get; set; }
        public DateTime Date { get; set; }
        public double Close { get; set; }
        public double Change { get; set; }
        public double Gain { get; set; }
        public double Loss { get; set; }
        public double AverageGain { get; set; }
        public double AverageLoss { get; set; }
        public double RS { get; set; }
        public double RSI { get; set; }
        public int RSIDays { get; set; }

        /// <summary>
        /// The column order here must stay in step with the fields written by ToString.
        /// </summary>
        public static string Header()
        {
            string strHeader = "Symbol,Date,Close,Change,Gain,Loss,AverageGain,AverageLoss,RS,RSI,RSIDays";
            return strHeader;
        }
        /// <summary>
        /// Every field is wrapped with Utility.AddQuotes. Prices, changes, gains and losses use
        /// FormatCurrency. RS and RSI use FormatNumber with 3 as the second argument, and RSIDays
        /// uses FormatNumber with one argument.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utility.AddQuotes(Symbol)).Append(",");
            sb.Append(Utility.AddQuotes(Utility.DateTimeToStringMMHDDHYYYY(Date))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(Close))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(Change))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(Gain))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(Loss))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(AverageGain))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(AverageLoss))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatNumber(RS, 3))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatNumber(RSI, 3))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatNumber(RSIDays)));
            return sb.ToString();
        }
    }
}
