/*
 * Maps each date to its RSIElement; RSICollection.ToDictionary builds it.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class RSIDictionary : Dictionary<DateTime,RSIElement>
    {
        public RSIDictionary() { }
    }
}
