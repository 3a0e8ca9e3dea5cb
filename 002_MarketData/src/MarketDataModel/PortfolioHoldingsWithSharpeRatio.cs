/*
 * Builds a portfolio's holdings with per-holding Sharpe ratios and sums them, weighted by
 * exposure, into a portfolio total. The analysing constructor copies each holding's symbol and
 * exposure, totals the exposure, and passes each holding to SharpeRatioGenerator before reading
 * its SharpeRatio. It then derives weights, weighted ratios, the total and each holding's share of
 * the total, in that order, because every step reads the one before. The list constructor instead
 * takes holdings whose weighted ratios are already set and only re-sums them.
 */
using MarketData.Numerical;
using MarketData.ValueAtRisk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class PortfolioHoldingsWithSharpeRatio : List<PortfolioHoldingWithSharpeRatio>
    {
        /// <summary>
        /// The parameterless constructor is private, so instances come only from the two public
        /// constructors.
        /// </summary>
        private PortfolioHoldingsWithSharpeRatio() { }
        /// <summary>
        /// Null gives an empty list with both totals at 0. Weights and contributions are not
        /// recomputed, so they keep whatever the supplied holdings already carry.
        /// </summary>
        public PortfolioHoldingsWithSharpeRatio(List<PortfolioHoldingWithSharpeRatio> portfolioHoldingsWithSharpeRatio)
        {
            this.TotalSharpeRatio = 0.0;
            if ( null == portfolioHoldingsWithSharpeRatio)
                return;
            foreach (PortfolioHoldingWithSharpeRatio portfolioHolding in portfolioHoldingsWithSharpeRatio)
                this.Add(portfolioHolding);
            this.Exposure = Enumerable.Sum(Enumerable.Select(Enumerable.Cast<PortfolioHoldingWithSharpeRatio>(this), portfolioHoldingWithSharpeRatio => portfolioHoldingWithSharpeRatio.Exposure));
            this.TotalSharpeRatio = Enumerable.Sum(Enumerable.Select(Enumerable.Cast<PortfolioHoldingWithSharpeRatio>(this), portfolioHoldingWithSharpeRatio => portfolioHoldingWithSharpeRatio.WeightAdjustedSharpeRatio));
        }
        public PortfolioHoldingsWithSharpeRatio(PortfolioHoldings portfolioHoldings, DateTime analysisDate)
        {
            this.TotalSharpeRatio = 0.0;
            if (null == portfolioHoldings)
                return;
            foreach (PortfolioHolding portfolioHolding in portfolioHoldings)
                this.Add(new PortfolioHoldingWithSharpeRatio(portfolioHolding));
            this.Exposure = Enumerable.Sum(Enumerable.Select(Enumerable.Cast<PortfolioHoldingWithSharpeRatio>(this), portfolioHoldingWithSharpeRatio => portfolioHoldingWithSharpeRatio.Exposure));
            foreach (PortfolioHoldingWithSharpeRatio portfolioHoldingWithSharpeRatio in this)
            {
                SharpeRatioGenerator.GenerateSharpeRatio(portfolioHoldingWithSharpeRatio, analysisDate, 12);
            }
            foreach (PortfolioHoldingWithSharpeRatio portfolioHoldingWithSharpeRatio in this)
            {
                // Example: exposures 600 and 400 (total 1000) with Sharpe ratios 1.0 and 0.5 give
                // weights 0.6 and 0.4 and weighted ratios 0.6 and 0.2. The total is then 0.8, and
                // the contributions are 0.75 and 0.25, which sum to 1.
                portfolioHoldingWithSharpeRatio.WeightExp = portfolioHoldingWithSharpeRatio.Exposure / this.Exposure;
                portfolioHoldingWithSharpeRatio.WeightAdjustedSharpeRatio = portfolioHoldingWithSharpeRatio.WeightExp * portfolioHoldingWithSharpeRatio.SharpeRatio;
            }

            this.TotalSharpeRatio = Enumerable.Sum(Enumerable.Select(Enumerable.Cast<PortfolioHoldingWithSharpeRatio>(this), portfolioHoldingWithSharpeRatio => portfolioHoldingWithSharpeRatio.WeightAdjustedSharpeRatio));
            foreach (PortfolioHoldingWithSharpeRatio portfolioHoldingWithSharpeRatio in this)
            {
                portfolioHoldingWithSharpeRatio.SharpeRatioContribution = portfolioHoldingWithSharpeRatio.WeightAdjustedSharpeRatio / this.TotalSharpeRatio;
            }

        }

        public double TotalSharpeRatio { get; set; }
        public double Exposure { get; set; }
    }

    public class PortfolioHoldingWithSharpeRatio
    {
        private PortfolioHoldingWithSharpeRatio() { }
        /// <summary>
        /// Both public constructors copy only Symbol and Exposure, and every other figure stays 0
        /// until set.
        /// </summary>
        public PortfolioHoldingWithSharpeRatio(Position position)
        {
            this.Symbol = position.Symbol;
            this.Exposure = position.Exposure;
        }
        public PortfolioHoldingWithSharpeRatio(PortfolioHolding portfolioHolding)
        {
            this.Symbol = portfolioHolding.Symbol;
            this.Exposure = portfolioHolding.Exposure;
        }
        public string Symbol { get; set; }
        public double Exposure { get; set; }
        public double WeightExp { get; set; }
        public double AverageReturn { get; set; }
        public double RiskPremium { get; set; }
        public double Volatility { get; set; }
        public double SharpeRatio { get; set; }
        public double WeightAdjustedSharpeRatio { get; set; }
        public double SharpeRatioContribution { get; set; }
    }
}
