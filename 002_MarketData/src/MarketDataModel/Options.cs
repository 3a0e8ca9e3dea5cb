/*
 * A list of Option; the copying constructor adds each given element in order.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Options : List<Option>
    {
        public Options() { }
        public Options(List<Option> options) { foreach (Option x in options) this.Add(x); }
    }
}
