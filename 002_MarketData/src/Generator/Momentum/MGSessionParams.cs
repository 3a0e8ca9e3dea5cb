/*
 * Holds a momentum session's state: its dates, configuration, cash balances, completed cycle count
 * and two position sets. CandidateViolation pairs a rejected candidate symbol with the category of
 * the reason it was rejected. GetCombinedPositions merges the two position sets into one new list.
 */
using System;
using System.Collections.Generic;
using MarketData.MarketDataModel;
using MarketData.DataAccess;
using MarketData.Utils;


namespace MarketData.Generator.Momentum
{
    /// <summary>
    /// Candidate symbol with the category of the reason it was rejected
    /// </summary>
    public class CandidateViolation
    {
        public CandidateViolation(string symbol, string reasonCategory)
        {
            this.Symbol = symbol;
            this.ReasonCategory = reasonCategory;
        }

        public string Symbol { get; set; }

        public string ReasonCategory { get; set; }
    }

    /// <summary>
    /// Plain list of CandidateViolation entries; it adds no behavior beyond List.
    /// </summary>
    public class CandidateViolations : List<CandidateViolation> { 
        public CandidateViolations() 
        {
        }
    }
    /// <summary>
    /// Session parameters, positions and cash
    /// </summary>
    public class MGSessionParams
    {
        public DateTime LastUpdated { get; set; }
        public DateTime TradeDate{get;set;}
     
        public DateTime StartDate { get; set; }
        public DateTime AnalysisDate { get; set; }

        public MGConfiguration Configuration { get; set; }
        public ActivePositions ActivePositions { get; set; }
        
        public Positions AllPositions { get; set; }

        public double CashBalance { get; set; }
        public double NonTradeableCash { get; set; }
        
        // Completed Cycle
        public int Cycle { get; set; }

        /// <summary>
        /// Builds a new list holding every entry of AllPositions, followed by the positions that
        /// ActivePositions yields. Both must be set, because enumerating a null AllPositions
        /// throws. Nothing is deduplicated, so a position present in both sets appears twice.
        /// </summary>
        public Positions GetCombinedPositions()
        {
            Positions combinedPositions = new Positions();
            foreach (Position currPosition in AllPositions)
                combinedPositions.Add(currPosition);

            Positions positionsFromActivePositions = ActivePositions.GetPositions();
            foreach (Position currPosition in positionsFromActivePositions)
                combinedPositions.Add(currPosition);
            return combinedPositions;
        }

       
    }
}
