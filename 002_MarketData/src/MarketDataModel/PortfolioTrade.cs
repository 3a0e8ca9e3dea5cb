/*
 * Holds one lot and turns it into a name/value collection and back. ToNVPCollection writes every
 * property as text, and FromNVPCollection looks each one up by the same name. The two lists of
 * names must therefore stay in step, or a property written under one name is not found under the
 * other.
 */
using System;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One lot of the trades table. An Epoch SellDate and a NaN SellPrice mean not sold.
    /// </summary>
    public class PortfolioTrade
    {
        /// <summary>
        /// A new lot reads as not sold unless sell data is set later.
        /// </summary>
        public PortfolioTrade()
        {
            SellDate = Utility.Epoch;
            SellPrice = double.NaN;
        }

        public int TradeId { get; set; }
        public string Symbol { get; set; }
        public DateTime TradeDate { get; set; }
        public double Shares { get; set; }
        public double Price { get; set; }
        public string BuySell { get; set; }
        public string Account { get; set; }
        public string Status { get; set; }
        public double Commission { get; set; }
        public DateTime SellDate { get; set; }
        public double SellPrice { get; set; }

        /// <summary>
        /// The comparison is case-sensitive, so a Status of "open" is neither open nor closed.
        /// </summary>
        public bool IsOpen { get { return "OPEN".Equals(Status); } }
        public bool IsClosed { get { return "CLOSED".Equals(Status); } }

        /// <summary>
        /// Cost basis of the lot: shares times purchase price.
        /// </summary>
        public double Exposure()
        {
            // Commission is not included: 100 shares at 12.5 give 1250.
            return Shares * Price;
        }

        public NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            nvpCollection.Add(new NVP("TradeId", TradeId.ToString()));
            nvpCollection.Add(new NVP("Symbol", Symbol));
            // Dates are written as the current culture's short date, so the time of day is
            // dropped. Numbers below also use the current culture's format.
            nvpCollection.Add(new NVP("TradeDate", TradeDate.ToShortDateString()));
            nvpCollection.Add(new NVP("Shares", Shares.ToString()));
            nvpCollection.Add(new NVP("Price", Price.ToString()));
            nvpCollection.Add(new NVP("BuySell", BuySell));
            nvpCollection.Add(new NVP("Account", Account));
            nvpCollection.Add(new NVP("Status", Status));
            nvpCollection.Add(new NVP("Commission", Commission.ToString()));
            nvpCollection.Add(new NVP("SellDate", SellDate.ToShortDateString()));
            // An unsold lot writes the culture's NaN text here and the Epoch date for SellDate.
            nvpCollection.Add(new NVP("SellPrice", SellPrice.ToString()));
            return nvpCollection;
        }

        public static PortfolioTrade FromNVPCollection(NVPCollection nvpCollection)
        {
            // Starts from the unsold defaults, but every field is then overwritten from the
            // collection.
            PortfolioTrade portfolioTrade = new PortfolioTrade();
            NVPDictionary nvps = nvpCollection.ToDictionary();
            portfolioTrade.TradeId = nvps["TradeId"].Get<int>();
            portfolioTrade.Symbol = nvps["Symbol"].Get<string>();
            portfolioTrade.TradeDate = nvps["TradeDate"].Get<DateTime>();
            portfolioTrade.Shares = nvps["Shares"].Get<double>();
            portfolioTrade.Price = nvps["Price"].Get<double>();
            portfolioTrade.BuySell = nvps["BuySell"].Get<string>();
            portfolioTrade.Account = nvps["Account"].Get<string>();
            portfolioTrade.Status = nvps["Status"].Get<string>();
            portfolioTrade.Commission = nvps["Commission"].Get<double>();
            portfolioTrade.SellDate = nvps["SellDate"].Get<DateTime>();
            portfolioTrade.SellPrice = nvps["SellPrice"].Get<double>();
            return portfolioTrade;
        }
    }
}
