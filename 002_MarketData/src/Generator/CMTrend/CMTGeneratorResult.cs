using System.Collections.Generic;

namespace MarketData.Generator.CMTrend
{
    /// <summary>
    /// Outcome of one generation run: the ranked candidates and the rejected ones with their reasons.
    /// </summary>
    public class CMTGeneratorResult
    {
        public CMTGeneratorResult()
        {
            Success = false;
            CMTCandidates = new CMTCandidates();
            CMTCandidatesWithViolation = new CMTCandidates();
            Messages = new List<string>();
        }

        public CMTCandidates CMTCandidates { get; set; }
        public CMTCandidates CMTCandidatesWithViolation { get; set; }
        public bool Success { get; set; }
        public List<string> Messages { get; set; }
    }
}
