/*
 * One index value with its code, name, as-of date and source, plus a plain list type for a set of
 * them.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class PriceIndex
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public double Value { get; set; }
        public DateTime AsOf { get; set; }
        public string Source { get; set; }

        public PriceIndex() { }
    }

    public class PriceIndices : List<PriceIndex>
    {
        public PriceIndices() { }
    }
}
