using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One dated value of a symbol's historical series (historical table); Type names the series.
    /// </summary>
    public class TimeSeriesElement
    {
        public enum ElementType { OTHER, BVPS, EPS, ROIC, Revenue, FreeCashflow, OperatingCashflow, WorkingCapital, InterestExpense, TaxRate, Inventory, QIn, AnnualIncomeStatementRevenue, QuarterlyIncomeStatementRevenue }

        public TimeSeriesElement() { }
        public string Symbol { get; set; }
        public DateTime AsOf { get; set; }
        public ElementType Type { get; set; }
        public string OtherType { get; set; }
        public double Value { get; set; }
    }
}
