using System;
using MarketData.DataAccess;
using MarketData.MarketDataModel;

namespace MarketData.Generator
{
    /// <summary>
    /// Break-even (parity) price of a symbol's lots: the close at which their gain/loss is zero.
    /// </summary>
    public class ParityGenerator
    {
        private ParityGenerator()
        {
        }

        /// <summary>
        /// Parity of the symbol's open lots against its latest price; null without open lots or price.
        /// </summary>
        public static ParityElement GenerateBreakEven(string symbol)
        {
            PortfolioTrades portfolioTrades = PortfolioDA.GetOpenTradesSymbol(symbol);
            if (portfolioTrades == null || portfolioTrades.Count == 0)
                return null;
            Price price = PricingDA.GetPrice(symbol, PricingDA.GetLatestDate(symbol));
            Price parityPrice = GenerateGainLossValue(portfolioTrades, price);
            if (parityPrice == null)
                return null;
            ParityElement parityElement = new ParityElement();
            parityElement.Symbol = symbol;
            parityElement.PricingDate = price.Date;
            parityElement.ParityOffsetPrice = parityPrice.Close;
            parityElement.ParityOffsetPercent = (parityPrice.Close - price.Close) / price.Close;
            return parityElement;
        }

        /// <summary>
        /// Close on the price's date at which the trades' gain/loss is zero, from two points of that
        /// linear gain/loss; null when they have none there (none held, or more than one symbol).
        /// </summary>
        public static Price GenerateGainLossValue(PortfolioTrades portfolioTrades, Price price)
        {
            if (portfolioTrades == null || portfolioTrades.Count == 0 || price == null)
                return null;
            Price parityPrice = price.Clone();
            double? gainLoss = portfolioTrades.GetGainLoss(parityPrice);
            parityPrice.Close = price.Close + 1;
            double? gainLossUp = portfolioTrades.GetGainLoss(parityPrice);
            if (gainLoss == null || gainLossUp == null || gainLossUp.Value == gainLoss.Value)
                return null;
            parityPrice.Close = price.Close - gainLoss.Value / (gainLossUp.Value - gainLoss.Value);
            parityPrice.Open = 0;
            parityPrice.High = 0;
            parityPrice.Low = 0;
            parityPrice.AdjClose = 0;
            parityPrice.Volume = 0;
            return parityPrice;
        }
    }
}
