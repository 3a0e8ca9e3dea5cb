/*
 * Holds the outcome of an MM candidate generation: a success flag, accepted candidates, candidates
 * with violations, and collected messages.
 */
using System.Collections.Generic;

namespace MarketData.Generator.MMTrend {
  public class MMGeneratorResult {
    /// <summary>
    /// Starts unsuccessful, with empty non-null collections that callers can add to directly.
    /// </summary>
    public MMGeneratorResult() {
      Success = false;
      MMCandidates = new MMCandidates();
      MMCandidatesWithViolation = new MMCandidates();
      Messages = new List<string>();
    }
    public MMCandidates MMCandidates { get; set; }
    public MMCandidates MMCandidatesWithViolation { get; set; }
    public bool Success { get; set; }
    public List<string> Messages { get; set; }
    /// <summary>
    /// Returns Messages[0], the first entry, or an empty string when Messages is null or empty.
    /// </summary>
    public string LastMessage {
      get {
        if (Messages == null || 0 == Messages.Count) return ""; else return Messages[0];
      }
    }
  }
}
