using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel.GainLoss
{
    /// <summary>
    /// Gain/loss of the lots held on one date; sorts by date.
    /// </summary>
    public class GainLossItem : IComparable<GainLossItem>
    {
        /// <summary>
        /// Exposure is left at 0, so a compound model built from such an item shows zero active
        /// exposure.
        /// </summary>
        public GainLossItem(DateTime date, double gainLoss, double gainLossPercent, bool closedPositions)
            : this(date, gainLoss, gainLossPercent, 0, closedPositions)
        {
        }

        public GainLossItem(DateTime date, double gainLoss, double gainLossPercent, double exposure, bool closedPositions)
        {
            Date = date;
            GainLoss = gainLoss;
            GainLossPercent = gainLossPercent;
            Exposure = exposure;
            ClosedPositions = closedPositions;
        }

        public DateTime Date { get; set; }
        public double GainLoss { get; set; }
        public double GainLossPercent { get; set; }
        public double Exposure { get; set; }
        public bool ClosedPositions { get; set; }

        /// <summary>
        /// Compares dates only, so two items of one date tie. A null other throws.
        /// </summary>
        public int CompareTo(GainLossItem other)
        {
            return Date.CompareTo(other.Date);
        }
    }

    public class GainLossCollection : List<GainLossItem>
    {
        /// <summary>
        /// Keeps the given order; Sort() puts the items in date order through CompareTo.
        /// </summary>
        public GainLossCollection(IEnumerable<GainLossItem> gainLossItems)
            : base(gainLossItems)
        {
        }
    }
}
