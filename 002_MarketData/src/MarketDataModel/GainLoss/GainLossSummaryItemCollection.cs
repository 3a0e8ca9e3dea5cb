using System;
using System.Collections.Generic;
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator.GainLoss;
using MarketData.Utils;

namespace MarketData.MarketDataModel.GainLoss
{
    /// <summary>
    /// One symbol's gain/loss on a date against its previous pricing date.
    /// </summary>
    public class GainLossSummaryItem
    {
        public DateTime Date { get; set; }
        public string Symbol { get; set; }
        public string CompanyName { get; set; }
        public double CurrentGainLoss { get; set; }
        public double PreviousGainLoss { get; set; }
        public double Change { get; set; }
        public double ChangePercent { get; set; }
        public bool HasStopLimit { get; set; }
    }

    public class GainLossSummaryItemCollection : List<GainLossSummaryItem>
    {
        /// <summary>
        /// One item per symbol held on its latest pricing date on or before the given date (a lot sold
        /// that day counts with its realized gain), against the same lots on the pricing date before;
        /// symbols not held or not priced by then are left out.
        /// </summary>
        public GainLossSummaryItemCollection(PortfolioTrades portfolioTrades, DateTime date)
        {
            if (portfolioTrades == null || portfolioTrades.Count == 0)
                return;
            LocalPriceCache.GetInstance().Add(portfolioTrades);
            foreach (string symbol in portfolioTrades.Symbols)
            {
                PortfolioTrades symbolTrades = portfolioTrades.FilterSymbol(symbol);
                DateTime currentDate = PricingDA.GetLatestDateOnOrBefore(symbol, date);
                if (Utility.IsEpoch(currentDate))
                    continue;
                DateTime previousDate = PricingDA.GetLatestDateOnOrBefore(symbol, currentDate.AddDays(-1));
                double? currentGainLoss = null;
                double previousGainLoss = 0;
                foreach (PortfolioTrade portfolioTrade in symbolTrades)
                {
                    double? tradeGainLoss = GainLossHelper.GetGainLoss(currentDate, portfolioTrade);
                    if (tradeGainLoss == null)
                        continue;
                    currentGainLoss = (currentGainLoss ?? 0) + tradeGainLoss.Value;
                    previousGainLoss += GainLossHelper.GetGainLoss(previousDate, portfolioTrade) ?? 0;
                }
                if (currentGainLoss == null)
                    continue;
                GainLossSummaryItem item = new GainLossSummaryItem();
                item.Date = currentDate;
                item.Symbol = symbol;
                item.CompanyName = PricingDA.GetNameForSymbol(symbol);
                item.CurrentGainLoss = currentGainLoss.Value;
                item.PreviousGainLoss = previousGainLoss;
                item.Change = item.CurrentGainLoss - item.PreviousGainLoss;
                item.ChangePercent = 0 == item.PreviousGainLoss ? 0 : item.Change / Math.Abs(item.PreviousGainLoss) * 100;
                item.HasStopLimit = PortfolioDA.HasStopLimit(symbol);
                Add(item);
            }
        }
    }
}
