/*
 * Holds the settings of the CM momentum screen in one mutable object. The constructor fills every
 * default, and any property can be overwritten afterwards. NoTradeSymbolsList turns the
 * comma-separated NoTradeSymbols string into a list each time it is read. UseCNNHost is the one
 * default read from application configuration rather than written in the code.
 */
using MarketData.Utils;

using System.Collections.Generic;

namespace MarketData.Generator.CMMomentum
{
    /// <summary>
    /// Settings for the CM momentum screen, with defaults set in the constructor. Return limits are
    /// fractions: 0.15 means 15 percent.
    /// </summary>
    public class CMParams
    {
        public CMParams()
        {
            // DayCount, MovingAverageConstraintDays and BenchmarkMovingAverageDays count days,
            // while BetaMonths counts months.
            DayCount = 90;
            MaxPositions = 10;
            MovingAverageConstraintDays = 100;
            DailyReturnLimit = 0.15;
            // 1000000000 is one billion.
            MarketCapLowerLimit = 1000000000;
            // This is kept as a single comma-separated string and is split only through
            // NoTradeSymbolsList.
            NoTradeSymbols = "GBTC,YOKU,PNY,RFMD,ASAZY,USMO,VNR,STB,XIV,SYNT,DFP";

            Benchmark = "SPY";
            BenchmarkMovingAverageDays = 200;

            BetaMonths = 36;
            UseMaxBeta = false;
            MaxBeta = 2.0;

            UseOverExtendedIndicator = true;
            UseOverExtendedIndicatorDays = 20;
            UseOverExtendedIndicatorViolationThreshhold = 1;
            UseOverExtendedIndicatorMarginPercent = 1.0;

            // This is also a comma-separated string, but it has no list property, so readers split
            // it themselves.
            FallbackCandidateBestOf = "SHV,NEAR,BIL,GSY,AGG,ACWX,SCHF,IXUS,DBEF,IEFA,TLT";

            UseCNN = false;
            // The AppSettings indexer returns null when the "cnn_host" key is absent, so
            // UseCNNHost is null unless configured. It is read once, when the object is built.
            UseCNNHost = System.Configuration.ConfigurationManager.AppSettings["cnn_host"];
            UseCNNDayCount = 90;
            // This is a fraction: 0.10 means 10 percent.
            UseCNNRewardPercentDecimal = 0.10;
        }

        public int DayCount { get; set; }
        public int MaxPositions { get; set; }
        public int MovingAverageConstraintDays { get; set; }
        public double DailyReturnLimit { get; set; }
        public double MarketCapLowerLimit { get; set; }
        public string NoTradeSymbols { get; set; }

        public List<string> NoTradeSymbolsList
        {
            // The list is rebuilt from NoTradeSymbols on every read, so a caller looping over
            // symbols should keep one result rather than read the property each time.
            get
            {
                // A null string gives a null list, not an empty one.
                if (NoTradeSymbols == null)
                    return null;
                return Utility.ToList(NoTradeSymbols, ',');
            }
        }

        public string Benchmark { get; set; }
        public int BenchmarkMovingAverageDays { get; set; }

        public int BetaMonths { get; set; }
        public bool UseMaxBeta { get; set; }
        public double MaxBeta { get; set; }

        public bool UseOverExtendedIndicator { get; set; }
        public int UseOverExtendedIndicatorDays { get; set; }
        public int UseOverExtendedIndicatorViolationThreshhold { get; set; }
        public double UseOverExtendedIndicatorMarginPercent { get; set; }

        /// <summary>
        /// Comma-separated symbols the fallback picks the best of.
        /// </summary>
        public string FallbackCandidateBestOf { get; set; }

        public bool UseCNN { get; set; }
        public string UseCNNHost { get; set; }
        public int UseCNNDayCount { get; set; }
        public double UseCNNRewardPercentDecimal { get; set; }
    }
}
