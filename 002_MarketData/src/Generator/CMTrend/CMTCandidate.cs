/*
 * Describes one symbol from the trend screen, holding its slopes, volatility, volume, score, fit,
 * return, beta and Sharpe ratio, plus a violation flag and reason. ToNVPCollection and
 * FromNVPCollection are paired by key name. The reader checks each key before using it, so any
 * subset of keys loads. Header and ToString give a CSV form that leaves out Violation and Reason.
 */
using System;
using System.Text;
using MarketData.Utils;

namespace MarketData.Generator.CMTrend
{
    /// <summary>
    /// One screened symbol. Sorting puts the highest Score first, then the highest SharpeRatio.
    /// NaN values are left out of the name/value form and come back as 0.
    /// </summary>
    public class CMTCandidate : IComparable<CMTCandidate>
    {
        public CMTCandidate()
        {
            // A new candidate starts as passing, with a null Reason.
            Violation = false;
        }

        public string Symbol { get; set; }
        public DateTime AnalysisDate { get; set; }
        public double EPSSlope { get; set; }
        public double ProfitMarginSlope { get; set; }
        public double PriceSlope { get; set; }
        public double Volatility { get; set; }
        public long Volume { get; set; }
        public bool Violation { get; set; }
        public string Reason { get; set; }
        public double Slope { get; set; }
        public double Score { get; set; }
        public double RSquared { get; set; }
        public double AnnualizedReturn { get; set; }
        public double Beta { get; set; }
        public int BetaMonths { get; set; }
        public double SharpeRatio { get; set; }

        public int CompareTo(CMTCandidate other)
        {
            // Calling CompareTo on the other value reverses the usual order. With this Score at 5
            // and the other's at 3, 3.CompareTo(5) is -1, so 5 sorts first. Since double.CompareTo
            // ranks NaN below every number, a NaN score sorts last.
            int result = other.Score.CompareTo(Score);
            if (0 == result)
                result = other.SharpeRatio.CompareTo(SharpeRatio);
            return result;
        }

        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvps = new NVPCollection();
            // Symbol must be set before this is called, because ToString is invoked on it.
            nvps.Add(new NVP("Symbol", Symbol.ToString()));
            // The date is written in the current culture's default format, and FromNVPCollection
            // must read that same text back.
            nvps.Add(new NVP("AnalysisDate", AnalysisDate.ToString()));
            AddIfNumber(nvps, "EPSSlope", EPSSlope);
            AddIfNumber(nvps, "ProfitMarginSlope", ProfitMarginSlope);
            AddIfNumber(nvps, "PriceSlope", PriceSlope);
            AddIfNumber(nvps, "Volatility", Volatility);
            // Volume, Violation and BetaMonths are written unconditionally, since integers and
            // bools have no NaN.
            nvps.Add(new NVP("Volume", Volume.ToString()));
            nvps.Add(new NVP("Violation", Violation.ToString()));
            AddIfNumber(nvps, "Slope", Slope);
            AddIfNumber(nvps, "Score", Score);
            AddIfNumber(nvps, "RSquared", RSquared);
            AddIfNumber(nvps, "AnnualizedReturn", AnnualizedReturn);
            AddIfNumber(nvps, "Beta", Beta);
            nvps.Add(new NVP("BetaMonths", BetaMonths.ToString()));
            AddIfNumber(nvps, "SharpeRatio", SharpeRatio);
            // Reason is written only when set, so a passing candidate has no Reason key.
            if (null != Reason)
                nvps.Add(new NVP("Reason", Reason));
            return nvps;
        }

        private static void AddIfNumber(NVPCollection nvps, string name, double value)
        {
            // Only NaN is filtered; infinities are still written.
            if (!double.IsNaN(value))
                nvps.Add(new NVP(name, value.ToString()));
        }

        public static CMTCandidate FromNVPCollection(NVPCollection nvpCollection)
        {
            CMTCandidate result = new CMTCandidate();
            // Each key below is checked before it is read, so a missing key leaves the
            // constructor's value in place: 0 for numbers, false for Violation and null for
            // strings.
            NVPDictionary dict = nvpCollection.ToDictionary();
            if (dict.ContainsKey("Symbol")) result.Symbol = dict["Symbol"].Get<string>();
            if (dict.ContainsKey("AnalysisDate")) result.AnalysisDate = dict["AnalysisDate"].Get<DateTime>();
            if (dict.ContainsKey("EPSSlope")) result.EPSSlope = dict["EPSSlope"].Get<double>();
            if (dict.ContainsKey("ProfitMarginSlope")) result.ProfitMarginSlope = dict["ProfitMarginSlope"].Get<double>();
            if (dict.ContainsKey("PriceSlope")) result.PriceSlope = dict["PriceSlope"].Get<double>();
            if (dict.ContainsKey("Volatility")) result.Volatility = dict["Volatility"].Get<double>();
            if (dict.ContainsKey("Volume")) result.Volume = dict["Volume"].Get<long>();
            if (dict.ContainsKey("Violation")) result.Violation = dict["Violation"].Get<bool>();
            if (dict.ContainsKey("Slope")) result.Slope = dict["Slope"].Get<double>();
            if (dict.ContainsKey("Score")) result.Score = dict["Score"].Get<double>();
            if (dict.ContainsKey("RSquared")) result.RSquared = dict["RSquared"].Get<double>();
            if (dict.ContainsKey("AnnualizedReturn")) result.AnnualizedReturn = dict["AnnualizedReturn"].Get<double>();
            if (dict.ContainsKey("Beta")) result.Beta = dict["Beta"].Get<double>();
            if (dict.ContainsKey("BetaMonths")) result.BetaMonths = dict["BetaMonths"].Get<int>();
            if (dict.ContainsKey("SharpeRatio")) result.SharpeRatio = dict["SharpeRatio"].Get<double>();
            if (dict.ContainsKey("Reason")) result.Reason = dict["Reason"].Get<string>();
            return result;
        }

        /// <summary>
        /// Column names in the order ToString writes them.
        /// </summary>
        public static string Header()
        {
            // These are fourteen columns. Unlike the name/value form, PriceSlope comes before
            // ProfitMarginSlope and EPSSlope.
            return "Symbol,AnalysisDate,PriceSlope,ProfitMarginSlope,EPSSlope,Volatility,Volume,Slope,Score,RSquared,AnnualizedReturn,Beta,BetaMonths,SharpeRatio";
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Values are appended as-is, so a NaN shows up here as text, while ToNVPCollection
            // drops it.
            sb.Append(Symbol).Append(",")
              .Append(AnalysisDate.ToShortDateString()).Append(",")
              .Append(PriceSlope).Append(",")
              .Append(ProfitMarginSlope).Append(",")
              .Append(EPSSlope).Append(",")
              .Append(Volatility).Append(",")
              .Append(Volume).Append(",")
              .Append(Slope).Append(",")
              .Append(Score).Append(",")
              .Append(RSquared).Append(",")
              .Append(AnnualizedReturn).Append(",")
              .Append(Beta).Append(",")
              .Append(BetaMonths).Append(",")
              .Append(SharpeRatio);
            return sb.ToString();
        }
    }
}
