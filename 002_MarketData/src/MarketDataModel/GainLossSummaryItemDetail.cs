/*
 * Extends a gain/loss summary item with holding detail: lots, shares, exposure, dividend figures,
 * parity and the latest price.
 */
namespace MarketData.MarketDataModel
{
    public class GainLossSummaryItemDetail : GainLoss.GainLossSummaryItem
    {
        public GainLossSummaryItemDetail() { }
        /// <summary>
        /// Copies eight fields of the given item one by one, while the detail properties stay at 0
        /// or null until the caller sets them. A null item throws on the first read.
        /// </summary>
        public GainLossSummaryItemDetail( GainLoss.GainLossSummaryItem gainLossSummaryItem )
        {
            this.Date = gainLossSummaryItem.Date;
            this.Symbol = gainLossSummaryItem.Symbol;
            this.CompanyName = gainLossSummaryItem.CompanyName;
            this.CurrentGainLoss = gainLossSummaryItem.CurrentGainLoss;
            this.PreviousGainLoss = gainLossSummaryItem.PreviousGainLoss;
            this.Change = gainLossSummaryItem.Change;
            this.ChangePercent = gainLossSummaryItem.ChangePercent;
            this.HasStopLimit = gainLossSummaryItem.HasStopLimit;
        }

        public int Lots { get; set; }
        public double Shares { get; set; }
        public double Exposure { get; set; }
        public double DividendYield { get; set; }
        public double AnnualDividend { get; set; }
        public ParityElement ParityElement { get; set; }
        public double AllTimeGainLossPercent { get; set; }
        public double PercentDistanceFromAllTimeGainLossPercent { get; set; }
        public Price LatestPrice { get; set; }
        public double PriceChange { get; set; }
    }
}
