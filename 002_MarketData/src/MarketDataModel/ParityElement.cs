/*
 * Holds a symbol's parity offset price and percent for a pricing date and formats them as a short
 * label.
 */
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class ParityElement
    {
        public string Symbol { get; set; }
        public DateTime PricingDate { get; set; }
        public double ParityOffsetPrice { get; set; }
        public double ParityOffsetPercent { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Produces text like "Even @<price> (+<percent>)". The plus sign is added only when
            // the percent is above zero, so zero shows no sign.
            sb.Append("Even @")
                .Append(Utils.Utility.FormatCurrency(this.ParityOffsetPrice))
                .Append(" (")
                .Append( this.ParityOffsetPercent > 0.0 ? "+" : "")
                .Append(Utils.Utility.FormatPercent(this.ParityOffsetPercent))
                .Append(")");

            return sb.ToString();
        }
    }
}
