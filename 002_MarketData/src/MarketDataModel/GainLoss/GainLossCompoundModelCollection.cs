using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel.GainLoss
{
    /// <summary>
    /// The active and the total gain/loss of one date side by side.
    /// </summary>
    public class GainLossCompoundModel
    {
        public DateTime Date { get; set; }
        public double ActiveGainLoss { get; set; }
        public double ActiveGainLossPercent { get; set; }
        public double ActiveExposure { get; set; }
        public double TotalGainLoss { get; set; }
        public double TotalGainLossPercent { get; set; }
        public double TotalExposure { get; set; }
        public double TotalMarketValue { get; set; }
        public double TotalDividends { get; set; }
    }

    public class GainLossCompoundModelCollection : List<GainLossCompoundModel>
    {
        public GainLossCompoundModelCollection(List<GainLossCompoundModel> items)
            : base(items)
        {
        }

        /// <summary>
        /// Joins the two series on date, in date order; dates found in only one series are left out.
        /// </summary>
        public GainLossCompoundModelCollection(GainLossCollection gainLoss, TotalGainLossCollection totalGainLoss)
        {
            // A null series gives an empty collection rather than an exception.
            if (gainLoss == null || totalGainLoss == null)
                return;
            // ToDictionary throws on a duplicate date, so the total series must hold each date at
            // most once. The gain/loss series may repeat a date, and each copy then joins the same
            // total.
            Dictionary<DateTime, TotalGainLossItem> totalByDate = totalGainLoss.ToDictionary(x => x.Date);
            // OrderBy is stable, so items of one date keep their input order.
            foreach (GainLossItem item in gainLoss.OrderBy(x => x.Date))
            {
                if (!totalByDate.ContainsKey(item.Date))
                    continue;
                TotalGainLossItem total = totalByDate[item.Date];
                GainLossCompoundModel model = new GainLossCompoundModel();
                model.Date = item.Date;
                model.ActiveGainLoss = item.GainLoss;
                model.ActiveGainLossPercent = item.GainLossPercent;
                model.ActiveExposure = item.Exposure;
                model.TotalGainLoss = total.TotalGainLoss;
                model.TotalGainLossPercent = total.TotalGainLossPercent;
                model.TotalExposure = total.TotalExposure;
                model.TotalMarketValue = total.TotalMarketValue;
                model.TotalDividends = total.TotalDividends;
                Add(model);
            }
        }
    }
}
