using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One option contract quote (options table). Prices start as NaN, meaning "not quoted".
    /// </summary>
    public class Option
    {
        public Option() { }
        public string Symbol { get; set; }
        public DateTime Expiration { get; set; }
        public OptionTypeEnum Type { get; set; }
        public double Strike { get; set; } = double.NaN;
        public double Last { get; set; } = double.NaN;
        public double Change { get; set; } = double.NaN;
        public double Bid { get; set; } = double.NaN;
        public double Ask { get; set; } = double.NaN;
        public int Volume { get; set; }
        public double OpenInterest { get; set; } = double.NaN;
        public DateTime Modified { get; set; }
    }
}
