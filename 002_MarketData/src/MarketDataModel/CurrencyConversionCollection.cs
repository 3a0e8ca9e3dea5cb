/*
 * A list of CurrencyConversionElement; the list constructor copies the given references into a new
 * list.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class CurrencyConversionCollection : List<CurrencyConversionElement>
    {
        public CurrencyConversionCollection() { }

        public CurrencyConversionCollection(List<CurrencyConversionElement> currencyConversionCollection)
        {
            foreach (CurrencyConversionElement element in currencyConversionCollection)
                Add(element);
        }

    }
}
