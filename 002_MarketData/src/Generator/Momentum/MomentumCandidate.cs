/*
 * MomentumCandidate holds one symbol's momentum metrics for an analysis date, and
 * MomentumCandidates is a list of such records. Header and ToString produce a matching
 * comma-separated row of eight columns. CumReturn252, MaxDrawdown and MaxUpside go through
 * Utility.FormatPercent, and the other metric fields are not written.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MarketData.Generator.Momentum
{
    public class MomentumCandidates : List<MomentumCandidate>
    {

        public MomentumCandidates() { }
        /// <summary>
        /// Copies each element in order; passing a null list throws when foreach starts.
        /// </summary>
        public MomentumCandidates(List<MomentumCandidate> momentumCandidates) 
        {
            foreach (MomentumCandidate momentumCandidate in momentumCandidates) 
            {
                this.Add(momentumCandidate);
            }        
        }
    }
    public class MomentumCandidate
    {
        public String Symbol { get; set; }
        public DateTime AnalysisDate { get; set; }
        public double CumReturn252 { get; set; }
        public int DayCount { get; set; }
        public double IDIndicator { get; set; }
        public double Score { get; set; }
        public double MaxDrawdown { get; set; }
        public double MaxUpside { get; set; }
        public double PE { get; set; }
        public double Beta { get; set; }
        public double Velocity { get; set; }
        public long Volume { get; set; }
        public double Return1D { get; set; }
        public string ZacksRank { get; set; }

        public static string Header()
        {
            StringBuilder sb = new StringBuilder();
            // The column order must match ToString. The "Return" column holds CumReturn252.
            sb.Append("Symbol,AnalysisDate,Return,DayCount,IDIndicator,Score,MaxDrawdown,MaxUpside");

            return sb.ToString();
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",");
            // AnalysisDate uses the default DateTime formatting of the current culture. Values are
            // not quoted, so a comma inside a value would shift the columns.
            sb.Append(AnalysisDate).Append(",");
            sb.Append(Utility.FormatPercent(CumReturn252)).Append(",");
            sb.Append(DayCount).Append(",");
            sb.Append(IDIndicator).Append(",");
            sb.Append(Score).Append(",");
            sb.Append(Utility.FormatPercent(MaxDrawdown)).Append(",");
            sb.Append(Utility.FormatPercent(MaxUpside));

            return sb.ToString();
        }
    }
}
