/*
 * Holds one symbol's share count, exposure and market value as plain settable numbers.
 */
namespace MarketData.MarketDataModel
{
    public class Position
    {
        public string Symbol { get; set; }
        public double Shares { get; set; }
        public double Exposure { get; set; }
        public double MarketValue { get; set; }
    }
}
