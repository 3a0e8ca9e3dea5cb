/*
 * Maps each date to one DMAPrice; GetDMAPricesByDate builds and fills it.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class DMAPricesByDate : Dictionary<DateTime, DMAPrice>
    {
        public DMAPricesByDate() : base()
        {
        }
    }
}
