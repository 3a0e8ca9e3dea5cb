/*
 * Carries the summary built by GenerateDividendRiskParity; AllocationPercent is exposure as a
 * percent of Aum.
 */
using MarketData.MarketDataModel;

namespace MarketData.DividendRiskParity
{
  public class DividendRiskParityResult
  {
    public Price ParityPrice { get; set; }

    public double ParityPercent { get; set; }

    public string Symbol { get; set; }

    public double CostBasis { get; set; }

    public double Aum { get; set; }

    public double AllocationPercent { get; set; }

    public double AnnualDividend { get; set; }

    /// <summary>
    /// NaN when the positions show no loss.
    /// </summary>
    public double DividendYearsToParity { get; set; }

    public double DaysSinceLastTraded { get; set; }

    public Price CurrentPrice { get; set; }

    public double CurrentDividendPercent { get; set; }

    public double AdditionalDividendPerYer { get; set; }

    public double YieldPercent { get; set; }
  }
}
