/*
 * Holds one symbol's analysis metrics (slopes, volatility, volume, score, return and Sharpe ratio,
 * plus a violation flag and reason) and moves them between three forms. ToNVPCollection writes
 * named pairs and FromNVPCollection reads them back by name. Header and ToString together produce
 * a comma-separated table, one header row followed by one row per candidate. The pair form and the
 * row form differ: only the pairs carry Violation and Reason, and only the pairs skip NaN values.
 */
using System;
using System.Linq;
using System.Text;
using MarketData.Utils;

namespace MarketData.Generator.MMTrend
{
    public class MMCandidate
    {
        private string _Symbol;
        private DateTime _AnalysisDate;
        private double _EPSSlope;
        private double _ProfitMarginSlope;
        private double _PriceSlope;
        private double _Volatility;
        private long _Volume;
        private bool _Violation;
        private double _Slope;
        private double _Score;
        private double _AnnualizedReturn;
        private double _SharpeRatio;
        private string _Reason;

        /// <summary>
        /// Violation starts false, and every other field keeps its type default (null,
        /// DateTime.MinValue, 0), so the doubles start at 0 rather than NaN.
        /// </summary>
        public MMCandidate()
        {
            Violation = false;
        }

        public string Symbol { get => _Symbol; set => _Symbol = value; }
        public DateTime AnalysisDate { get => _AnalysisDate; set => _AnalysisDate = value; }
        public double EPSSlope { get => _EPSSlope; set => _EPSSlope = value; }
        public double ProfitMarginSlope { get => _ProfitMarginSlope; set => _ProfitMarginSlope = value; }
        public double PriceSlope { get => _PriceSlope; set => _PriceSlope = value; }
        public double Volatility { get => _Volatility; set => _Volatility = value; }
        public long Volume { get => _Volume; set => _Volume = value; }
        public bool Violation { get => _Violation; set => _Violation = value; }
        public double Slope { get => _Slope; set => _Slope = value; }
        public double Score { get => _Score; set => _Score = value; }
        public double AnnualizedReturn { get => _AnnualizedReturn; set => _AnnualizedReturn = value; }
        public double SharpeRatio { get => _SharpeRatio; set => _SharpeRatio = value; }
        public string Reason { get => _Reason; set => _Reason = value; }

        /// <summary>
        /// Virtual, so a derived type can add or change pairs.
        /// </summary>
        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvps = new NVPCollection();
            // Symbol must be set before this call, because ToString is called on it with no null
            // check.
            nvps.Add(new NVP("Symbol", Symbol.ToString()));
            // Writes the full date and time, unlike the row form, which writes only the short
            // date.
            nvps.Add(new NVP("AnalysisDate", AnalysisDate.ToString()));
            // Each double is written only when it is not NaN. For example, EPSSlope = NaN produces
            // no EPSSlope pair at all.
            if (!double.IsNaN(EPSSlope))
                nvps.Add(new NVP("EPSSlope", EPSSlope.ToString()));
            if (!double.IsNaN(ProfitMarginSlope))
                nvps.Add(new NVP("ProfitMarginSlope", ProfitMarginSlope.ToString()));
            if (!double.IsNaN(PriceSlope))
                nvps.Add(new NVP("PriceSlope", PriceSlope.ToString()));
            if (!double.IsNaN(Volatility))
                nvps.Add(new NVP("Volatility", Volatility.ToString()));
            // Volume and Violation are value types with no "missing" marker, so they are written
            // every time.
            nvps.Add(new NVP("Volume", Volume.ToString()));
            nvps.Add(new NVP("Violation", Violation.ToString()));
            if (!double.IsNaN(Slope))
                nvps.Add(new NVP("Slope", Slope.ToString()));
            if (!double.IsNaN(Score))
                nvps.Add(new NVP("Score", Score.ToString()));
            if (!double.IsNaN(AnnualizedReturn))
                nvps.Add(new NVP("AnnualizedReturn", AnnualizedReturn.ToString()));
            if (!double.IsNaN(SharpeRatio))
                nvps.Add(new NVP("SharpeRatio", SharpeRatio.ToString()));
            // Reason is omitted when null, which lets FromNVPCollection leave it null on the way
            // back.
            if (null != Reason)
                nvps.Add(new NVP("Reason", Reason.ToString()));

            return nvps;
        }

        /// <summary>
        /// Reads each field by name, and any absent key leaves the field at its constructor
        /// default. A NaN therefore does not survive a round trip: a NaN Score is not written, so
        /// it comes back as 0.
        /// </summary>
        public static MMCandidate FromNVPCollection(NVPCollection nvpCollection)
        {
            MMCandidate result = new MMCandidate();
            // A dictionary lookup means the order of the pairs does not matter.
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
            if (dict.ContainsKey("AnnualizedReturn")) result.AnnualizedReturn = dict["AnnualizedReturn"].Get<double>();
            if (dict.ContainsKey("SharpeRatio")) result.SharpeRatio = dict["SharpeRatio"].Get<double>();
            if (dict.ContainsKey("Reason")) result.Reason = dict["Reason"].Get<string>();

            return result;
        }

        /// <summary>
        /// The column order here must match the order of the Append calls in ToString. Neither
        /// includes Violation or Reason.
        /// </summary>
        public static string Header()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Symbol,AnalysisDate,PriceSlope,ProfitMarginSlope,EPSSlope,Volatility,Volume,Slope,Score,AnnualizedReturn,SharpeRatio");
            return sb.ToString();
        }

        /// <summary>
        /// Builds one comma-separated row in the same column order as Header. NaN values are
        /// appended as text rather than skipped.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",")
              .Append(AnalysisDate.ToShortDateString()).Append(",")
              .Append(PriceSlope).Append(",")
              .Append(ProfitMarginSlope).Append(",")
              .Append(EPSSlope).Append(",")
              .Append(Volatility).Append(",")
              .Append(Volume).Append(",")
              .Append(Slope).Append(",")
              .Append(Score).Append(",")
              .Append(AnnualizedReturn).Append(",")
              .Append(SharpeRatio);
            return sb.ToString();
        }
    }
}
