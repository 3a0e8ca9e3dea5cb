/*
 * MMParams holds the settings for one MM trend run as a set of public properties. The constructor
 * gives every property a default. FromNVPCollection builds on those defaults and ToNVPCollection
 * is its inverse: each turns the settings into, or reads them from, a list of name/value string
 * pairs keyed by the property names. The *List and *Collection properties split the
 * comma-separated string settings through Utility.ToList on each access. DisplayHeader and then
 * DisplayConfiguration write a "Setting,Value" header and one comma-joined line per setting to the
 * DEBUG trace, which reads as a two-column table when called in that order.
 */
using MarketData.Utils;

using System.Collections.Generic;


namespace MarketData.Generator.MMTrend
{
	public class MMParams
	{
		public MMParams()
		{
			// AnalysisDate takes today's date at midnight, while TradeDate keeps the current time
			// of day. Only the date part of either survives ToNVPCollection, because it writes
			// them with ToShortDateString.
			AnalysisDate = System.DateTime.Now.Date;
			TradeDate = System.DateTime.Now;

			SidewaysDetection = false;			
			SidewaysAfterDays = 30;

			MaxDailyPositions = 3;
			MaxOpenPositions = 6;

			// This comma-separated text is what NoTradeSymbolsList splits. Editing the string is
			// the only way to change the list, since the list property builds a new list from it
			// on each read.
			NoTradeSymbols = "GBTC,YOKU,PNY,RFMD,ASAZY,USMO,VNR,STB,XIV,SYNT,DFP";
			// This is an empty string rather than null, so OnlyTradeSymbolsList passes it to
			// Utility.ToList instead of returning null. FromNVPCollection also leaves this value
			// in place when its input has no OnlyTradeSymbols entry.
			OnlyTradeSymbols = "";

			InitialCash = 10000;
			TotalRiskPercentDecimal = 0.05; // 5 percent risk
			PositionRiskPercentDecimal = 0.12; // 12% risk per position

			CheckOutliersInReturnStream = true;
			DailyReturnLimit = 0.25; // daily return limit 25%			

			MinRSI = 70.00;
			MinDaysBetweenReholding = 30;

			EquityOnly = false;
			// These two thresholds are stored as 30.0 and 80.0, a different scale from the
			// *PercentDecimal fields such as 0.05 and 0.12.
			MinPercentReturnProximityTo52WeekHigh = 30.0;

			MinPercentReturnOver52WeekLow = 80.0;
			ProfitMarginCheck = true; 
			EPSCheck = true; 

			LiquidityCheck = true;
			MinVolume = 1000; // 1000 shares

			DMA200Horizon = 15;

			MinDaysBetweenStopAdjustments = 30; // 30			
			MinDaysBetweenInitialStopAdjustment = 5;

			MaxPricingExceptions = 3;

			#region MM Trend Benchmark Parameters
			UseMarketIndicator = true;
			Benchmark = "SPY";
			BenchmarkMovingAverageDays = 200;
			BenchmarkMovingAverageHorizon = 5;
			#endregion MM Trend Benchmark Parameters

			#region MM Trend Stop Limit Scaling Parameters
			UseStopLimitScaling = true; 

			// AverageTrueRange
			StopLimitScalingType = "AverageTrueRange";
			StopLimitScalingVolatilityDays = 5;

			StopLimitScalingDays = 180; // 180
			// This is kept as text that names another property. Nothing in this class evaluates
			// it, so changing PositionRiskPercentDecimal does not rewrite this string, and it is
			// saved and restored as the same text.
			StopLimitScalingMinFactor = "PositionRiskPercentDecimal/3.00";
			#endregion MM Trend Stop Limit Scaling Parameters

			#region MM Trend DMA Break Parameters
			SellOnDMABreak = true;
			// DMABreakValuesCollection splits this on ',', but only while SellOnDMABreak is true.
			// The default "200" therefore gives a single entry.
			DMABreakValues = "200";
			DMABreakForceBreak = false;
			#endregion MM Trend DMA Break Parameters

			// Entries
			// Available types: PriceTrend, MACD, VolumeTrend, NarrowRange, Gap
			EntryType = "NarrowRange,MACD,PriceTrend,VolumeTrend";

			PriceTrendDays = 20; // 2,5, 10, 20

			EntryHorizon = 30; // 30 trade days OR 45 calendar days

			// The MACD settings stay a single string here. This class never parses the three
			// numbers inside the parentheses; it only stores, writes out and reads back the text.
			MACDSetup = "(12,26,9)";
			MACDSignalDays = 5;
			MACDRejectStrongSells=true;
			MACDRejectWeakSells=true;

			VolumeTrendDays=10;

			// OPEN candidates are valid for 180 trade days before closing down
			CandidateExpiryDays = 180;

			// The value 40 is also what FromNVPCollection leaves in place for input that has no
			// ChannelBreakoutHorizon entry.
			ChannelBreakoutHorizon = 40;
		}

		public System.DateTime AnalysisDate { get; set; }
		public System.DateTime TradeDate { get; set; }

		public bool SidewaysDetection { get; set; }
		public int SidewaysAfterDays { get; set; }

		public int PriceTrendDays { get; set; }

		public bool CheckOutliersInReturnStream { get; set; }
		public double DailyReturnLimit { get; set; }

		public int MaxDailyPositions { get; set; }
		public int MaxOpenPositions { get; set; }

		public string NoTradeSymbols { get; set; }
		public string OnlyTradeSymbols { get; set; }

		public double MinRSI { get; set; }

		/// <summary>
		/// This returns null when NoTradeSymbols is null, unlike DMABreakValuesCollection and
		/// EntryTypesCollection, which return an empty list in that case. Callers of both symbol
		/// lists must therefore handle null. Each read builds a fresh list, so changes made to a
		/// returned list do not carry back into NoTradeSymbols.
		/// </summary>
		public List<string> NoTradeSymbolsList
		{
			get
			{
				if (NoTradeSymbols == null)
					return null;

				return Utility.ToList(this.NoTradeSymbols, ',');
			}
		}
		/// <summary>
		/// This follows the same null-in, null-out rule as NoTradeSymbolsList. The default "" is
		/// not null, so it goes through Utility.ToList.
		/// </summary>
		public List<string> OnlyTradeSymbolsList
		{
			get
			{
				if (OnlyTradeSymbols == null)
					return null;

				return Utility.ToList(this.OnlyTradeSymbols, ',');
			}
		}

		public double InitialCash { get; set; }

		public double TotalRiskPercentDecimal { get; set; }
		public double PositionRiskPercentDecimal { get; set; }

		public bool EquityOnly { get; set; }
		public double MinPercentReturnProximityTo52WeekHigh { get; set; }
		public double MinPercentReturnOver52WeekLow { get; set; }
		public bool ProfitMarginCheck { get; set; }
		public bool EPSCheck { get; set; } 

		public int MinDaysBetweenReholding { get; set; }

		public bool LiquidityCheck { get; set; } 
		public int MinVolume { get; set; }
		public int DMA200Horizon { get; set; }

		public int MinDaysBetweenStopAdjustments { get; set; }
		public int MinDaysBetweenInitialStopAdjustment { get; set; } 
		public int MaxPricingExceptions { get; set; }

		public string MACDSetup { get; set; }
		public int MACDSignalDays { get; set; }
		public bool MACDRejectStrongSells { get; set; } 
		public bool MACDRejectWeakSells { get; set; }

		#region MM Trend Benchmark Parameters
		public bool UseMarketIndicator { get; set; }
		public string Benchmark { get; set; }
		public int BenchmarkMovingAverageDays { get; set; }
		public int BenchmarkMovingAverageHorizon { get; set; }
		#endregion

		#region MM Trend Stop Limit Scaling Parameters
		public bool UseStopLimitScaling { get; set; }
		public string StopLimitScalingType { get; set; }
		public int StopLimitScalingDays { get; set; }
		public string StopLimitScalingMinFactor { get; set; }
		public int StopLimitScalingVolatilityDays { get; set; }
		#endregion

		#region MM Trend DMA Break Parameters
		public bool SellOnDMABreak { get; set; }
		public string DMABreakValues { get; set; }
		public bool DMABreakForceBreak { get; set; } 
		/// <summary>
		/// This yields an empty list when SellOnDMABreak is false, even if DMABreakValues holds
		/// text. Turning the flag off therefore empties this collection, while DMABreakValues
		/// itself is still shown, saved and restored unchanged.
		/// </summary>
		public List<string> DMABreakValuesCollection
		{
			get
			{
				if (!SellOnDMABreak || DMABreakValues == null)
				{
					return new List<string>();
				}
				
				return Utility.ToList(this.DMABreakValues, ',');
			}
		}
		#endregion

		#region Entry Parameters
		public string EntryType { get; set; }
		/// <summary>
		/// The default "NarrowRange,MACD,PriceTrend,VolumeTrend" is split on ','. A null EntryType
		/// gives an empty list rather than null.
		/// </summary>
		public List<string> EntryTypesCollection { 
			get
			{
				if (EntryType == null)
				{
					return new List<string>();
				}

				return Utility.ToList(this.EntryType, ',');
				} 
		}

		public int EntryHorizon { get; set; }
		#endregion

		public int CandidateExpiryDays { get; set; }

		// Volume Trend
		public int VolumeTrendDays { get; set; }

		public int ChannelBreakoutHorizon { get; set; }

		/// <summary>
		/// This writes the column header for the "Name,Value" lines that DisplayConfiguration
		/// emits, so call it first.
		/// </summary>
		public void DisplayHeader()
		{
			MDTrace.WriteLine(LogLevel.DEBUG, $"Setting,Value");
		}

		/// <summary>
		/// Each key must match, exactly, the name that FromNVPCollection looks up, or the round
		/// trip loses or fails on that setting. Every string property is passed through ToString(),
		/// so none of them may be null when this runs. Numbers go through the parameterless
		/// ToString, which formats them with the current culture.
		/// </summary>
		public NVPCollection ToNVPCollection()
		{
			NVPCollection collection = new NVPCollection()
			{
				new NVP("AnalysisDate", AnalysisDate.ToShortDateString()),
				new NVP("TradeDate", TradeDate.ToShortDateString()),

				new NVP("SidewaysDetection",SidewaysDetection.ToString()),
				new NVP("SidewaysAfterDays", SidewaysAfterDays.ToString()),

				new NVP("PriceTrendDays", PriceTrendDays.ToString()),

				new NVP("CheckOutliersInReturnStream", CheckOutliersInReturnStream.ToString()),
				new NVP("DailyReturnLimit", DailyReturnLimit.ToString()),

				new NVP("MaxDailyPositions", MaxDailyPositions.ToString()),
				new NVP("MaxOpenPositions", MaxOpenPositions.ToString()),
				new NVP("NoTradeSymbols", NoTradeSymbols.ToString()),
				new NVP("OnlyTradeSymbols", OnlyTradeSymbols.ToString()),

				new NVP("MinRSI", MinRSI.ToString()),

				new NVP("InitialCash", InitialCash.ToString()),
				new NVP("TotalRiskPercentDecimal", TotalRiskPercentDecimal.ToString()),
				new NVP("PositionRiskPercentDecimal",PositionRiskPercentDecimal.ToString()),

				new NVP("EquityOnly", EquityOnly.ToString()),
				new NVP("MinPercentReturnProximityTo52WeekHigh", MinPercentReturnProximityTo52WeekHigh.ToString()),
				new NVP("MinPercentReturnOver52WeekLow", MinPercentReturnOver52WeekLow.ToString()),
				new NVP("ProfitMarginCheck", ProfitMarginCheck.ToString()),
				new NVP("EPSCheck", EPSCheck.ToString()),

				new NVP("MinDaysBetweenReholding", MinDaysBetweenReholding.ToString()),

				new NVP("LiquidityCheck", LiquidityCheck.ToString()),
				new NVP("MinVolume", MinVolume.ToString()),

				new NVP("DMA200Horizon", DMA200Horizon.ToString()),
				new NVP("MinDaysBetweenStopAdjustments", MinDaysBetweenStopAdjustments.ToString()),
				new NVP("MinDaysBetweenInitialStopAdjustment", MinDaysBetweenInitialStopAdjustment.ToString()),
				
				new NVP("MaxPricingExceptions", MaxPricingExceptions.ToString()),

				new NVP("MACDSetup", MACDSetup.ToString()),
				new NVP("MACDSignalDays", MACDSignalDays.ToString()),
				new NVP("MACDRejectStrongSells", MACDRejectStrongSells.ToString()),
				new NVP("MACDRejectWeakSells", MACDRejectWeakSells.ToString()),

				new NVP("UseMarketIndicator", UseMarketIndicator.ToString()),
				new NVP("Benchmark", Benchmark.ToString()),
				new NVP("BenchmarkMovingAverageDays", BenchmarkMovingAverageDays.ToString()),
				new NVP("BenchmarkMovingAverageHorizon", BenchmarkMovingAverageHorizon.ToString()),

				new NVP("UseStopLimitScaling", UseStopLimitScaling.ToString()),
				new NVP("StopLimitScalingType", StopLimitScalingType.ToString()),
				new NVP("StopLimitScalingDays", StopLimitScalingDays.ToString()),
				new NVP("StopLimitScalingMinFactor", StopLimitScalingMinFactor.ToString()),
				new NVP("StopLimitScalingVolatilityDays", StopLimitScalingVolatilityDays.ToString()),

				new NVP("SellOnDMABreak", SellOnDMABreak.ToString()),
				new NVP("DMABreakValues", DMABreakValues.ToString()),
				new NVP("DMABreakForceBreak", DMABreakForceBreak.ToString()),

				new NVP("EntryType", EntryType.ToString()),
				new NVP("EntryHorizon", EntryHorizon.ToString()),

				new NVP("CandidateExpiryDays", CandidateExpiryDays.ToString()),

				new NVP("VolumeTrendDays", VolumeTrendDays.ToString()),
				new NVP("ChannelBreakoutHorizon", ChannelBreakoutHorizon.ToString())
			};

			// A value of TradeDate with a time of day comes back from a round trip through this
			// collection as the date alone, because only ToShortDateString text was written.
			return collection;
		}

		/// <summary>
		/// This starts from a default-constructed instance so that entries guarded by ContainsKey
		/// fall back to the constructor values. For example, input without VolumeTrendDays yields
		/// 10, and input without StopLimitScalingType yields "AverageTrueRange". All other keys are
		/// read with no presence check, so input for this method needs every one of them.
		/// </summary>
		public static MMParams FromNVPCollection(NVPCollection nvpCollection)
		{
			MMParams p = new MMParams();

			// All lookups below go through this dictionary by property name.
			NVPDictionary dict = nvpCollection.ToDictionary();

			// These overwrite the constructor's current-date values, so the result never keeps the
			// time at which it was rebuilt.
			p.AnalysisDate = dict["AnalysisDate"].Get<System.DateTime>();
			p.TradeDate = dict["TradeDate"].Get<System.DateTime>();

			p.SidewaysDetection = dict["SidewaysDetection"].Get<bool>();
			p.SidewaysAfterDays = dict["SidewaysAfterDays"].Get<int>();

			p.PriceTrendDays = dict["PriceTrendDays"].Get<int>();

			p.CheckOutliersInReturnStream = dict["CheckOutliersInReturnStream"].Get<bool>();
			p.DailyReturnLimit = dict["DailyReturnLimit"].Get<double>();

			p.MaxDailyPositions = dict["MaxDailyPositions"].Get<int>();
			p.MaxOpenPositions = dict["MaxOpenPositions"].Get<int>();
			

			// NoTradeSymbols is read unconditionally, whereas OnlyTradeSymbols just below is read
			// only when present and otherwise stays "".
			p.NoTradeSymbols = dict["NoTradeSymbols"].Get<string>();

			if (dict.ContainsKey("OnlyTradeSymbols"))
				p.OnlyTradeSymbols = dict["OnlyTradeSymbols"].Get<string>();


			p.MinRSI = dict["MinRSI"].Get<double>();

			p.InitialCash = dict["InitialCash"].Get<double>();
			p.TotalRiskPercentDecimal = dict["TotalRiskPercentDecimal"].Get<double>();
			p.PositionRiskPercentDecimal = dict["PositionRiskPercentDecimal"].Get<double>();

			p.EquityOnly = dict["EquityOnly"].Get<bool>();
			p.MinPercentReturnProximityTo52WeekHigh = dict["MinPercentReturnProximityTo52WeekHigh"].Get<double>();
			p.MinPercentReturnOver52WeekLow = dict["MinPercentReturnOver52WeekLow"].Get<double>();
			p.ProfitMarginCheck = dict["ProfitMarginCheck"].Get<bool>();
			p.EPSCheck = dict["EPSCheck"].Get<bool>();

			p.MinDaysBetweenReholding = dict["MinDaysBetweenReholding"].Get<int>();

			p.LiquidityCheck = dict["LiquidityCheck"].Get<bool>();
			p.MinVolume = dict["MinVolume"].Get<int>();

			p.DMA200Horizon = dict["DMA200Horizon"].Get<int>();
			p.MinDaysBetweenStopAdjustments = dict["MinDaysBetweenStopAdjustments"].Get<int>();
			p.MinDaysBetweenInitialStopAdjustment = dict["MinDaysBetweenInitialStopAdjustment"].Get<int>();
			p.MaxPricingExceptions = dict["MaxPricingExceptions"].Get<int>();

			p.MACDSetup = dict["MACDSetup"].Get<string>();
			p.MACDSignalDays = dict["MACDSignalDays"].Get<int>();
			p.MACDRejectStrongSells = dict["MACDRejectStrongSells"].Get<bool>();
			p.MACDRejectWeakSells = dict["MACDRejectWeakSells"].Get<bool>();

			p.UseMarketIndicator = dict["UseMarketIndicator"].Get<bool>();
			p.Benchmark = dict["Benchmark"].Get<string>();
			p.BenchmarkMovingAverageDays = dict["BenchmarkMovingAverageDays"].Get<int>();
			p.BenchmarkMovingAverageHorizon = dict["BenchmarkMovingAverageHorizon"].Get<int>();

			p.UseStopLimitScaling = dict["UseStopLimitScaling"].Get<bool>();

			// When this key is absent, the constructor value "AverageTrueRange" remains.
			if (dict.ContainsKey("StopLimitScalingType"))
				p.StopLimitScalingType = dict["StopLimitScalingType"].Get<string>();

			p.StopLimitScalingDays = dict["StopLimitScalingDays"].Get<int>();
			p.StopLimitScalingMinFactor = dict["StopLimitScalingMinFactor"].Get<string>();
			p.StopLimitScalingVolatilityDays = dict["StopLimitScalingVolatilityDays"].Get<int>();

			p.SellOnDMABreak = dict["SellOnDMABreak"].Get<bool>();
			p.DMABreakValues = dict["DMABreakValues"].Get<string>();

			// When this key is absent, DMABreakForceBreak stays at its constructor value, false.
			if (dict.ContainsKey("DMABreakForceBreak"))
				p.DMABreakForceBreak = dict["DMABreakForceBreak"].Get<bool>();

			p.EntryType = dict["EntryType"].Get<string>();
			p.EntryHorizon = dict["EntryHorizon"].Get<int>();

			p.CandidateExpiryDays = dict["CandidateExpiryDays"].Get<int>();

			// The last two settings are optional in the input; when absent they keep 10 and 40
			// from the constructor.
			if (dict.ContainsKey("VolumeTrendDays"))
				p.VolumeTrendDays = dict["VolumeTrendDays"].Get<int>();

			if (dict.ContainsKey("ChannelBreakoutHorizon"))
				p.ChannelBreakoutHorizon = dict["ChannelBreakoutHorizon"].Get<int>();

			return p;
		}


		/// <summary>
		/// String interpolation prints a null string as empty, so unlike ToNVPCollection this
		/// method runs with null string settings. DateTimes print in their full default format,
		/// including the time, rather than the short date that ToNVPCollection saves. The line
		/// order differs slightly from ToNVPCollection, for example CheckOutliersInReturnStream
		/// comes after the risk values here.
		/// </summary>
		public void DisplayConfiguration()
		{
			MDTrace.WriteLine(LogLevel.DEBUG, $"AnalysisDate,{AnalysisDate}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"TradeDate,{TradeDate}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"SidewaysDetection,{SidewaysDetection}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"SidewaysAfterDays,{SidewaysAfterDays}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"PriceTrendDays,{PriceTrendDays}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"MaxDailyPositions,{MaxDailyPositions}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MaxOpenPositions,{MaxOpenPositions}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"NoTradeSymbols,{NoTradeSymbols}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"OnlyTradeSymbols,{OnlyTradeSymbols}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"InitialCash,{InitialCash}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"TotalRiskPercentDecimal,{TotalRiskPercentDecimal}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"PositionRiskPercentDecimal,{PositionRiskPercentDecimal}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"CheckOutliersInReturnStream,{CheckOutliersInReturnStream}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"DailyReturnLimit,{DailyReturnLimit}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"MinRSI,{MinRSI}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinDaysBetweenReholding,{MinDaysBetweenReholding}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"EquityOnly,{EquityOnly}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinPercentReturnProximityTo52WeekHigh,{MinPercentReturnProximityTo52WeekHigh}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinPercentReturnOver52WeekLow,{MinPercentReturnOver52WeekLow}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"ProfitMarginCheck,{ProfitMarginCheck}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"EPSCheck,{EPSCheck}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"LiquidityCheck,{LiquidityCheck}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinVolume,{MinVolume}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"DMA200Horizon,{DMA200Horizon}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinDaysBetweenStopAdjustments,{MinDaysBetweenStopAdjustments}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MinDaysBetweenInitialStopAdjustment,{MinDaysBetweenInitialStopAdjustment}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MaxPricingExceptions,{MaxPricingExceptions}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"MACDSetup,{MACDSetup}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MACDSignalDays,{MACDSignalDays}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MACDRejectStrongSells,{MACDRejectStrongSells}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"MACDRejectWeakSells,{MACDRejectWeakSells}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"UseMarketIndicator,{UseMarketIndicator}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"Benchmark,{Benchmark}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"BenchmarkMovingAverageDays,{BenchmarkMovingAverageDays}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"BenchmarkMovingAverageHorizon,{BenchmarkMovingAverageHorizon}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"UseStopLimitScaling,{UseStopLimitScaling}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"StopLimitScalingType,{StopLimitScalingType}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"StopLimitScalingDays,{StopLimitScalingDays}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"StopLimitScalingMinFactor,{StopLimitScalingMinFactor}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"StopLimitScalingVolatilityDays,{StopLimitScalingVolatilityDays}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"SellOnDMABreak,{SellOnDMABreak}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"DMABreakValues,{DMABreakValues}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"DMABreakForceBreak,{DMABreakForceBreak}");

			// Here EntryType prints as the raw comma-separated text, not the split
			// EntryTypesCollection.
			MDTrace.WriteLine(LogLevel.DEBUG, $"EntryType,{EntryType}");
			MDTrace.WriteLine(LogLevel.DEBUG, $"EntryHorizon,{EntryHorizon}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"CandidateExpiryDays,{CandidateExpiryDays}");

			MDTrace.WriteLine(LogLevel.DEBUG, $"VolumeTrendDays,{VolumeTrendDays}");
			// This is the last setting written, so DisplayConfiguration lists the same settings as
			// ToNVPCollection, each once.
			MDTrace.WriteLine(LogLevel.DEBUG, $"ChannelBreakoutHorizon,{ChannelBreakoutHorizon}");
		}
	}
}
