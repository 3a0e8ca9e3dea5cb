/*
 * One exchange rate on a date between a source and a destination currency, given both ways: units
 * per source and source per unit.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class CurrencyConversionElement
    {
        public string SourceCurrency { get; set; }
        public DateTime AsOf { get; set; }
        public string DestinationCurrency { get; set; }
        public string DestinationCurrencyName { get; set; }
        public double UnitsPerSource { get; set; }
        public double SourcePerUnit { get; set; }
    }
}
