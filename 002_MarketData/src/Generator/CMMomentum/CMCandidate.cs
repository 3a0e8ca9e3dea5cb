/*
 * Holds one symbol's screening outcome from CMCandidateGenerator. A failed check sets Violation, a
 * detailed Reason and a shorter ReasonCategory used for grouping. A symbol that passes carries its
 * slope, annualized return, score, beta and Sharpe figures.
 */
using System;

namespace MarketData.Generator.CMMomentum
{
    public class CMCandidate
    {
        public CMCandidate()
        {
            Violation = false;
        }
        public string Symbol { set; get; }
        public DateTime AnalysisDate { get; set; }
        public DateTime TradeDate { get; set; }
        public int DayCount { set; get; }
        public double Slope { set; get; }
        public double AnnualizedReturn { set; get; }
        public double Score { set; get; }
        public double RSquared { set; get; }
        public double Beta { set; get; }
        public int BetaMonths { set; get; }
        public double SharpeRatio { set; get; }
        public long Volume { set; get; }
        public bool Violation { set; get; }
        public string Reason { set; get; }
        public string ReasonCategory { set; get; }
        public bool CNNPrediction { set; get; }
    }
}
