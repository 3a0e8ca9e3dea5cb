/*
 * Maps dates to prices while tracking the earliest and latest date added.
 */
using System;
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class PricesByDate : Dictionary<DateTime, Price>
    {
        private DateTime maxDate = Utility.Epoch;
        private DateTime minDate = Utility.Epoch;

        public PricesByDate() { }

        /// <summary>
        /// Epoch keys are dropped silently, and a duplicate key throws from base.Add before the
        /// bounds change. Only entries added through this method move MinDate and MaxDate, and
        /// removals never shrink them.
        /// </summary>
        public new void Add(DateTime key, Price price)
        {
            if (Utility.IsEpoch(key))
                return;

            base.Add(key, price);
            if (key > this.maxDate)
                this.maxDate = key;

            if (Utility.IsEpoch(this.minDate))
                this.minDate = key;
            else if (key < this.minDate)
                this.minDate = key;
        }

        public DateTime MaxDate { get { return this.maxDate; } }
        public DateTime MinDate { get { return this.minDate; } }
    }
}
