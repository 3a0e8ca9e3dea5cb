/*
 * Holds one analyst rating for a symbol, with the firm, rating type, change text, price target and
 * an upgrade percentile, and renders it as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Wrap an analyst rating
    /// </summary>
    public class AnalystRating
    {
        /// <summary>
        /// Backing fields; only symbol is altered on assignment, and every other setter stores its
        /// value as given.
        /// </summary>
        DateTime date;
        string symbol;
        string brokerageFirm;
        string type;
        string ratingsChange;
        double priceTarget;
        string companyName;
        double upgradePercentile;

        public AnalystRating()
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

        public string Symbol
        {
            get
            {
                return symbol;
            }
            // Trimming strips surrounding whitespace, so " ABC " is stored as "ABC"; because Trim
            // is called on the incoming value, assigning null throws NullReferenceException.
            set
            {
                symbol = value.Trim();
            }
        }

        public string CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {
                companyName = value;
            }
        }

        public string BrokerageFirm
        {
            get
            {
                return brokerageFirm;
            }
            set
            {
                brokerageFirm = value;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string RatingsChange
        {
            get
            {
                return ratingsChange;
            }
            set
            {
                ratingsChange = value;
            }
        }

        public double PriceTarget
        {
            get
            {
                return priceTarget;
            }
            set
            {
                priceTarget = value;
            }
        }

        public double UpgradePercentile
        {
            get
            {
                return upgradePercentile;
            }
            set
            {
                upgradePercentile = value;
            }
        }
        /// <summary>
        /// The line has six columns: symbol, company, firm, type, ratings change and the price
        /// target formatted by Utility.FormatCurrency; Date and UpgradePercentile are not written.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Null string properties append nothing, so missing values show as empty columns
            // between commas.
            sb.Append(Symbol).Append(",");
            sb.Append(CompanyName).Append(",");
            sb.Append(BrokerageFirm).Append(",");
            sb.Append(Type).Append(",");
            sb.Append(RatingsChange).Append(",");
            sb.Append(MarketData.Utils.Utility.FormatCurrency(PriceTarget));
            return sb.ToString();
        }
    }
}
