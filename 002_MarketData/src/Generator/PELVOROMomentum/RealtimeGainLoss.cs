/*
 * Computes gain or loss as market value minus exposure, both in absolute terms and as a fraction
 * of exposure.
 */
namespace MarketData.Generator.PELVOROMomentum
{
    public class RealtimeGainLoss
    {
        public double Exposure { get; set; }
        public double MarketValue { get; set; }
        public double GainLoss { get { return MarketValue - Exposure; } }
        public double GainLossPercent
        {
            get
            {
               // Zero exposure returns 0 instead of dividing by zero. Otherwise, for example,
               // exposure 100 and market value 110 give 0.10.
               if (Exposure == 0)
               {
                  return 0;
               }
               return (MarketValue - Exposure) / Exposure;
            }
        }
    }
}
