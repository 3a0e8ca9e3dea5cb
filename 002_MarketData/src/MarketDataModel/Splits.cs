/*
 * A list of Split; the copying constructor adds each given element in order.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Splits : List<Split>
    {
        public Splits() { }
        public Splits(List<Split> splits) { foreach (Split x in splits) this.Add(x); }
    }
}
