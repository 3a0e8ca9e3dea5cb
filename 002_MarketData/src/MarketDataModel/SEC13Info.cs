/*
 * Records, for one symbol, whether SEC 13 filings exist, the latest filing date and the filing
 * count; SEC13 starts out false.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class SEC13Info
    {
        public SEC13Info() { SEC13 = false; }
        public String Symbol { get; set; }
        public bool SEC13 { get; set; }
        public DateTime MostRecentFilingDate { get; set; }
        public int Filings { get; set; }
    }
}
