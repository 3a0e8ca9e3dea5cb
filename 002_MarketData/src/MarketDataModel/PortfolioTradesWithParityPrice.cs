/*
 * Pairs a set of portfolio trades with one parity price, storing both as given without checking
 * for null.
 */
namespace MarketData.MarketDataModel
{
    public class PortfolioTradesWithParityPrice
    {
        public PortfolioTradesWithParityPrice(PortfolioTrades portfolioTrades, Price parityPrice)
        {
            this.Trades = portfolioTrades;
            this.ParityPrice = parityPrice;
        }


        public Price ParityPrice { get; set; }
        public PortfolioTrades Trades { get; set; }
    }
}
