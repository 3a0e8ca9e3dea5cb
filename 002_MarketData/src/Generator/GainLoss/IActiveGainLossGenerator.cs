/*
 * Declares a contract that turns portfolio trades into a gain/loss collection, optionally limited
 * by a reference date.
 */
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.Utils;
using System;
using System.Data.SqlClient;

namespace MarketData.Generator.GainLoss
{
    public interface IActiveGainLossGenerator
    {
        GainLossCollection GenerateGainLoss(PortfolioTrades portfolioTrades, DateTime? maxDateRef = null);
    }
}
