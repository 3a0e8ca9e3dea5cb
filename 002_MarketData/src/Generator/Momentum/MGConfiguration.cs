/*
 * Holds the two counts that size a momentum session, both defaulting to 3. The counts round-trip
 * through name/value pairs under the keys "HoldingPeriod" and "MaxPositions".
 */
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    /// <summary>
    /// Settings of a momentum session: slots held (HoldingPeriod) and positions bought per slot.
    /// </summary>
    public class MGConfiguration
    {
        public MGConfiguration()
        {
            HoldingPeriod = 3;
            MaxPositions = 3;
        }

        public int HoldingPeriod { get; set; }
        public int MaxPositions { get; set; }

        public NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            nvpCollection.Add(new NVP("HoldingPeriod", HoldingPeriod.ToString()));
            nvpCollection.Add(new NVP("MaxPositions", MaxPositions.ToString()));
            return nvpCollection;
        }

        public static MGConfiguration FromNVPCollection(NVPCollection nvpCollection)
        {
            MGConfiguration configuration = new MGConfiguration();
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            // Both keys are read without a check, so the collection must contain both. The
            // constructor's defaults do not serve as fallbacks.
            configuration.HoldingPeriod = nvpDictionary["HoldingPeriod"].Get<int>();
            configuration.MaxPositions = nvpDictionary["MaxPositions"].Get<int>();
            return configuration;
        }
    }
}
