/*
 * Summarises a set of purchase lots against one current price into a DividendRiskParityResult,
 * reporting cost basis, allocation, annual dividend, years until dividends offset an unrealised
 * loss, and a break-even price. GenerateDividendRiskParity first writes derived values into every
 * position through CalculateWeightsAndExposures, then through CalculateDividendYield, and sums
 * them afterwards. The order matters because the yield step reads the Exposure that the first step
 * sets. The break-even price comes from EquilibriumGenerator, which uses the same mutated
 * collection.
 */
using System;
using System.Linq;
using MarketData.Utils;
using MarketData.Generator;
using MarketData.MarketDataModel;

namespace MarketData.DividendRiskParity
{
  public class DividendRiskParityGenerator
  {
    public static DividendRiskParityResult GenerateDividendRiskParity(Price currentPrice, double aum, DividendRiskParityPositionCollection dividendRiskParityCollection)
    {
      DateGenerator dateGenerator = new DateGenerator();
      DividendRiskParityResult dividendRiskParityResult = new DividendRiskParityResult();


      // A null or empty collection returns null before any position is modified.
      if (dividendRiskParityCollection == null || dividendRiskParityCollection.Count == 0)
        return null;

      CalculateWeightsAndExposures(currentPrice, dividendRiskParityCollection);
      CalculateDividendYield(dividendRiskParityCollection, currentPrice);



      // A position whose yield was NaN keeps whatever WeightedDividendPercent it already held, and
      // that value still enters this sum.
      double Exposure = dividendRiskParityCollection.Sum(x => x.Exposure);
      double WeightedDividendPercent = dividendRiskParityCollection.Sum(x => x.WeightedDividendPercent);
      double GainLoss = dividendRiskParityCollection.Sum(x => x.GainLoss);

      // The symbol comes from the first position only.
      dividendRiskParityResult.Symbol = dividendRiskParityCollection.Take(1).FirstOrDefault().Symbol;
      // Average cost per share: lots of 100 at 10 and 100 at 20 give 3000 / 200 = 15.
      dividendRiskParityResult.CostBasis = Exposure / dividendRiskParityCollection.Sum(x => x.Shares);
      dividendRiskParityResult.Aum = aum;
      dividendRiskParityResult.AllocationPercent = (Exposure/aum) * 100;
      // WeightedDividendPercent is in percent points, so exposure 3000 at 4 gives 120 a year.
      dividendRiskParityResult.AnnualDividend = Exposure * (WeightedDividendPercent / 100);
      // Computed only for a loss: a loss of -240 with 120 a year gives 2 years, and a gain or
      // break-even gives NaN.
      if (GainLoss < 0)
        dividendRiskParityResult.DividendYearsToParity = Math.Abs(GainLoss) / dividendRiskParityResult.AnnualDividend;
      else
        dividendRiskParityResult.DividendYearsToParity = double.NaN;
      // The span from the latest non-proforma trade to the price date is taken as an absolute
      // value, so date order is irrelevant. At least one non-proforma position is required,
      // because Max over an empty sequence throws.
      dividendRiskParityResult.DaysSinceLastTraded = Math.Abs(dateGenerator.DaysBetweenActual(dividendRiskParityCollection.Where(x => !x.TypeOfPosition.Equals(DividendRiskParityPosition.PositionType.Proforma)).Max(x => x.TradeDate), currentPrice.Date));
      dividendRiskParityResult.CurrentPrice = currentPrice;
      dividendRiskParityResult.CurrentDividendPercent = DividendHistoryGenerator.GetDividendYield(dividendRiskParityResult.Symbol, currentPrice) * 100;
      // Only the first proforma position is used, and 5% on a proforma exposure of 1000 adds 50 a
      // year.
      DividendRiskParityPosition dividendRiskParityProform = dividendRiskParityCollection.Where(x => x.TypeOfPosition.Equals(DividendRiskParityPosition.PositionType.Proforma)).FirstOrDefault();
      if (dividendRiskParityProform != null)
        dividendRiskParityResult.AdditionalDividendPerYer = dividendRiskParityResult.CurrentDividendPercent / 100 * dividendRiskParityProform.Exposure;
      dividendRiskParityResult.ParityPrice = EquilibriumGenerator.GenerateEquilibriumPrice(dividendRiskParityCollection, currentPrice);
      // The percent distance of the current close from break-even: close 9 against parity 10 gives
      // -10.
      dividendRiskParityResult.ParityPercent = ((currentPrice.Close - dividendRiskParityResult.ParityPrice.Close) / dividendRiskParityResult.ParityPrice.Close) * 100;
      // Algebraically equal to the summed WeightedDividendPercent, since AnnualDividend was
      // derived from it.
      dividendRiskParityResult.YieldPercent = dividendRiskParityResult.AnnualDividend / Exposure * 100;

      return dividendRiskParityResult;
    }


    /// <summary>
    /// Exposure is recomputed as PurchasePrice × Shares, overwriting any stored value.
    /// GainLossPercent is a fraction, not a percent. A second pass is needed for weights because
    /// the total exposure is only known after the first loop.
    /// </summary>
    private static void CalculateWeightsAndExposures(Price currentPrice, DividendRiskParityPositionCollection dividendRiskParityCollection)
    {
      foreach (DividendRiskParityPosition dividendRiskParityPosition in dividendRiskParityCollection)
      {
        dividendRiskParityPosition.CurrentPrice = currentPrice.Close;
        dividendRiskParityPosition.Exposure = dividendRiskParityPosition.PurchasePrice * dividendRiskParityPosition.Shares;
        dividendRiskParityPosition.GainLoss = dividendRiskParityPosition.Shares * currentPrice.Close - dividendRiskParityPosition.Exposure;
        dividendRiskParityPosition.GainLossPercent = (dividendRiskParityPosition.Shares * currentPrice.Close - dividendRiskParityPosition.Exposure) / dividendRiskParityPosition.Exposure;
      }

      double Sum = dividendRiskParityCollection.Sum(x => x.Exposure);

      foreach (DividendRiskParityPosition dividendRiskParityPosition in dividendRiskParityCollection)
      {
        // Each weight is a share of total cost: exposures of 2000 and 1000 give 0.667 and 0.333.
        dividendRiskParityPosition.Weight = dividendRiskParityPosition.Exposure / Sum;
      }
    }

    /// <summary>
    /// Yield is evaluated at each lot's purchase price with today's date, so it is a yield on cost
    /// rather than at market.
    /// </summary>
    private static void CalculateDividendYield(DividendRiskParityPositionCollection dividendRiskParityCollection, Price currentPrice)
    {
      double Sum = dividendRiskParityCollection.Sum(x => x.Exposure);
      double DividentPercentSum = double.NaN;


      foreach (DividendRiskParityPosition dividendRiskParityPosition in dividendRiskParityCollection)
      {
        Price p = new Price();
        p.Close = dividendRiskParityPosition.PurchasePrice;
        p.Date = DateTime.Now;

        double Yield = DividendHistoryGenerator.GetDividendYield(dividendRiskParityPosition.Symbol, p);

        // Positions with no yield data are skipped and left unchanged.
        if (double.IsNaN(Yield))
          continue;


        if (double.IsNaN(DividentPercentSum))
          DividentPercentSum = 0;

        // A yield of 0.04 on 2000 of 3000 total exposure gives 0.04 × 0.667 × 100 ≈ 2.67 percent
        // points and a payment of 80.
        dividendRiskParityPosition.WeightedDividendPercent = Yield * (dividendRiskParityPosition.Exposure / Sum) * 100;
        dividendRiskParityPosition.DividendPayment = Yield * dividendRiskParityPosition.Exposure;
      }
    }
  }

}
