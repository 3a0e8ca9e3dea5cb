/*
 * Holds the settings of the CMT trend screen, with defaults from the constructor. ToNVPCollection
 * writes all 22 settings as strings. FromNVPCollection starts from a default object and overwrites
 * each of those 22 settings from the dictionary. The keys and types on each side must match one
 * for one: adding a setting means adding it to the constructor, the writer and the reader.
 */
using MarketData.Utils;

using System.Collections.Generic;

namespace MarketData.Generator.CMTrend
{
    /// <summary>
    /// Settings for the CMT trend screen, with defaults set in the constructor and conversion to
    /// and from name/value pairs. DailyReturnLimit is a fraction; the 52 week limits are percents.
    /// </summary>
    public class CMTParams
    {
        public CMTParams()
        {
            // 1000000000 is one billion.
            MarketCapLowerLimit = 1000000000;
            NoTradeSymbols = "GBTC,YOKU,PNY,RFMD,ASAZY,USMO,VNR,STB,XIV,SYNT,DFP";
            UseTradeOnlySectors = false;
            // An empty string, not null, so ToNVPCollection can call ToString on it.
            UseTradeOnlySectorsSectors = "";

            LiquidityCheck = true;
            // MinVolume is a whole-number threshold.
            MinVolume = 1000;
            // These are percent values: 80.0 is eighty percent, not 0.80 as DailyReturnLimit would
            // write it.
            MinPercentReturnOver52WeekLow = 80.0;
            MinPercentReturnProximityTo52WeekHigh = 30.0;
            MinRSI = 70.0;
            DMA200Horizon = 15;
            // A fraction: 0.25 means 25 percent.
            DailyReturnLimit = 0.25;
            UsePriceSlopeIndicator = true;
            // UsePriceSlopeIndicatorDays counts days, and it only matters when
            // UsePriceSlopeIndicator is on.
            UsePriceSlopeIndicatorDays = 20;
            EPSCheck = true;
            ProfitMarginCheck = true;

            // BetaMonths counts months, and MaxBeta only applies when UseMaxBeta is true.
            BetaMonths = 36;
            UseMaxBeta = false;
            MaxBeta = 2.0;

            // The MACD setup is kept as text and is passed through the name/value form unchanged;
            // this class never parses it.
            MACDSetup = "(12,26,9)";
            // MACDSignalDays counts days; the two reject flags are independent switches.
            MACDSignalDays = 5;
            MACDRejectStrongSells = true;
            MACDRejectWeakSells = true;
        }

        public double MarketCapLowerLimit { get; set; }
        public string NoTradeSymbols { get; set; }
        public bool UseTradeOnlySectors { get; set; }
        public string UseTradeOnlySectorsSectors { get; set; }

        public List<string> NoTradeSymbolsList
        {
            // The list is rebuilt from NoTradeSymbols on every read, and a null string gives a
            // null list.
            get
            {
                if (NoTradeSymbols == null)
                    return null;
                return Utility.ToList(NoTradeSymbols, ',');
            }
        }

        public bool LiquidityCheck { get; set; }
        public int MinVolume { get; set; }
        public double MinPercentReturnOver52WeekLow { get; set; }
        public double MinPercentReturnProximityTo52WeekHigh { get; set; }
        public double MinRSI { get; set; }
        public int DMA200Horizon { get; set; }
        public double DailyReturnLimit { get; set; }
        public bool UsePriceSlopeIndicator { get; set; }
        public int UsePriceSlopeIndicatorDays { get; set; }
        public bool EPSCheck { get; set; }
        public bool ProfitMarginCheck { get; set; }

        public int BetaMonths { get; set; }
        public bool UseMaxBeta { get; set; }
        public double MaxBeta { get; set; }

        public string MACDSetup { get; set; }
        public int MACDSignalDays { get; set; }
        public bool MACDRejectStrongSells { get; set; }
        public bool MACDRejectWeakSells { get; set; }

        /// <summary>
        /// Key names must match those FromNVPCollection reads; a null string setting throws here.
        /// </summary>
        public NVPCollection ToNVPCollection()
        {
            // Every value goes through ToString, so bools become "True" or "False" and doubles use
            // the current culture's number format. Get<T> in FromNVPCollection must read that same
            // text back.
            NVPCollection collection = new NVPCollection()
            {
                new NVP("MarketCapLowerLimit", MarketCapLowerLimit.ToString()),
                new NVP("NoTradeSymbols", NoTradeSymbols.ToString()),
                new NVP("UseTradeOnlySectors", UseTradeOnlySectors.ToString()),
                new NVP("UseTradeOnlySectorsSectors", UseTradeOnlySectorsSectors.ToString()),
                new NVP("LiquidityCheck", LiquidityCheck.ToString()),
                new NVP("MinVolume", MinVolume.ToString()),
                new NVP("MinPercentReturnOver52WeekLow", MinPercentReturnOver52WeekLow.ToString()),
                new NVP("MinPercentReturnProximityTo52WeekHigh", MinPercentReturnProximityTo52WeekHigh.ToString()),
                new NVP("MinRSI", MinRSI.ToString()),
                new NVP("DMA200Horizon", DMA200Horizon.ToString()),
                new NVP("DailyReturnLimit", DailyReturnLimit.ToString()),
                new NVP("UsePriceSlopeIndicator", UsePriceSlopeIndicator.ToString()),
                new NVP("UsePriceSlopeIndicatorDays", UsePriceSlopeIndicatorDays.ToString()),
                new NVP("EPSCheck", EPSCheck.ToString()),
                new NVP("ProfitMarginCheck", ProfitMarginCheck.ToString()),
                new NVP("BetaMonths", BetaMonths.ToString()),
                new NVP("UseMaxBeta", UseMaxBeta.ToString()),
                new NVP("MaxBeta", MaxBeta.ToString()),
                new NVP("MACDSetup", MACDSetup.ToString()),
                new NVP("MACDSignalDays", MACDSignalDays.ToString()),
                new NVP("MACDRejectStrongSells", MACDRejectStrongSells.ToString()),
                new NVP("MACDRejectWeakSells", MACDRejectWeakSells.ToString())
            };
            return collection;
        }

        public static CMTParams FromNVPCollection(NVPCollection nvpCollection)
        {
            // The defaults set here are all overwritten below, so they do not act as fallbacks for
            // missing keys.
            CMTParams p = new CMTParams();
            NVPDictionary dict = nvpCollection.ToDictionary();
            // Each key is read without a ContainsKey check, unlike CMTCandidate.FromNVPCollection.
            // The input must hold all 22 keys, as written by ToNVPCollection.
            p.MarketCapLowerLimit = dict["MarketCapLowerLimit"].Get<double>();
            p.NoTradeSymbols = dict["NoTradeSymbols"].Get<string>();
            p.UseTradeOnlySectors = dict["UseTradeOnlySectors"].Get<bool>();
            p.UseTradeOnlySectorsSectors = dict["UseTradeOnlySectorsSectors"].Get<string>();
            p.LiquidityCheck = dict["LiquidityCheck"].Get<bool>();
            p.MinVolume = dict["MinVolume"].Get<int>();
            p.MinPercentReturnOver52WeekLow = dict["MinPercentReturnOver52WeekLow"].Get<double>();
            p.MinPercentReturnProximityTo52WeekHigh = dict["MinPercentReturnProximityTo52WeekHigh"].Get<double>();
            p.MinRSI = dict["MinRSI"].Get<double>();
            p.DMA200Horizon = dict["DMA200Horizon"].Get<int>();
            p.DailyReturnLimit = dict["DailyReturnLimit"].Get<double>();
            p.UsePriceSlopeIndicator = dict["UsePriceSlopeIndicator"].Get<bool>();
            p.UsePriceSlopeIndicatorDays = dict["UsePriceSlopeIndicatorDays"].Get<int>();
            p.EPSCheck = dict["EPSCheck"].Get<bool>();
            p.ProfitMarginCheck = dict["ProfitMarginCheck"].Get<bool>();
            p.BetaMonths = dict["BetaMonths"].Get<int>();
            p.UseMaxBeta = dict["UseMaxBeta"].Get<bool>();
            p.MaxBeta = dict["MaxBeta"].Get<double>();
            p.MACDSetup = dict["MACDSetup"].Get<string>();
            p.MACDSignalDays = dict["MACDSignalDays"].Get<int>();
            p.MACDRejectStrongSells = dict["MACDRejectStrongSells"].Get<bool>();
            p.MACDRejectWeakSells = dict["MACDRejectWeakSells"].Get<bool>();
            return p;
        }
    }
}
