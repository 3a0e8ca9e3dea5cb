/*
 * Result returned by GenerateCMCandidates. It holds the eligible and rejected candidates, whether
 * the run succeeded, whether it switched to the configured fallback list, and any messages.
 */
using System.Collections.Generic;

namespace MarketData.Generator.CMMomentum
{
    public class CMGeneratorResult
    {
        public CMGeneratorResult() {
            Success = false;
            InFallback = false ;
            CMCandidates = new CMCandidates();
            CMCandidatesWithViolation = new CMCandidates();
            Messages = new List<string>();
        }

        public CMCandidates CMCandidates { get; set; }
        public CMCandidates CMCandidatesWithViolation { get; set; }
        public bool Success { get; set; }
        public bool InFallback { get; set; }
        public List<string> Messages { get; set; }

        /// <summary>
        /// Returns Messages[0], the earliest entry added, or an empty string when there are none.
        /// </summary>
        public string LastMessage
        {
            get
            {
                if (Messages == null || Messages.Count == 0)
                    return "";

                return Messages[0];
            }

        }
    }
}
