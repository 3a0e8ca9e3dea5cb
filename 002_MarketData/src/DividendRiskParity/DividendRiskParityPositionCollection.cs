/*
 * A list of dividend risk parity positions that can be built from another list or from portfolio
 * trades. Trades become Position-type entries, and their derived fields stay at default until the
 * generator fills them.
 */
using System.Collections.Generic;
using MarketData.MarketDataModel;

namespace MarketData.DividendRiskParity
{
  public class DividendRiskParityPositionCollection : List<DividendRiskParityPosition>
  {
    public DividendRiskParityPositionCollection() { }

    /// <summary>
    /// Adds the same position instances, so later changes made by the generator show through the
    /// source list.
    /// </summary>
    public DividendRiskParityPositionCollection(List<DividendRiskParityPosition> dividendRiskParityPositions)
    {
      foreach (DividendRiskParityPosition dividendRiskParityPosition in dividendRiskParityPositions)
        this.Add(dividendRiskParityPosition);
    }

    public DividendRiskParityPositionCollection(PortfolioTrades portfolioTrades)
    {
      for (int i = 0; i < portfolioTrades.Count; i++)
      {
        PortfolioTrade portfolioTrade = portfolioTrades[i];

        DividendRiskParityPosition dividendRiskParityPosition = new DividendRiskParityPosition()
        {
          TypeOfPosition = DividendRiskParityPosition.PositionType.Position,
          Symbol = portfolioTrade.Symbol,
          TradeDate = portfolioTrade.TradeDate,
          PurchasePrice = portfolioTrade.Price,
          Shares = portfolioTrade.Shares,
          Exposure = portfolioTrade.Exposure()
        };

        this.Add(dividendRiskParityPosition);
      }
    }
  }
}
