using System;

namespace MarketData.Utils
{
    /// <summary>
    /// The pricing date of a pricing job.
    /// </summary>
    public class TimeZoneHelper
    {
        private DateTime pricingDate;

        public TimeZoneHelper(DateTime pricingDate)
        {
            this.pricingDate = pricingDate;
        }
    }
}
