/*
 * Orders economic indicators by Year, ascending; EconomicIndicators.GetDictionary sorts each
 * country's list with it.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class EconomicIndicatorByYear : IComparer<EconomicIndicator>
    {
        public int Compare(EconomicIndicator p1, EconomicIndicator p2)
        {
            return p1.Year.CompareTo(p2.Year);
        }
    }
}
