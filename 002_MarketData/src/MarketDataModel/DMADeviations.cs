/*
 * Plain records pairing a symbol and a date with two prices, StDevPrice and CurrentPrice, plus a
 * list type to hold them. Nothing here computes or checks the values; callers set every field.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class DMADeviations : List<DMADeviation>
    {
        public DMADeviations() : base()
        {
        }
    }
    public class DMADeviation
    {
        private string symbol;
        private System.DateTime date;
        private double stdevPrice;
        private double currentPrice;
        public DMADeviation()
        {
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public System.DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// No range is enforced, and the value is 0 until a caller sets it.
        /// </summary>
        public double StDevPrice
        {
            get { return stdevPrice; }
            set { stdevPrice = value; }
        }

        public double CurrentPrice
        {
            get { return currentPrice; }
            set { currentPrice = value; }
        }
    }
}
