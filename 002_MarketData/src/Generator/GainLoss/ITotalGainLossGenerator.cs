/*
 * Declares two ways to build total gain/loss from trades: from the trades alone, or with dividend
 * payments also supplied.
 */
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using System;

namespace MarketData.Generator.GainLoss
{
    public interface ITotalGainLossGenerator
    {
        TotalGainLossCollection GenerateTotalGainLoss(PortfolioTrades portfolioTrades, DateTime? maxDateRef = null);
        TotalGainLossCollection GenerateTotalGainLossWithDividends(PortfolioTrades portfolioTrades, DividendPayments dividendPayments, DateTime? maxDateRef = null);
    }
}
