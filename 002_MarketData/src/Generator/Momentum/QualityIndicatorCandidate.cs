/*
 * Holds one symbol's ranking data from CandidateSelector: IDIndicator and Score drive the
 * ordering, and the other fields stay 0 or null unless filled.
 */
namespace MarketData.Generator.Momentum
{
    public class QualityIndicatorCandidate
    {
        public QualityIndicatorCandidate()
        {

        }
        public string Symbol { get; set; }
        public double CumReturn252 { get; set; }
        public double IDIndicator { get; set; }
        public double Score { get; set; }
        public int DayCount { get; set; }
        public double PE { get; set; }
        public double Beta { get; set; }
        public double Return1D { get; set; }
    }
}
