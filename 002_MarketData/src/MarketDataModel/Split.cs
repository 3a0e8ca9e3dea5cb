using MarketData.Utils;
using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// A stock split of a symbol (splits table); the ratio is kept as its stored text. Unset dates are Epoch.
    /// </summary>
    public class Split
    {
        public Split() { }
        public string Symbol { get; set; }
        public DateTime EffectiveDate { get; set; } = Utility.Epoch;
        public string StrRatio { get; set; }
        public bool Applied { get; set; }
        public DateTime AppliedLeastRecent { get; set; } = Utility.Epoch;
        public DateTime AppliedMostRecent { get; set; } = Utility.Epoch;
        public DateTime Modified { get; set; } = Utility.Epoch;
        public DateTime Created { get; set; } = Utility.Epoch;
    }
}
