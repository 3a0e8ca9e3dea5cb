/*
 * Holds the state of one trading session: its dates, configuration, cash balances, stop limits,
 * pricing exceptions and cycle counter, plus three separate position collections that
 * GetCombinedPositions merges into one list.
 */
using MarketData.Generator.Model;
using System;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROSessionParams
    {
        public DateTime LastUpdated { get; set; }
        public DateTime TradeDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime AnalysisDate { get; set; }
        public PELVOROConfiguration Configuration { get; set; }
        public PELVOROActivePositions ActivePositions { get; set; }
        public PELVOROPositions AllPositions { get; set; }
        public double CashBalance { get; set; }
        public double HedgeCashBalance { get; set; }
        public double NonTradeableCash { get; set; }
        public StopLimits StopLimits { get; set; }
        public PELVOROPositions HedgePositions { get; set; }
        public PELVOROPricingExceptions PricingExceptions { get; set; }

        public int Cycle { get; set; }

        /// <summary>
        /// Returns a new list and leaves the three source collections unchanged.
        /// </summary>
        public PELVOROPositions GetCombinedPositions()
        {
            // Positions are appended as AllPositions, then active positions, then HedgePositions,
            // with no deduplication. ActivePositions is dereferenced, so it must be set before
            // calling.
            PELVOROPositions onHoldPositions = new PELVOROPositions();
            onHoldPositions.AddRange(AllPositions);
            onHoldPositions.AddRange(ActivePositions.GetPositions());
            onHoldPositions.AddRange(HedgePositions);

            return onHoldPositions;
        }
    }
}
