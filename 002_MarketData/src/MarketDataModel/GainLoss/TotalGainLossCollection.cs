/*
 * Holds one dated snapshot per item (total gain/loss, exposure, market value, dividends) and a
 * plain list of them built from any sequence. CompareTo looks at Date alone, so List.Sort puts
 * items oldest first. Items of the same date compare equal, and List.Sort is not stable, so their
 * order after sorting is not fixed.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel.GainLoss
{
    /// <summary>
    /// Gain/loss of all lots bought on or before one date, realized ones included; sorts by date.
    /// </summary>
    public class TotalGainLossItem : IComparable<TotalGainLossItem>
    {
        /// <summary>
        /// This form has no dividends argument and sets TotalDividends to 0.
        /// </summary>
        public TotalGainLossItem(DateTime date, double totalGainLoss, double totalGainLossPercent, double totalExposure, double totalMarketValue)
            : this(date, totalGainLoss, totalGainLossPercent, totalExposure, totalMarketValue, 0)
        {
        }

        public TotalGainLossItem(DateTime date, double totalGainLoss, double totalGainLossPercent, double totalExposure, double totalMarketValue, double totalDividends)
        {
            Date = date;
            TotalGainLoss = totalGainLoss;
            TotalGainLossPercent = totalGainLossPercent;
            TotalExposure = totalExposure;
            TotalMarketValue = totalMarketValue;
            TotalDividends = totalDividends;
        }

        public DateTime Date { get; set; }
        public double TotalGainLoss { get; set; }
        public double TotalGainLossPercent { get; set; }
        public double TotalExposure { get; set; }
        public double TotalMarketValue { get; set; }
        public double TotalDividends { get; set; }

        public int CompareTo(TotalGainLossItem other)
        {
            return Date.CompareTo(other.Date);
        }
    }

    public class TotalGainLossCollection : List<TotalGainLossItem>
    {
        public TotalGainLossCollection(IEnumerable<TotalGainLossItem> totalGainLossItems)
            : base(totalGainLossItems)
        {
        }
    }
}
