/*
 * A dictionary of NVP objects keyed by name, which NVPCollection.ToDictionary fills.
 */
using System.Collections.Generic;

namespace MarketData.Utils
{
    public class NVPDictionary: Dictionary<string, NVP>
    {
        public NVPDictionary()
        {
        }
    }
}
