using System.Linq;

using MarketData.Utils;

namespace MarketData.Generator.PELVOROMomentum
{
	/// <summary>
	/// Settings for one backtest run. The constructor fills every setting with a default. The
	/// settings round-trip through ToNVPCollection and FromNVPCollection.
	/// </summary>
	public class PELVOROConfiguration
	{
		/// <summary>
		/// Whether or not to suppress transaction level output during the backtest.
		/// </summary>
		public bool Verbose { get; set; }

		/// <summary>
		/// The holding period of one slot.
		/// </summary>
		public int HoldingPeriod { get; set; }

		/// <summary>
		/// The maximum number of slots in the backtest.
		/// </summary>
		public int MaxPositions { get; set; }

		/// <summary>
		/// These symbols are excluded from consideration. They have known high 1 day returns that are split adjustments, which is commonly the reason for high
		/// 1 day returns.  And, these split-adjustment returns give the illusion of a high 12-month return, when in reality, they are artifacts.
		/// </summary>
		public string NoTradeSymbols { get; set; }

		/// <summary>
		/// Industries and Sectors may be excluded from considerations based on whether we want to invest in those sectors or industries.  Stocks in these industries
		/// are excluded from consideration.
		/// </summary>
		public string NoTradeFinancialSymbols { get; set; }

		/// <summary>
		/// The initial trading cash for the backtest.
		/// </summary>
		public double InitialCash { get; set; }

		/// <summary>
		/// Stop-limits are a mechanism that places a limit-sell automatically if the price of a held stock changes by a certain percentage.  This has the effect of
		/// protecting a portfolio from severe price changes.  When this option is engaged, which is default mode FALSE, you must specify a StopLimitRiskPercentDecimal.
		/// </summary>
		public bool UseStopLimits { get; set; }

		/// <summary>
		/// This value specifies the amount of risk, as a percentage of the cash invested for each position to be risked prior to a stop-limit execution.
		/// Used when UseStopLimits is set to True.
		/// </summary>
		public double StopLimitRiskPercentDecimal { get; set; }

		/// <summary>
		/// This number specifies the number of lookback days used to evaluate the stop-limit scaling decision.
		/// </summary>
		public int StopLimitScalingVolatilityDays { get; set; }

		/// <summary>
		/// The minimum number of days between stop-limit adjustments.
		/// </summary>
		public int MinDaysBetweenStopAdjustments { get; set; }

		/// <summary>
		/// The minimum number of days before the initial stop-limit adjustment.
		/// </summary>
		public int MinDaysBetweenInitialStopAdjustment { get; set; }

		/// <summary>
		/// A recent high temporal distance from the current trading date where we want to set the initial stop-limit constraint on the position.
		/// </summary>
		public int StopLimitPriceTrendDays { get; set; }

		/// <summary>
		/// A numerical multiplier on the most recent ATR to be used for the value of the stop-limit position risk acceptance.
		/// </summary>
		public double StopLimitATRMultiplier { get; set; }

		/// <summary>
		/// The hedging mechanism is a mechanism intended to scale down the portfolio exposure to the market in times of high volatility.
		/// </summary>
		public bool UseHedging { get; set; }

		/// <summary>
		/// The benchmark symbol used to decide whether the portfolio should hedge.
		/// </summary>
		public string HedgeBenchmarkSymbol { get; set; }

		/// <summary>
		/// The hedge has to invest in a short position, which is an inverse to the broad market index.
		/// </summary>
		public string HedgeShortSymbol { get; set; }

		/// <summary>
		/// The percentage of the portfolio that will be allocated to the hedge positions, when and if a hedge is decided to be needed.
		/// </summary>
		public double HedgeRiskPercentDecimal { get; set; }

		/// <summary>
		/// The initial amount of cash earmarked for hedging strategy.
		/// </summary>
		public double HedgeInitialCash { get; set; }

		/// <summary>
		/// This specifies the number of most recent trading days to evaluate whether the hedge will be unwound because the market has recovered.
		/// </summary>
		public int HedgeMinDaysBetweenStopAdjustments;

		/// <summary>
		/// This specifies the number of days that the hedge benchmark must close above a specific SMA window.
		/// </summary>
		public int HedgeCloseAboveSMANDays { get; set; }

		/// <summary>
		/// The number of days to check for a Band Break High.
		/// </summary>
		public int HedgeBandBreakCheckDays { get; set; }

		/// <summary>
		/// A numerical multiplier for the most recent ATR used in the hedge condition.
		/// </summary>
		public double HedgeATRMultiplier { get; set; }

		/// <summary>
		/// When a collection saved without this key is loaded, the constructor default of true is
		/// kept.
		/// </summary>
		public bool KeepSlotPositions { get; set; }

		/// <summary>
		/// The maximum value of pricing exceptions allowed to buy a symbol.
		/// </summary>
		public int MaxPricingExceptions { get; set; }

		/// <summary>
		/// To filter out low-cap companies, set this lower limit on market capitalization.
		/// </summary>
		public double MarketCapLowerLimit { get; set; }

		/// <summary>
		/// To filter out companies by computed P/E ratio, you can set this to true.  You also have to set a MaxPE parameter and identify a value for it.
		/// </summary>
		public bool UsePEScreen { get; set; }

		/// <summary>
		/// Whether to apply the MaxPE limit in the momentum analysis.
		/// </summary>
		public bool UseMaxPEScreen { get; set; }

		/// <summary>
		/// The upper limit for the P/E value.
		/// </summary>
		public double MaxPE { get; set; }

		/// <summary>
		/// StrictMaxPE will eliminate a momentum candidate if any P/E value in the window exceeds the MaxPE parameter.
		/// </summary>
		public bool StrictMaxPE { get; set; }

		/// <summary>
		/// The EBITDA Screen can be used to reduce the possibility of having companies which increase prices simply because revenue margins are improving, but no increase in
		/// actual profitability.
		/// </summary>
		public bool UseEBITDAScreen { get; set; }

		/// <summary>
		/// The Revenue Per Share Screen can be used to reduce the possibility of having companies which increase prices simply because revenue margins are improving, but no increase in
		/// actual profitability.
		/// </summary>
		public bool UseRevenuePerShareScreen { get; set; }

		/// <summary>
		/// To use a beta screen, set this value to true.
		/// </summary>
		public bool UseBetaGenerator { get; set; }

		/// <summary>
		/// Read together with UseBetaGenerator on load. The constructor default is 24.
		/// </summary>
		public int UseBetaGeneratorMonths { get; set; }

		public string Benchmark { get; set; }

		/// <summary>
		/// Use this option to include low-slope beta checking.
		/// </summary>
		public bool UseLowSlopeBetaCheck { get; set; }

		/// <summary>
		/// Set this to the number of days you will look at for a low slope beta.
		/// </summary>
		public int LowSlopeBetaDays { get; set; }

		/// <summary>
		/// Set this threshhold for the minimum slope of the beta.
		/// </summary>
		public double LowSlopeBetaThreshhold { get; set; }

		/// <summary>
		/// To use the MACD filter, set this value to true.
		/// </summary>
		public bool UseMACD { get; set; }

		/// <summary>
		/// The MACD is calculated with (12,26,9).
		/// </summary>
		public string MACDSetup = "(12,26,9)";

		/// <summary>
		/// The number of days used to evaluate the MACD signal.
		/// </summary>
		public int MACDSignalDays { get; set; }

		/// <summary>
		/// To reject a buy signal in strong sell mode, this will reject candidates. Set to true to do that.
		/// </summary>
		public bool MACDRejectStrongSellSignals { get; set; }

		/// <summary>
		/// To reject a buy signal in weak sell mode, this will reject candidates. Set to true to do that.
		/// </summary>
		public bool MACDRejectWeakSellSignals { get; set; }

		/// <summary>
		/// To use stochastics, set this value to true.
		/// </summary>
		public bool UseStochastics { get; set; }

		/// <summary>
		/// This parameter controls the number of days used in the stochastics evaluation.
		/// </summary>
		public int StochasticsSignalDays { get; set; }

		/// <summary>
		/// Stochastics = Strong Sell condition.
		/// </summary>
		public bool StochasticsRejectStrongSells { get; set; }

		/// <summary>
		/// Stocastics = Weak sell condition.
		/// </summary>
		public bool StochasticsRejectWeakSells { get; set; }

		/// <summary>
		/// Use this option to engage the ability to have a fallback candidate in the cases where no candidates have passed.
		/// </summary>
		public bool UseFallbackCandidate { get; set; }

		/// <summary>
		/// Set this to the symbol of the intended fallback candidate.
		/// </summary>
		public string FallbackCandidate { get; set; }

		/// <summary>
		/// Set this to a string of a comma-delimited set of fallback candidates.
		/// </summary>
		public string FallbackCandidateBestOf { get; set; }

		/// <summary>
		/// Use the benchmark mode.
		/// </summary>
		public bool BenchmarkMode { get; set; }

		/// <summary>
		/// Set this to a symbol to use for benchmark purposes. Recommended value is SPY as it represents the S&P 500 index.
		/// </summary>
		public string BenchmarkModeSymbol { get; set; }

		/// <summary>
		/// Set the quality indicator type for the momentum candidates. The default is the Score indicator.
		/// </summary>
		public string QualityIndicatorType { get; set; }

		/// <summary>
		/// Defaults to false, both in the constructor and when loading a collection that lacks this
		/// key.
		/// </summary>
		public bool IncludeTradeMasterForSymbolsHeld { get; set; }

		/// <summary>
		/// These defaults also supply the value for any optional key missing from a collection
		/// given to FromNVPCollection. InitialCash and HedgeInitialCash are not set here, so they
		/// start at 0.
		/// </summary>
		public PELVOROConfiguration()
		{
			Verbose = true;
			BenchmarkMode = false;
			BenchmarkModeSymbol = "SPY";
			HoldingPeriod = 3;
			MaxPositions = 3;
			NoTradeSymbols = "GBTC,YOKU,PNY,RFMD,ASAZY";
			// Entries are separated by commas and may contain spaces, ampersands and hyphens, so a
			// consumer splitting on commas must not trim or split further. Both
			// "Trading-Miscellaneous" and "Trading--Miscellaneous" are listed, so any matching
			// against this list is on exact text.
			NoTradeFinancialSymbols = "U.S. Private Equity,U.S. Financials,U.S. Financial Services,U.S. Banking and Investment Services,Trading-Miscellaneous,Trading--Miscellaneous,Trading--Leveraged Equity,Trading--Leveraged Debt,Trading--Leveraged Commodities,Trading--Inverse Equity,Trading--Inverse Commodities,Tactical Allocation,Specialty Finance,Japan Financials,Savings & Cooperative Banks,Option Writing,Insurance Brokers,Insurance - Specialty,Insurance - Reinsurance,Insurance - Property & Casualty,Insurance - Life,Insurance - Diversified,Global Private Equity,Global Financials,Financial Services,Financial Exchanges,Financial,China Financials,Banks - Regional - US,Banks - Regional - Latin America,Banks - Global,Asset Management,Credit Services";
			Benchmark = "SPY";
			// This is one billion, in the same units as the market capitalization it is compared
			// against.
			MarketCapLowerLimit = 1000000000;
			UsePEScreen = false;
			UseMaxPEScreen = true;
			MaxPE = 40;
			StrictMaxPE = false;
			UseBetaGenerator = true;
			UseBetaGeneratorMonths = 24;
			UseStopLimits = false;
			// 0.17 means 17% of the cash invested in a position.
			StopLimitRiskPercentDecimal = 0.17;
			StopLimitScalingVolatilityDays = 30;
			MinDaysBetweenInitialStopAdjustment = 30;
			MinDaysBetweenStopAdjustments = 30;
			StopLimitPriceTrendDays = 20;
			StopLimitATRMultiplier = 3.0;
			UseHedging = false;
			HedgeBenchmarkSymbol = "SPY";
			HedgeShortSymbol = "SH";
			// 0.12 means 12% of the portfolio.
			HedgeRiskPercentDecimal = 0.12;
			HedgeMinDaysBetweenStopAdjustments = 1;
			HedgeCloseAboveSMANDays = 10;
			HedgeBandBreakCheckDays = 3;
			HedgeATRMultiplier = 1.0;
			KeepSlotPositions = true;
			MaxPricingExceptions = 3;
			UseEBITDAScreen = true;
			UseRevenuePerShareScreen = true;
			UseLowSlopeBetaCheck = true;
			LowSlopeBetaDays = 15;
			LowSlopeBetaThreshhold = 1.0;
			UseMACD = true;
			// This repeats the field initializer, so the value is the same whichever runs last.
			MACDSetup = "(12,26,9)";
			MACDSignalDays = 12;
			MACDRejectStrongSellSignals = false;
			MACDRejectWeakSellSignals = true;
			UseStochastics = true;
			StochasticsSignalDays = 3;
			StochasticsRejectStrongSells = true;
			StochasticsRejectWeakSells = true;
			UseFallbackCandidate = true;
			FallbackCandidate = "SHV";
			// "GSY" appears twice in this list. Any consumer that counts or ranks the entries will
			// see it twice.
			FallbackCandidateBestOf = "SHV,NEAR,BIL,GSY,AGG,ACWX,GSY,SCHF,IXUS,DBEF,IEFA,TLT";
			// The constructor default is the Score indicator. A loaded collection without this key
			// gets the ID indicator instead (see FromNVPCollection).
			QualityIndicatorType = PELVOROQualityIndicator.ToString(PELVOROQualityIndicator.QualityType.ScoreIndicator);
			IncludeTradeMasterForSymbolsHeld = false;
		}

		/// <summary>
		/// Prints the column header for the "name,value" rows written by DisplayConfiguration.
		/// </summary>
		public void DisplayHeader()
		{
			MDTrace.WriteLine(LogLevel.DEBUG, ("Setting,Value"));
		}

		/// <summary>
		/// Every setting is written as text, including optional ones, so a collection produced here
		/// always satisfies every key FromNVPCollection reads. Verbose and InitialCash are not
		/// written, so neither survives a round trip. Each string setting is dereferenced through
		/// ToString(), so a null string setting fails here.
		/// </summary>
		public NVPCollection ToNVPCollection()
		{
			NVPCollection ret = new NVPCollection();

			ret.Add(new NVP("Verbose", Verbose.ToString()));
			ret.Add(new NVP("KeepSlotPositions", KeepSlotPositions.ToString()));
			ret.Add(new NVP("BenchmarkMode", BenchmarkMode.ToString()));
			ret.Add(new NVP("BenchmarkModeSymbol", BenchmarkModeSymbol.ToString()));
			ret.Add(new NVP("HoldingPeriod", HoldingPeriod.ToString()));
			ret.Add(new NVP("MaxPositions", MaxPositions.ToString()));
			ret.Add(new NVP("NoTradeSymbols", NoTradeSymbols.ToString()));
			ret.Add(new NVP("NoTradeFinancialSymbols", NoTradeFinancialSymbols.ToString()));
			ret.Add(new NVP("Benchmark", Benchmark.ToString()));
			ret.Add(new NVP("MarketCapLowerLimit", MarketCapLowerLimit.ToString()));
			ret.Add(new NVP("UsePEScreen", UsePEScreen.ToString()));
			ret.Add(new NVP("UseEBITDAScreen", UseEBITDAScreen.ToString()));
			ret.Add(new NVP("UseRevenuePerShareScreen", UseRevenuePerShareScreen.ToString()));
			ret.Add(new NVP("UseLowSlopeBetaCheck", UseLowSlopeBetaCheck.ToString()));
			ret.Add(new NVP("LowSlopeBetaDays", LowSlopeBetaDays.ToString()));
			ret.Add(new NVP("LowSlopeBetaThreshhold", LowSlopeBetaThreshhold.ToString()));

			ret.Add(new NVP("UseMACD", UseMACD.ToString()));
			ret.Add(new NVP("MACDSetup", MACDSetup.ToString()));
			ret.Add(new NVP("MACDSignalDays", MACDSignalDays.ToString()));
			ret.Add(new NVP("MACDRejectStrongSellSignals", MACDRejectStrongSellSignals.ToString()));
			ret.Add(new NVP("MACDRejectWeakSellSignals", MACDRejectWeakSellSignals.ToString()));

			ret.Add(new NVP("UseStochastics", UseStochastics.ToString()));
			ret.Add(new NVP("StochasticsSignalDays", StochasticsSignalDays.ToString()));
			ret.Add(new NVP("StochasticsRejectStrongSells", StochasticsRejectStrongSells.ToString()));
			ret.Add(new NVP("StochasticsRejectWeakSells", StochasticsRejectWeakSells.ToString()));

			ret.Add(new NVP("UseFallbackCandidate", UseFallbackCandidate.ToString()));
			ret.Add(new NVP("FallbackCandidate", FallbackCandidate.ToString()));
			ret.Add(new NVP("FallbackCandidateBestOf", FallbackCandidateBestOf.ToString()));
			ret.Add(new NVP("UseMaxPEScreen", UseMaxPEScreen.ToString()));
			ret.Add(new NVP("MaxPE", MaxPE.ToString()));
			ret.Add(new NVP("StrictMaxPE", StrictMaxPE.ToString()));

			ret.Add(new NVP("QualityIndicatorType", QualityIndicatorType.ToString()));
			ret.Add(new NVP("IncludeTradeMasterForSymbolsHeld", IncludeTradeMasterForSymbolsHeld.ToString()));

			ret.Add(new NVP("UseStopLimits", UseStopLimits.ToString()));
			ret.Add(new NVP("StopLimitRiskPercentDecimal", StopLimitRiskPercentDecimal.ToString()));
			ret.Add(new NVP("StopLimitScalingVolatilityDays", StopLimitScalingVolatilityDays.ToString()));
			ret.Add(new NVP("MinDaysBetweenInitialStopAdjustment", MinDaysBetweenInitialStopAdjustment.ToString()));
			ret.Add(new NVP("MinDaysBetweenStopAdjustments", MinDaysBetweenStopAdjustments.ToString()));
			ret.Add(new NVP("StopLimitPriceTrendDays", StopLimitPriceTrendDays.ToString()));
			ret.Add(new NVP("StopLimitATRMultiplier", StopLimitATRMultiplier.ToString()));

			ret.Add(new NVP("UseHedging", UseHedging.ToString()));
			ret.Add(new NVP("HedgeBenchmarkSymbol", HedgeBenchmarkSymbol.ToString()));
			ret.Add(new NVP("HedgeShortSymbol", HedgeShortSymbol.ToString()));
			ret.Add(new NVP("HedgeRiskPercentDecimal", HedgeRiskPercentDecimal.ToString()));
			ret.Add(new NVP("HedgeMinDaysBetweenStopAdjustments", HedgeMinDaysBetweenStopAdjustments.ToString()));
			ret.Add(new NVP("HedgeInitialCash", HedgeInitialCash.ToString()));
			ret.Add(new NVP("HedgeCloseAboveSMANDays", HedgeCloseAboveSMANDays.ToString()));
			ret.Add(new NVP("HedgeBandBreakCheckDays", HedgeBandBreakCheckDays.ToString()));
			ret.Add(new NVP("HedgeATRMultiplier", HedgeATRMultiplier.ToString()));

			ret.Add(new NVP("MaxPricingExceptions", MaxPricingExceptions.ToString()));
			ret.Add(new NVP("UseBetaGenerator", UseBetaGenerator.ToString()));
			ret.Add(new NVP("UseBetaGeneratorMonths", UseBetaGeneratorMonths.ToString()));
			return ret;
		}

		/// <summary>
		/// Rebuilds settings from a name/value collection. Keys read without a ContainsKey check
		/// must be present. Grouped settings load only when their flag key is present: the
		/// stop-limit group with UseStopLimits, the hedge group with UseHedging, and the beta group
		/// with UseBetaGenerator. Once the flag key is present, the other keys in its group are
		/// read unchecked, except StopLimitATRMultiplier. A group whose flag key is absent keeps
		/// its constructor defaults apart from the flag itself.
		/// </summary>
		public static PELVOROConfiguration FromNVPCollection(NVPCollection nvpCollection)
		{
			// Starting from a default instance means any setting not read below keeps its
			// constructor value.
			PELVOROConfiguration ret = new PELVOROConfiguration();
			NVPDictionary dict = nvpCollection.ToDictionary();

			ret.Verbose = dict["Verbose"].Get<bool>();

			if (dict.ContainsKey("KeepSlotPositions"))
				ret.KeepSlotPositions = dict["KeepSlotPositions"].Get<bool>();

			ret.BenchmarkMode = dict["BenchmarkMode"].Get<bool>();
			ret.BenchmarkModeSymbol = dict["BenchmarkModeSymbol"].Get<string>();

			ret.HoldingPeriod = dict["HoldingPeriod"].Get<int>();
			ret.MaxPositions = dict["MaxPositions"].Get<int>();
			ret.NoTradeSymbols = dict["NoTradeSymbols"].Get<string>();
			ret.NoTradeFinancialSymbols = dict["NoTradeFinancialSymbols"].Get<string>();
			ret.Benchmark = dict["Benchmark"].Get<string>();
			ret.MarketCapLowerLimit = dict["MarketCapLowerLimit"].Get<double>();
			ret.UsePEScreen = dict["UsePEScreen"].Get<bool>();
			ret.UseMaxPEScreen = dict["UseMaxPEScreen"].Get<bool>();
			ret.MaxPE = dict["MaxPE"].Get<double>();
			ret.StrictMaxPE = dict["StrictMaxPE"].Get<bool>();
			ret.UseEBITDAScreen = dict["UseEBITDAScreen"].Get<bool>();
			ret.UseRevenuePerShareScreen = dict["UseRevenuePerShareScreen"].Get<bool>();

			ret.UseLowSlopeBetaCheck = dict["UseLowSlopeBetaCheck"].Get<bool>();
			ret.LowSlopeBetaDays = dict["LowSlopeBetaDays"].Get<int>();
			ret.LowSlopeBetaThreshhold = dict["LowSlopeBetaThreshhold"].Get<double>();
			
			ret.UseMACD = dict["UseMACD"].Get<bool>();
			ret.MACDSetup = dict["MACDSetup"].Get<string>();
			ret.MACDSignalDays = dict["MACDSignalDays"].Get<int>();
			ret.MACDRejectStrongSellSignals = dict["MACDRejectStrongSellSignals"].Get<bool>();
			ret.MACDRejectWeakSellSignals = dict["MACDRejectWeakSellSignals"].Get<bool>();

			ret.UseStochastics = dict["UseStochastics"].Get<bool>();
			ret.StochasticsSignalDays = dict["StochasticsSignalDays"].Get<int>();
			ret.StochasticsRejectStrongSells = dict["StochasticsRejectStrongSells"].Get<bool>();
			ret.StochasticsRejectWeakSells = dict["StochasticsRejectWeakSells"].Get<bool>();

			ret.UseFallbackCandidate = dict["UseFallbackCandidate"].Get<bool>();
			ret.FallbackCandidate = dict["FallbackCandidate"].Get<string>();
			ret.FallbackCandidateBestOf = dict["FallbackCandidateBestOf"].Get<string>();
			ret.MaxPricingExceptions = dict["MaxPricingExceptions"].Get<int>();

			// Collections saved without a quality type load as the ID indicator, not the Score
			// indicator that a new instance uses. Adding this key to old saved settings changes
			// which indicator they rank by.
			if (dict.ContainsKey("QualityIndicatorType"))
				ret.QualityIndicatorType = dict["QualityIndicatorType"].Get<string>();
			else
				ret.QualityIndicatorType = PELVOROQualityIndicator.ToString(PELVOROQualityIndicator.QualityType.IDIndicator);

			if (dict.ContainsKey("IncludeTradeMasterForSymbolsHeld"))
				ret.IncludeTradeMasterForSymbolsHeld = dict["IncludeTradeMasterForSymbolsHeld"].Get<bool>();
			else
				ret.IncludeTradeMasterForSymbolsHeld = false;

			// The flag key gates the whole stop-limit group, so older collections without it load
			// with stop limits off and the default risk and day values.
			if (dict.ContainsKey("UseStopLimits"))
			{
				ret.UseStopLimits = dict["UseStopLimits"].Get<bool>();
				ret.StopLimitRiskPercentDecimal = dict["StopLimitRiskPercentDecimal"].Get<double>();
				ret.StopLimitScalingVolatilityDays = dict["StopLimitScalingVolatilityDays"].Get<int>();
				ret.MinDaysBetweenInitialStopAdjustment = dict["MinDaysBetweenInitialStopAdjustment"].Get<int>();
				ret.MinDaysBetweenStopAdjustments = dict["MinDaysBetweenStopAdjustments"].Get<int>();
				ret.StopLimitPriceTrendDays = dict["StopLimitPriceTrendDays"].Get<int>();
				// StopLimitATRMultiplier is optional within the group. When it is absent, the
				// default 3.0 stays.
				if (dict.ContainsKey("StopLimitATRMultiplier"))
				{
					ret.StopLimitATRMultiplier = dict["StopLimitATRMultiplier"].Get<double>();
				}
			}
			else
			{
				ret.UseStopLimits = false;
			}

			// As with stop limits, a missing UseHedging key leaves hedging off and every hedge
			// setting at its default, including HedgeInitialCash at 0.
			if (dict.ContainsKey("UseHedging"))
			{
				ret.UseHedging = dict["UseHedging"].Get<bool>();
				ret.HedgeBenchmarkSymbol = dict["HedgeBenchmarkSymbol"].Get<string>();
				ret.HedgeShortSymbol = dict["HedgeShortSymbol"].Get<string>();
				ret.HedgeRiskPercentDecimal = dict["HedgeRiskPercentDecimal"].Get<double>();
				ret.HedgeMinDaysBetweenStopAdjustments = dict["HedgeMinDaysBetweenStopAdjustments"].Get<int>();
				ret.HedgeInitialCash = dict["HedgeInitialCash"].Get<double>();
				ret.HedgeCloseAboveSMANDays = dict["HedgeCloseAboveSMANDays"].Get<int>();
				ret.HedgeBandBreakCheckDays = dict["HedgeBandBreakCheckDays"].Get<int>();
				ret.HedgeATRMultiplier = dict["HedgeATRMultiplier"].Get<double>();
			}
			else
			{
				ret.UseHedging = false;
			}

			// No else branch here, so a missing key leaves UseBetaGenerator at its constructor
			// default of true rather than false.
			if (dict.ContainsKey("UseBetaGenerator"))
			{
				ret.UseBetaGenerator = dict["UseBetaGenerator"].Get<bool>();
				ret.UseBetaGeneratorMonths = dict["UseBetaGeneratorMonths"].Get<int>();
			}

			return ret;
		}

		/// <summary>
		/// Logs each setting as a "name,value" row under the header from DisplayHeader.
		/// BenchmarkModeSymbol is logged under the label "BenchmarkSymbol" and HoldingPeriod under
		/// "Holding Period", which differ from the keys used by ToNVPCollection.
		/// </summary>
		public void DisplayConfiguration()
		{
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Verbose,{0}", Verbose));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MaxPricingExceptions,{0}", MaxPricingExceptions));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("KeepSlotPositions,{0}", KeepSlotPositions));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Holding Period,{0}", HoldingPeriod));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MaxPositions,{0}", MaxPositions));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("NoTradeSymbols,{0}", NoTradeSymbols));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("NoTradeFinancialSymbols,{0}", NoTradeFinancialSymbols));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Benchmark,{0}", Benchmark));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MarketCapLowerLimit,{0}", MarketCapLowerLimit));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UsePEScreen,{0}", UsePEScreen));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseMaxPEScreen,{0}", UseMaxPEScreen));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MaxPE,{0}", MaxPE));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StrictMaxPE,{0}", StrictMaxPE));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseEBITDAScreen,{0}", UseEBITDAScreen));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseRevenuePerShareScreen,{0}", UseRevenuePerShareScreen));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseLowSlopeBetaCheck,{0}", UseLowSlopeBetaCheck));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("LowSlopeBetaDays,{0}", LowSlopeBetaDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("LowSlopeBetaThreshhold,{0}", LowSlopeBetaThreshhold));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseMACD,{0}", UseMACD));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MACDSetup,{0}", MACDSetup));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MACDSignalDays,{0}", MACDSignalDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MACDRejectStrongSellSignals,{0}", MACDRejectStrongSellSignals));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MACDRejectWeakSellSignals,{0}", MACDRejectWeakSellSignals));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseStochastics,{0}", UseStochastics));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StochasticsSignalDays,{0}", StochasticsSignalDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StochasticsRejectStrongSells,{0}", StochasticsRejectStrongSells));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StochasticsRejectWeakSells,{0}", StochasticsRejectWeakSells));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseFallbackCandidate,{0}", UseFallbackCandidate));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("FallbackCandidate,{0}", FallbackCandidate));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("FallbackCandidateBestOf,{0}", FallbackCandidateBestOf));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("BenchmarkMode,{0}", BenchmarkMode));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("BenchmarkSymbol,{0}", BenchmarkModeSymbol));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("QualityIndicatorType,{0}", QualityIndicatorType));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("IncludeTradeMasterForSymbolsHeld,{0}", IncludeTradeMasterForSymbolsHeld));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseStopLimits,{0}", UseStopLimits));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StopLimitRiskPercentDecimal,{0}", StopLimitRiskPercentDecimal));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StopLimitScalingVolatilityDays,{0}", StopLimitScalingVolatilityDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MinDaysBetweenInitialStopAdjustment,{0}", MinDaysBetweenInitialStopAdjustment));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MinDaysBetweenStopAdjustments,{0}", MinDaysBetweenStopAdjustments));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StopLimitPriceTrendDays,{0}", StopLimitPriceTrendDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("StopLimitATRMultiplier,{0}", StopLimitATRMultiplier));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseHedging,{0}", UseHedging));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeBenchmarkSymbol,{0}", HedgeBenchmarkSymbol));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeShortSymbol,{0}", HedgeShortSymbol));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeRiskPercentDecimal,{0}", HedgeRiskPercentDecimal));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeMinDaysBetweenStopAdjustments,{0}", HedgeMinDaysBetweenStopAdjustments));			
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeInitialCash,{0}", HedgeInitialCash));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeCloseAboveSMANDays,{0}", HedgeCloseAboveSMANDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeBandBreakCheckDays,{0}", HedgeBandBreakCheckDays));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("HedgeATRMultiplier,{0}", HedgeATRMultiplier));

			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseBetaGenerator,{0}", UseBetaGenerator));
			MDTrace.WriteLine(LogLevel.DEBUG, string.Format("UseBetaGeneratorMonths,{0}", UseBetaGeneratorMonths));
		}
	}
}
