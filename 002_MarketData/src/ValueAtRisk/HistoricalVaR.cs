using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.ValueAtRisk
{
  /// <summary>
  /// This class implements a historical simulation VaR Mechanism that produces a single point VaR.
  /// 
  /// Also, this implementation does NOT assume a Normal Distribution, and allows for the discrete distribution of the
  /// underlying returns to be analyzed.
  /// </summary>
  public class HistoricalVaR
  {
    private int returnDays = 1;
    /// <summary>
    /// Only the static GetVaR is meant to be called, so the constructor is private and no instance
    /// is created outside this class.
    /// </summary>
    private HistoricalVaR()
    { 

    }

    /// <summary>
    /// This method will analyze a collection of PortfolioHoldings for a designated percentile.
    /// 
    /// The percentile should be a number between 0.0 (or 0%) and 1.0 (or 100%).
    /// 
    /// </summary>
    public static VaRResult GetVaR(PortfolioHoldings portfolioHoldings, double percentile, int returnDays = 1)
    {
      // A default result starts with Success true and zero values, so each early exit below must
      // set Success to false itself.
      VaRResult varResult = new VaRResult();

      // A null or empty portfolio fails without a Message.
      if (portfolioHoldings == null || portfolioHoldings.Count == 0)
      {
        varResult.Success = false;
        return varResult;
      }

      // let's make sure they all have the same number of prices.
      // this is required in the current use case only since we're not aligning all of the returns (which we really should)
      if (portfolioHoldings.Count > 1)
      {
        // Every holding after the first must have as many prices as the longest holding, the first
        // included. A shorter one fails the whole call with a message such as "248/250".
        int maxNumberPrices = -1;
        for (int i = 0; i < portfolioHoldings.Count; i++)
        {
          if (portfolioHoldings[i].Prices.Count > maxNumberPrices)
            maxNumberPrices = portfolioHoldings[i].Prices.Count;
        }
        for (int i = 1; i < portfolioHoldings.Count; i++)
        {
          if (portfolioHoldings[i].Prices.Count != maxNumberPrices)
          {
            varResult.Success = false;
            varResult.Message = string.Format("Insufficient price history for {0}.  {1}/{2}", portfolioHoldings[i].Symbol, portfolioHoldings[i].Prices.Count, maxNumberPrices);

            return varResult;
          }
        }
      }

      // get the total marked-to-market amount for the portfolio
      // generate the portfolio weightings intially
      double portfolioTotalMarketValue = portfolioHoldings.GetMarketValue();
      // Each weight is the holding's share of total market value. For example, 6,000 and 4,000
      // give 0.6 and 0.4. A zero total gives infinite or NaN weights, because double division does
      // not throw.
      for (int i = 0; i < portfolioHoldings.Count; i++)
      {
        PortfolioHolding holding = portfolioHoldings[i];
        holding.Weight = holding.MarketValue / portfolioTotalMarketValue;
      }

      // Assume that the return days for each holding and its prices need to be adjusted based on the passed in parameter
      // All of the returns for all of the underlying assets should/must be calculated using the same approach (averages, logs, etc.)
      portfolioHoldings.SetReturnDays(returnDays);

      // at this point each PortfolioHolding should contain a collection of prices and the relative weights of the total portfolio
      // and should also contain the underlying returns.

      // next, we need to generate the weighted (allocated) returns, and keep track of the dates

      // the portfolioHoldings [0] represents the first asset in the portfolio and will provide the actual count of returns
      // all of the other assets (should be) aligned
      int numReturns = portfolioHoldings[0].Returns.Length;

      // sum up the product of the weights for each of the assets in the portfolio multipled by the
      // returns for each of the assets in the portfolio
      // essentially calculating the expected portfolio return = sum.for all holdings (weight i * return i)
      WeightedReturnsWithContribution allocatedReturnsWithContribution = new WeightedReturnsWithContribution();
      // The outer key i groups every holding's weighted return for one return index. The date for
      // that group comes from each holding's own Prices[i], so the holdings must be aligned for
      // the dates to agree.
      for (int i = 0; i < numReturns; i++)
      {
        for (int j = 0; j < portfolioHoldings.Count; j++)
        {
          PortfolioHolding holding = portfolioHoldings[j];

          // The weighted return is return times weight. For example, 0.02 × 0.6 = 0.012.
          WeightedReturn weightedReturn = new WeightedReturn(holding.Symbol, holding.Prices[i].Date, holding.Returns[i] * holding.Weight);
          allocatedReturnsWithContribution.Add(i, weightedReturn);
        }
      }
      // The portfolio return for index i is the sum of its weighted returns. The contributions
      // list is built in the same index order, so the two lists stay parallel.
      double [] allocatedReturns = allocatedReturnsWithContribution.GetWeightedReturns();
      List<Contributions> contributions = allocatedReturnsWithContribution.GetContributions();

      // Now, we have two parallel series (arrays): allocated returns (weighted returns) that correspond to the same historical dates as the unallocated returns
      // (and those are the same as the price dates for each of the assets in the portfolio - or at least we're assuming this is true)

      // Historic VaR
      BinManager<Contributions> binManager = new BinManager<Contributions>(100);
      // The contributions are passed alongside the returns so that the selected return can carry
      // its per-holding breakdown in Item.
      BinResult<Contributions> binResult = binManager.GetVaRReturn(allocatedReturns, contributions, percentile);

      Contributions cons = binResult.Item;

      // If no breakdown is attached to the selected return, the call fails without a Message.
      if (cons == null)
      {
        varResult.Success = false;
        return varResult;
      }

      // map the analyzed values back to the portfolio
      Dictionary<string, PortfolioHolding> holdingMap = new Dictionary<string, PortfolioHolding>();
      foreach (var holding in portfolioHoldings)
      {
        // When a symbol repeats, only its first holding is mapped, so later duplicates never
        // receive a contribution.
        if (!holdingMap.ContainsKey(holding.Symbol))
          holdingMap.Add(holding.Symbol, holding);
      }

      // updating each holding with its contribution to VaR
      foreach (Contribution con in cons)
      {
        // Contributions whose symbol is not in the map are skipped and leave no trace.
        if (!holdingMap.ContainsKey(con.Symbol))
          continue; // this is a major error, but simply continuing for now...

        // if we need to set the contribution to VaR on the portfolio holdings
        holdingMap[con.Symbol].Contribution = con.ContributionValue;
        holdingMap[con.Symbol].ContributionDate = con.AnalysisDate;
      }

      // The expected loss is current market value times the VaR percent. For example, 100,000 ×
      // 0.025 = 2,500.
      return new VaRResult(binResult.Value, (portfolioHoldings.GetMarketValue() * binResult.Value));
    }

    public int ReturnDays
    {
      get { return returnDays; }
      set { returnDays = value; }
    }
  }

  /// <summary>
  /// Carries the VaR percent and the money amount. Success is false whenever GetVaR could not
  /// produce them.
  /// </summary>
  public class VaRResult
  {
    private double varPercent = 0;
    private double varExpectedLoss = 0;

    public VaRResult()
    {
      this.VaRPercent = 0;
      this.VaRExpectedLoss = 0;
      this.Success = true;
    }

    /// <summary>
    /// Copies all four fields, including Message.
    /// </summary>
    public VaRResult(VaRResult varResult)
    {
      this.VaRPercent = varResult.VaRPercent;
      this.VaRExpectedLoss = varResult.VaRExpectedLoss;
      this.Success = varResult.Success;
      this.Message = varResult.Message;
    }

    public VaRResult(double varPercent, double expectedLoss)
    {
      VaRPercent = varPercent;
      VaRExpectedLoss = expectedLoss;
      this.Success = true;
    }

    public double VaRPercent { get { return varPercent; } set { varPercent = value; } }
    public double VaRExpectedLoss { get { return varExpectedLoss; } set { varExpectedLoss = value; } }

    public bool Success { get; set; }
    public string Message { get; set; }
  }

  /// <summary>
  /// One holding's share of the portfolio return on one analysis date.
  /// </summary>
  public class Contribution
  {
    public string Symbol { get; set; }
    public DateTime AnalysisDate { get; set; }
    public double ContributionValue { get; set; }

    public Contribution()
    {

    }

    public Contribution(string symbol, DateTime analysisDate, double contribution)
    {
      this.Symbol = symbol;
      this.ContributionValue = contribution;
      this.AnalysisDate = analysisDate;
    }
  }

  public class Contributions : List<Contribution>
  {
    public Contributions()
    { }

    public Contributions(List<Contribution> contributions)
    {
      foreach (var con in contributions)
        this.Add(con);
    }
  }

  /// <summary>
  /// Orders contributions by ascending ContributionValue.
  /// </summary>
  public class ContributionSorter : IComparer<Contribution>
  {
    public int Compare(Contribution c1, Contribution c2)
    {
      return (c1.ContributionValue.CompareTo(c2.ContributionValue));
    }
  }

  public class WeightedReturn
  {
    public string Symbol { get; set; }
    public DateTime AnalysisDate { get; set; }
    public double WeightedReturnValue { get; set; }

    public WeightedReturn()
    {

    }

    public WeightedReturn(string symbol, DateTime analysisDate, double weightedReturn)
    {
      this.Symbol = symbol;
      this.WeightedReturnValue = weightedReturn;
      this.AnalysisDate = analysisDate;
    }
  }

  public class WeightedReturns : List<WeightedReturn>
  {
    public double GetTotalWeightAdjustedReturn()
    {
      return this.Sum(x => x.WeightedReturnValue);
    }

    /// <summary>
    /// Each share is the weighted return divided by the portfolio return on that date. For example,
    /// 0.012 and -0.004 sum to 0.008, which gives 1.5 and -0.5. The shares always sum to 1 but can
    /// go past 1 or below 0 when holdings offset each other. A zero sum gives infinite or NaN
    /// shares.
    /// </summary>
    public Contributions GetContributions()
    {
      Contributions contributions = new Contributions();
      double sum = GetTotalWeightAdjustedReturn();
      foreach (var wr in this)
      {
        contributions.Add(new Contribution(wr.Symbol, wr.AnalysisDate, wr.WeightedReturnValue / sum));
      }

      return contributions;
    }
  }
  /// <summary>
  /// Groups weighted returns by return index. Both getters read the groups in ascending key order.
  /// </summary>
  public class WeightedReturnsWithContribution
  {
    Dictionary<int, WeightedReturns> weightedReturnsWithContribution = new Dictionary<int, WeightedReturns>();

    public WeightedReturnsWithContribution()
    {
      
    }


    public int Count { get { return weightedReturnsWithContribution.Count; } }

    public void Add(int index, WeightedReturn weightedReturn)
    {
      if (!weightedReturnsWithContribution.ContainsKey(index))
        weightedReturnsWithContribution.Add(index, new WeightedReturns());

      weightedReturnsWithContribution[index].Add(weightedReturn);
    }

    public double[] GetWeightedReturns()
    {
      // Sorting the keys keeps the output in index order whatever order the dictionary enumerates
      // in.
      List<int> keys = new List<int>(weightedReturnsWithContribution.Keys);
      keys.Sort();

      List<double> weightedReturns = new List<double>();
      foreach (int key in keys)
      {
        weightedReturns.Add(weightedReturnsWithContribution[key].GetTotalWeightAdjustedReturn());
      }

      return weightedReturns.ToArray();
    }

    public List<Contributions> GetContributions()
    {
      List<int> keys = new List<int>(weightedReturnsWithContribution.Keys);
      keys.Sort();

      List<Contributions> contributions = new List<Contributions>();
      foreach (int key in keys)
      {
        WeightedReturns wrs = weightedReturnsWithContribution[key];
        contributions.Add(wrs.GetContributions());
      }

      return contributions;
    }
  }
}
