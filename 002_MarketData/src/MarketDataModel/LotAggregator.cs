using System.Linq;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Combines the lots of one symbol bought on the same day in the same account into one lot.
    /// </summary>
    public class LotAggregator
    {
        private LotAggregator()
        {
        }

        /// <summary>
        /// Shares and commissions are summed, the price is the share-weighted average; the rest comes
        /// from the first lot of each group. Order follows the first lot of each group.
        /// </summary>
        public static PortfolioTrades CombineLots(PortfolioTrades portfolioTrades)
        {
            PortfolioTrades combinedTrades = new PortfolioTrades();
            if (portfolioTrades == null)
                return combinedTrades;
            foreach (var lots in portfolioTrades.GroupBy(x => new { x.Symbol, x.Account, x.TradeDate.Date }))
            {
                PortfolioTrade first = lots.First();
                PortfolioTrade combined = new PortfolioTrade();
                combined.TradeId = first.TradeId;
                combined.Symbol = first.Symbol;
                combined.TradeDate = first.TradeDate;
                combined.Account = first.Account;
                combined.BuySell = first.BuySell;
                combined.Status = first.Status;
                combined.SellDate = first.SellDate;
                combined.SellPrice = first.SellPrice;
                combined.Shares = lots.Sum(x => x.Shares);
                combined.Commission = lots.Sum(x => x.Commission);
                combined.Price = 0 == combined.Shares ? first.Price : lots.Sum(x => x.Exposure()) / combined.Shares;
                combinedTrades.Add(combined);
            }
            return combinedTrades;
        }
    }
}
