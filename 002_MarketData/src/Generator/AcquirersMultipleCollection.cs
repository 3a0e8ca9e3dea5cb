using System.Collections.Generic;

namespace MarketData.Generator
{
    /// <summary>
    /// The ranked rows of the acquirer's-multiple screen.
    /// </summary>
    public class AcquirersMultipleCollection : List<AcquirersMultipleItem>
    {
        public AcquirersMultipleCollection() { }
    }
}
