/*
 * A list of DividendLoadElement; the list constructor copies the given references into a new list.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class DividendLoadCollection : List<DividendLoadElement>
    {
        public DividendLoadCollection() { }

        public DividendLoadCollection(List<DividendLoadElement> elements)
        {
            foreach (DividendLoadElement element in elements)
                Add(element);
        }
    }
}
