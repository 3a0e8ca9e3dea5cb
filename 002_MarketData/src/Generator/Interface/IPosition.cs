/*
 * Describes a held position as read/write properties: symbol, purchase and sell dates, current and
 * purchase prices, share count, stop limits and a risk value.
 */
using MarketData.MarketDataModel;
using System;

namespace MarketData.Generator.Interface
{
    public interface IPosition
    {
        string Symbol { get; set; }
        DateTime PurchaseDate { get; set; }
        DateTime SellDate { get; set; }
        double CurrentPrice { get; set; }
        double PurchasePrice { get; set; }
        double TrailingStopLimit { get; set; }
        double InitialStopLimit { get; set; }
        double PositionRiskPercentDecimal { get; set; }
        double Shares { get; set; }
    }
}
