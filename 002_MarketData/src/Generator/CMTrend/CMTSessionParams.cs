using System;
using MarketData.Generator.Momentum;
using MarketData.Generator.Model;

namespace MarketData.Generator.CMTrend
{
    /// <summary>
    /// The state CMTSessionManager saves and restores: dates, cash, parameters, positions,
    /// candidates, pricing exceptions and stop limits.
    /// </summary>
    public class CMTSessionParams
    {
        public DateTime LastUpdated { get; set; }
        public DateTime TradeDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime AnalysisDate { get; set; }
        public double CashBalance { get; set; }
        public double NonTradeableCash { get; set; }
        public CMTParams CMTParams { get; set; }
        public CMTPricingExceptions PricingExceptions { get; set; }
        public ActivePositions ActivePositions { get; set; }
        public Positions AllPositions { get; set; }
        public CMTCandidates Candidates { get; set; }
        public StopLimits StopLimits { get; set; }
    }
}
