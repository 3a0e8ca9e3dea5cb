/*
 * Derives gain or loss from exposure and market value. For example, exposure 1000 and value 1100
 * give 100 and a fraction of 0.1. The percentage is 0 when exposure is zero.
 */
namespace MarketData.Generator.Momentum
{
    public class RealtimeGainLoss
    {
        public double Exposure { get; set; }
        public double MarketValue { get; set; }
        public double GainLoss
        {
            get
            {
                return MarketValue - Exposure;
            }
        }
        public double GainLossPercent 
        {
            get
            {
                return Exposure == 0 ? 0 : (MarketValue - Exposure) / Exposure;
            }
        }
    }
}
