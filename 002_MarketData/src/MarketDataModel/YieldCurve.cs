/*
 * A list of curves for several dates. GetDistinctDates gives each calendar day once, with the time
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// The yield curves of several dates.
    /// </summary>
    public class YieldCurve : List<YieldCurveData>
    {
        public YieldCurve() { }

        public List<DateTime> GetDistinctDates()
        {
            return this.Select(yieldCurveData => yieldCurveData.Date.Date).Distinct().ToList();
        }
    }
}
