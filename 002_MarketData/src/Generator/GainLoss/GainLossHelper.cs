/*
 * Computes one trade's gain/loss, market value, cost basis and exposure as of a holding date, and
 * every method returns null when that date is before the trade date. The GetTotal methods keep a
 * sold trade at its sale value for every later date, so portfolio sums still include realized
 * results. The Get methods instead return null after a recorded sell date, treating a SellDate
 * equal to Utility.Epoch as no sale. While a trade is held, value comes from the close in
 * LocalPriceCache, which must already hold the symbol; a missing price is logged and gives null.
 */
using MarketData.Cache;
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;

namespace MarketData.Generator.GainLoss
{
    public class GainLossHelper
    {

        /// <summary>
        /// The private constructor leaves only the static methods for use.
        /// </summary>
        private GainLossHelper()
        { }


        /// <summary>
        /// Marks to market while the trade is open or is sold after holdingDate; from the sell date
        /// on it returns the realized gain from SellPrice. For example, 10 shares bought at 20 give
        /// 50 at a close of 25, and 100 for every date from a sale at 30 onward.
        /// </summary>
        public static double? GetTotalGainLoss(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            else if (portfolioTrade.IsOpen ||
                (portfolioTrade.IsClosed && portfolioTrade.SellDate > holdingDate))
            {

                Price priceInfo = LocalPriceCache.GetInstance().GetPrice(portfolioTrade.Symbol, holdingDate);
                if (priceInfo == null)
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format("No price for {0} on {1}", portfolioTrade.Symbol, Utility.DateTimeToStringMMHDDHYYYY(holdingDate)));

                if (priceInfo == null)
                    return null;

                return (priceInfo.Close * portfolioTrade.Shares) - (portfolioTrade.Shares * portfolioTrade.Price);
            }
            else
                return (portfolioTrade.SellPrice * portfolioTrade.Shares) - (portfolioTrade.Price * portfolioTrade.Shares);
        }

        /// <summary>
        /// Uses the same branching as GetTotalGainLoss: close * shares while held, and SellPrice *
        /// shares from the sell date on.
        /// </summary>
        public static double? GetTotalMarketValue(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {


            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;

            // check sell date
            if (portfolioTrade.IsOpen ||
                (portfolioTrade.IsClosed && portfolioTrade.SellDate > holdingDate))
            {
                Price priceInfo = LocalPriceCache.GetInstance().GetPrice(portfolioTrade.Symbol, holdingDate);
                if (priceInfo == null)
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format("No price for {0} on {1}", portfolioTrade.Symbol, Utility.DateTimeToStringMMHDDHYYYY(holdingDate)));

                if (priceInfo == null)
                    return null;

                return (priceInfo.Close * portfolioTrade.Shares);
            }
            else
                return (portfolioTrade.SellPrice * portfolioTrade.Shares);

        }

        /// <summary>
        /// Exposure and total cost basis are both shares * buy price from the trade date on,
        /// whether or not the trade has been sold.
        /// </summary>
        public static double? GetTotalExposure(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            return portfolioTrade.Shares * portfolioTrade.Price;
        }

        public static double? GetTotalCostBasis(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            else
                return portfolioTrade.Price * portfolioTrade.Shares;
        }



        /// <summary>
        /// On the sell date, or on any date when SellDate equals TradeDate, the gain uses
        /// SellPrice; otherwise it uses the close for holdingDate.
        /// </summary>
        public static double? GetGainLoss(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            // sell date specified and holding date is after sell date, we don't include this
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && holdingDate > portfolioTrade.SellDate)
                return null;
            // now SellDate could be null so we will look at price
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && holdingDate.Equals(portfolioTrade.SellDate))
                return (portfolioTrade.SellPrice * portfolioTrade.Shares) - (portfolioTrade.Price * portfolioTrade.Shares);
            else if (portfolioTrade.SellDate.Equals(portfolioTrade.TradeDate))
                return (portfolioTrade.SellPrice * portfolioTrade.Shares) - (portfolioTrade.Price * portfolioTrade.Shares);
            else
            {
                Price priceInfo = LocalPriceCache.GetInstance().GetPrice(portfolioTrade.Symbol, holdingDate);
                if (priceInfo == null)
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format("No price for {0} on {1}", portfolioTrade.Symbol, Utility.DateTimeToStringMMHDDHYYYY(holdingDate)));

                if (priceInfo == null)
                    return null;

                return (priceInfo.Close * portfolioTrade.Shares) - (portfolioTrade.Shares * portfolioTrade.Price);

            }

        }

        /// <summary>
        /// Unlike GetGainLoss, a trade is valued at the close even on its sell date; only a trade
        /// whose SellDate equals TradeDate uses SellPrice.
        /// </summary>
        public static double? GetMarketValue(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {


            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            // sell date specified and holding date is after sell date, we don't include this
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && holdingDate > portfolioTrade.SellDate)
                return null;


            // check sell date
            if (portfolioTrade.SellDate.Equals(portfolioTrade.TradeDate))
                return portfolioTrade.SellPrice * portfolioTrade.Shares;
            else
            {
                Price priceInfo = LocalPriceCache.GetInstance().GetPrice(portfolioTrade.Symbol, holdingDate);
                if (priceInfo == null)
                    MDTrace.WriteLine(LogLevel.DEBUG,
                        string.Format("No price for {0} on {1}", portfolioTrade.Symbol, Utility.DateTimeToStringMMHDDHYYYY(holdingDate)));

                if (priceInfo == null)
                    return null;

                return portfolioTrade.Shares * priceInfo.Close;
            }


        }

        /// <summary>
        /// Cost basis is shares * buy price from the trade date through the sell date inclusive, or
        /// from the trade date on when SellDate equals Utility.Epoch.
        /// </summary>
        public static double? GetCostBasis(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            // sell date specified and holding date is after sell date, we don't include this
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && holdingDate > portfolioTrade.SellDate)
                return null;


            return portfolioTrade.Price * portfolioTrade.Shares;


        }

        /// <summary>
        /// Uses the same date window as GetCostBasis and also gives shares * buy price.
        /// </summary>
        public static double? GetExposure(DateTime holdingDate, PortfolioTrade portfolioTrade)
        {
            // this cannot be negative
            if (holdingDate < portfolioTrade.TradeDate)
                return null;
            // sell date specified and holding date is after sell date, we don't include this
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && holdingDate > portfolioTrade.SellDate)
                return null;


            return portfolioTrade.Shares * portfolioTrade.Price;


        }


    }
}
