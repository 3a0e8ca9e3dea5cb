/*
 * One value of one indicator for one country and year, with its source name;
 * EconomicIndicators.FromDataTable fills these.
 */
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class EconomicIndicator
    {
        public string Source { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string IndicatorName { get; set; }
        public string IndicatorCode { get; set; }
        public double IndicatorValue { get; set; }
        public int Year { get; set; }
    }
}
