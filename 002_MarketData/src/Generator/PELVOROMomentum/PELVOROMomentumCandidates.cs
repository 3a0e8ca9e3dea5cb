/*
 * Holds momentum analysis results for each symbol. PELVOROMomentumCandidates is a list of
 * candidates, and each candidate carries its return, indicator and ratio values and can write
 * itself as one comma-separated row under Header's columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using MarketData.Utils;

namespace MarketData.Generator.PELVOROMomentum
{
	public class PELVOROMomentumCandidates : List<PELVOROMomentumCandidate>
	{
		public PELVOROMomentumCandidates()
		{
		}

		/// <summary>
		/// Copies the given items in order into this list. The source list itself is not kept, so
		/// later changes to it don't show here.
		/// </summary>
		public PELVOROMomentumCandidates(List<PELVOROMomentumCandidate> momentumCandidates)
		{
			foreach (PELVOROMomentumCandidate candidate in momentumCandidates)
				Add(candidate);
		}
	}

	public class PELVOROMomentumCandidate
	{
		public string Symbol { get; set; }
		public DateTime AnalysisDate { get; set; }
		public double CumReturn252 { get; set; }
		public int DayCount { get; set; }
		public double IDIndicator { get; set; }
		public double Score { get; set; }
		public double PE { get; set; }
		public double Beta { get; set; }
		public double Velocity { get; set; }
		public long Volume { get; set; }
		public double Return1D { get; set; }
		public double SharpeRatio { get; set; }

		public static string Header()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Symbol,AnalysisDate,Return,DayCount,IDIndicator,Score");
			return sb.ToString();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Only the six Header columns are written, in Header's order, with the return passed
			// through Utility.FormatPercent. The row ends with a comma after Score, which Header
			// doesn't have.
			sb.Append(Symbol).Append(",")
			  .Append(AnalysisDate).Append(",")
			  .Append(Utility.FormatPercent(CumReturn252)).Append(",")
			  .Append(DayCount).Append(",")
			  .Append(IDIndicator).Append(",")
			  .Append(Score).Append(",");
			return sb.ToString();
		}
	}
}
