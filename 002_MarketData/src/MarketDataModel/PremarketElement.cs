/*
 * A timestamped change value and percent for one named market, plus a list type that adds nothing
 * to List<PremarketElement>.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class PremarketElement
    {
        public string Market { get; set; }
        public double ChangePercent { get; set; }
        public double ChangeValue { get; set; }
        public DateTime Timestamp { get; set; }

        public PremarketElement() { }
    }

    public class PremarketElements : List<PremarketElement>
    {
        public PremarketElements() { }
    }
}
