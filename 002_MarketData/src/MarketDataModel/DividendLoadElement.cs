/*
 * One symbol's dividend figures for a year: EPS, cash amount, number of payments and a load
 * percentage.
 */
namespace MarketData.MarketDataModel
{
    public class DividendLoadElement
    {
        public string Symbol { get; set; }
        public int Year { get; set; }
        public double EPS { get; set; }
        public double CashAmount { get; set; }
        public int Payments { get; set; }
        public double DividendLoadPcnt { get; set; }
    }
}
