/*
 * Holds one symbol's acquirer's multiple, the inputs it was computed from and its rank, and
 * renders them as a CSV row whose column order matches the Heading text.
 */
using System.Linq;
using System.Text;
using MarketData.Utils;

namespace MarketData.Generator
{
    public class AcquirersMultipleItem
    {
        public AcquirersMultipleItem()
        {
        }
        public string Symbol { get; set; }
        public double AcquirersMultiple { get; set; }
        public double MarketCapitalization { get; set; }
        public double EnterpriseValue { get; set; }
        public double OperatingEarnings { get; set; }
        public double DepreciationAndAmortization { get; set; }
        public double TotalRevenue { get; set; }
        public double CostOfRevenue { get; set; }
        public double SGA { get; set; }
        /// <summary>
        /// Set by AcquirersMultipeGenerator to a sorted index, or 0 when the item fails the ranking
        /// screen.
        /// </summary>
        public double Rank { get; set; }
        /// <summary>
        /// Column names in the same order ToString writes the values, meant as the first line of
        /// the CSV output.
        /// </summary>
        public static string Heading
        {
            get
            {
                return "Symbol,MarketCapitalization,AcquirersMultiple,EnterpriseValue,OperatingEarnings,DepreciationAndAmortization,TotalRevenue,CostOfRevenue,SGA,Rank";
            }
        }
        /// <summary>
        /// Every numeric field, Rank included, goes through Utility.FormatNumber with 2 as its
        /// second argument, and the row ends with a comma after Rank.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Symbol).Append(",").Append(MarketData.Utils.Utility.FormatNumber(MarketCapitalization,2)).Append(",").Append(MarketData.Utils.Utility.FormatNumber(AcquirersMultiple,2)).Append(",")
                .Append(MarketData.Utils.Utility.FormatNumber(EnterpriseValue,2)).Append(",");
            builder.Append(MarketData.Utils.Utility.FormatNumber(OperatingEarnings,2)).Append(",")
                .Append(MarketData.Utils.Utility.FormatNumber(DepreciationAndAmortization,2)).Append(",");
            builder.Append(MarketData.Utils.Utility.FormatNumber(TotalRevenue,2))
                .Append(",").Append(MarketData.Utils.Utility.FormatNumber(CostOfRevenue,2)).Append(",");
            builder.Append(MarketData.Utils.Utility.FormatNumber(SGA,2)).Append(",")
                .Append(MarketData.Utils.Utility.FormatNumber(Rank,2)).Append(",");
            return builder.ToString();
        }
    }

}
