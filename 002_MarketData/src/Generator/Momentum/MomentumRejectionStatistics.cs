/*
 * Keeps one string list per named rejection reason plus a candidate total, and writes them as a
 * report to the debug trace. The constructor sets the total to zero and gives every reason its own
 * empty list. Other code fills the lists through the public properties, sets TotalItems, and then
 * calls DisplayStatistics. DisplayStatistics reads each list in a fixed order and turns its count
 * into a share of TotalItems. It writes one comma-separated line per reason, and adds the list's
 * entries when detail is requested. No member adds to the lists, removes duplicates or checks that
 * the lists are disjoint.
 */
using System;
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    // This class holds candidate rejection statistics
    public class MomentumRejectionStatistics
    {
        // Private members
        private double _totalItems;
        /// <summary>
        /// Each of the twenty-four lists below backs the property of the matching name and becomes
        /// one output row in DisplayStatistics. Entries keep their insertion order, and duplicates
        /// are counted as separate entries because Count only reads List.Count.
        /// </summary>
        private List<String> _symbolHeldList;
        /// <summary>
        /// The doubled suffix is part of the name as it stands; the report prints this list under
        /// the label NoTradeList.
        /// </summary>
        private List<String> _noTradeListList;
        private List<String> _noFundamentalList;
        private List<String> _marketCapLimitList;
        private List<String> _ebitdaScreenList;
        private List<String> _peScreenList;
        private List<String> _maxPEScreenList;
        private List<String> _revenuePerShareScreenList;
        private List<String> _financialSectorScreenList;
        private List<String> _oneDayPriceScreenList;
        private List<String> _pennyStockScreenList;
        private List<String> _tradeDateHistoricalPricingScreenList;
        private List<String> _liquidityScreenList;
        private List<String> _lowSlopePricesScreenList;
        private List<String> _highBetaBenchmarkSlopeScreenList;
        private List<String> _macdWeakSellScreenList;
        private List<String> _macdStrongSellScreenList;
        private List<String> _stochasticsStrongSellScreenList;
        private List<String> _stochasticsWeakSellScreenList;
        private List<String> _analystRatingsScreenList;
        private List<String> _startDateOfReturnsHistoricalPricingScreenList;
        private List<String> _outliersInReturnsScreenList;
        private List<String> _negativeReturnsScreenList;
        private List<String> _overExtendedScreenList;

        // Empty constructor initializes everything
        public MomentumRejectionStatistics()
        {
            // TotalItems is the denominator for every percentage. Left at zero, double division
            // does not throw: an empty list gives 0/0 = NaN, and a list with entries gives
            // positive infinity.
            TotalItems = 0;
            // Each list is created here, so a fresh instance can be displayed or appended to
            // straight away. The setters can later swap in another list, and Count on a null list
            // would throw NullReferenceException.
            SymbolHeldList = new List<string>();
            NoTradeListList = new List<string>();
            NoFundamentalList = new List<string>();
            MarketCapLimitList = new List<string>();
            EBITDAScreenList = new List<string>();
            PEScreenList = new List<string>();
            MaxPEScreenList = new List<string>();
            RevenuePerShareScreenList = new List<string>();
            FinancialSectorScreenList = new List<string>();
            OneDayPriceScreenList = new List<string>();
            PennyStockScreenList = new List<string>();
            TradeDateHistoricalPricingScreenList = new List<string>();
            LiquidityScreenList = new List<string>();
            LowSlopePricesScreenList = new List<string>();
            HighBetaBenchmarkSlopeScreenList = new List<string>();
            MACDWeakSellScreenList = new List<string>();
            MACDStrongSellScreenList = new List<string>();
            StochasticsStrongSellScreenList = new List<string>();
            StochasticsWeakSellScreenList = new List<string>();
            AnalystRatingsScreenList = new List<string>();
            StartDateOfReturnsHistoricalPricingScreenList = new List<string>();
            OutliersInReturnsScreenList = new List<string>();
            NegativeReturnsScreenList = new List<string>();
            OverExtendedScreenList = new List<string>();
        }

        // Accessors
        #region Accessors

        public double TotalItems
        {
            // TotalItems is a double, so every share is computed in floating point. A fractional
            // total such as 7.5 is accepted: 3 / 7.5 * 100 = 40.
            get { return _totalItems; }
            set { _totalItems = value; }
        }

        public List<String> SymbolHeldList
        {
            get { return _symbolHeldList; }
            // The setter stores the given reference, not a copy. Later changes made through the
            // caller's list appear in the report, and changes made through this property reach the
            // caller's list.
            set { _symbolHeldList = value; }
        }

        public List<String> NoTradeListList
        {
            get { return _noTradeListList; }
            set { _noTradeListList = value; }
        }

        public List<String> NoFundamentalList
        {
            get { return _noFundamentalList; }
            set { _noFundamentalList = value; }
        }

        public List<String> MarketCapLimitList
        {
            get { return _marketCapLimitList; }
            set { _marketCapLimitList = value; }
        }

        public List<String> EBITDAScreenList
        {
            get { return _ebitdaScreenList; }
            // Printed under the label EBITDAScreen. The property name uses the upper-case
            // spelling, while the field keeps the lower-case one.
            set { _ebitdaScreenList = value; }
        }

        public List<String> PEScreenList
        {
            get { return _peScreenList; }
            set { _peScreenList = value; }
        }

        public List<String> MaxPEScreenList
        {
            get { return _maxPEScreenList; }
            set { _maxPEScreenList = value; }
        }

        /// <summary>
        /// Like every list property, this has no validation. Any list, including null, can be
        /// assigned, and the check only happens when Count runs during display.
        /// </summary>
        public List<String> RevenuePerShareScreenList
        {
            get { return _revenuePerShareScreenList; }
            set { _revenuePerShareScreenList = value; }
        }

        public List<String> FinancialSectorScreenList
        {
            get { return _financialSectorScreenList; }
            set { _financialSectorScreenList = value; }
        }

        public List<String> OneDayPriceScreenList
        {
            get { return _oneDayPriceScreenList; }
            set { _oneDayPriceScreenList = value; }
        }

        public List<String> PennyStockScreenList
        {
            get { return _pennyStockScreenList; }
            set { _pennyStockScreenList = value; }
        }

        /// <summary>
        /// Printed as TradeDateHistoricalPricingScreen. It is a separate list from
        /// StartDateOfReturnsHistoricalPricingScreenList, and each is counted on its own.
        /// </summary>
        public List<String> TradeDateHistoricalPricingScreenList
        {
            get { return _tradeDateHistoricalPricingScreenList; }
            set { _tradeDateHistoricalPricingScreenList = value; }
        }

        public List<String> LiquidityScreenList
        {
            get { return _liquidityScreenList; }
            set { _liquidityScreenList = value; }
        }

        public List<String> LowSlopePricesScreenList
        {
            get { return _lowSlopePricesScreenList; }
            set { _lowSlopePricesScreenList = value; }
        }

        /// <summary>
        /// All list properties follow the same plain get/set pattern. Replacing a list here
        /// discards the instance created in the constructor, along with anything already added to
        /// it.
        /// </summary>
        public List<String> HighBetaBenchmarkSlopeScreenList
        {
            get { return _highBetaBenchmarkSlopeScreenList; }
            set { _highBetaBenchmarkSlopeScreenList = value; }
        }

        public List<String> MACDWeakSellScreenList
        {
            get { return _macdWeakSellScreenList; }
            set { _macdWeakSellScreenList = value; }
        }

        public List<String> MACDStrongSellScreenList
        {
            get { return _macdStrongSellScreenList; }
            set { _macdStrongSellScreenList = value; }
        }

        public List<String> StochasticsStrongSellScreenList
        {
            get { return _stochasticsStrongSellScreenList; }
            set { _stochasticsStrongSellScreenList = value; }
        }

        public List<String> StochasticsWeakSellScreenList
        {
            get { return _stochasticsWeakSellScreenList; }
            set { _stochasticsWeakSellScreenList = value; }
        }

        public List<String> AnalystRatingsScreenList
        {
            get { return _analystRatingsScreenList; }
            set { _analystRatingsScreenList = value; }
        }

        /// <summary>
        /// The label printed for this list repeats the property name without the List suffix, as
        /// for every other reason.
        /// </summary>
        public List<String> StartDateOfReturnsHistoricalPricingScreenList
        {
            get { return _startDateOfReturnsHistoricalPricingScreenList; }
            set { _startDateOfReturnsHistoricalPricingScreenList = value; }
        }

        public List<String> OutliersInReturnsScreenList
        {
            get { return _outliersInReturnsScreenList; }
            set { _outliersInReturnsScreenList = value; }
        }

        public List<String> NegativeReturnsScreenList
        {
            get { return _negativeReturnsScreenList; }
            set { _negativeReturnsScreenList = value; }
        }

        /// <summary>
        /// This is the last list reported. A new reason needs a field, a constructor line, a
        /// property and one line in each branch of DisplayStatistics, so that the detail and
        /// summary outputs stay aligned.
        /// </summary>
        public List<String> OverExtendedScreenList
        {
            get { return _overExtendedScreenList; }
            set { _overExtendedScreenList = value; }
        }
        #endregion

        // Count the items in a list
        public double Count(List<string> list)
        {
            // list.Count is an int widened to double, so Count(list) / TotalItems never does
            // integer division. For example, 3 entries of 120 gives 0.025, and times 100 that is
            // 2.5, not 0. A null list throws here.
            return list.Count;
        }

        // Display statistics
        public void DisplayStatistics(bool displayDetail = false)
        {
            // Alert user
            MDTrace.WriteLine(LogLevel.DEBUG, String.Format("**** Momentum Candidate Rejection Statistics ****"));
            // Display summary statistics
            MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"Total Candidates,{TotalItems}"));

            // Display statistics
            if (displayDetail)
            {
                // Each detail row has four parts: the label; the count, passed to FormatNumber
                // with 0 and true; the share, passed with 3 and false and followed by a literal %;
                // and the entries joined by ','. The join uses the same comma as the field
                // separator, so each entry becomes its own trailing field and rows have different
                // field counts.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"SymbolHeld,{Utility.FormatNumber(Count(SymbolHeldList), 0, true)},{Utility.FormatNumber(Count(SymbolHeldList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(SymbolHeldList,',')}"));
                // Worked share: with TotalItems at 200 and 5 entries in NoTradeListList, 5 / 200 *
                // 100 = 2.5 goes to FormatNumber.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NoTradeList,{Utility.FormatNumber(Count(NoTradeListList), 0, true)},{Utility.FormatNumber(Count(NoTradeListList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(NoTradeListList, ',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NoFundamental,{Utility.FormatNumber(Count(NoFundamentalList), 0, true)},{Utility.FormatNumber(Count(NoFundamentalList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(NoFundamentalList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MarketCapLimit,{Utility.FormatNumber(Count(MarketCapLimitList), 0, true)},{Utility.FormatNumber(Count(MarketCapLimitList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(MarketCapLimitList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"EBITDAScreen,{Utility.FormatNumber(Count(EBITDAScreenList), 0, true)},{Utility.FormatNumber(Count(EBITDAScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(EBITDAScreenList,',')}"));
                // The share is recomputed from a fresh Count call for every row rather than
                // cached. A list changed on another thread between the count and the join could
                // therefore print a count that does not match the entries shown.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"PEScreen,{Utility.FormatNumber(Count(PEScreenList), 0, true)},{Utility.FormatNumber(Count(PEScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(PEScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MaxPEScreen,{Utility.FormatNumber(Count(MaxPEScreenList), 0, true)},{Utility.FormatNumber(Count(MaxPEScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(MaxPEScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"RevenuePerShareScreen,{Utility.FormatNumber(Count(RevenuePerShareScreenList), 0, true)},{Utility.FormatNumber(Count(RevenuePerShareScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(RevenuePerShareScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"FinancialSectorScreen,{Utility.FormatNumber(Count(FinancialSectorScreenList), 0, true)},{Utility.FormatNumber(Count(FinancialSectorScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(FinancialSectorScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OneDayPriceScreen,{Utility.FormatNumber(Count(OneDayPriceScreenList), 0, true)},{Utility.FormatNumber(Count(OneDayPriceScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(OneDayPriceScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"PennyStockScreen,{Utility.FormatNumber(Count(PennyStockScreenList), 0, true)},{Utility.FormatNumber(Count(PennyStockScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(PennyStockScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"TradeDateHistoricalPricingScreen,{Utility.FormatNumber(Count(TradeDateHistoricalPricingScreenList), 0, true)},{Utility.FormatNumber(Count(TradeDateHistoricalPricingScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(TradeDateHistoricalPricingScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"LiquidityScreen,{Utility.FormatNumber(Count(LiquidityScreenList), 0, true)},{Utility.FormatNumber(Count(LiquidityScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(LiquidityScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"LowSlopePricesScreen,{Utility.FormatNumber(Count(LowSlopePricesScreenList), 0, true)},{Utility.FormatNumber(Count(LowSlopePricesScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(LowSlopePricesScreenList,',')}"));
                // When a list holds more entries than TotalItems, the share exceeds 100. For
                // example, 12 entries against a total of 8 gives 12 / 8 * 100 = 150.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"HighBetaBenchmarkSlopeScreen,{Utility.FormatNumber(Count(HighBetaBenchmarkSlopeScreenList), 0, true)},{Utility.FormatNumber(Count(HighBetaBenchmarkSlopeScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(HighBetaBenchmarkSlopeScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MACDWeakSellScreen,{Utility.FormatNumber(Count(MACDWeakSellScreenList), 0, true)},{Utility.FormatNumber(Count(MACDWeakSellScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(MACDWeakSellScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MACDStrongSellScreen,{Utility.FormatNumber(Count(MACDStrongSellScreenList), 0, true)},{Utility.FormatNumber(Count(MACDStrongSellScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(MACDStrongSellScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StochasticsStrongSellScreen,{Utility.FormatNumber(Count(StochasticsStrongSellScreenList), 0, true)},{Utility.FormatNumber(Count(StochasticsStrongSellScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(StochasticsStrongSellScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StochasticsWeakSellScreen,{Utility.FormatNumber(Count(StochasticsWeakSellScreenList), 0, true)},{Utility.FormatNumber(Count(StochasticsWeakSellScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(StochasticsWeakSellScreenList,',')}"));
                // The TotalItems setter accepts any double, so a negative total makes every
                // non-empty share negative.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"AnalystRatingsScreen,{Utility.FormatNumber(Count(AnalystRatingsScreenList), 0, true)},{Utility.FormatNumber(Count(AnalystRatingsScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(AnalystRatingsScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StartDateOfReturnsHistoricalPricingScreen,{Utility.FormatNumber(Count(StartDateOfReturnsHistoricalPricingScreenList), 0, true)},{Utility.FormatNumber(Count(StartDateOfReturnsHistoricalPricingScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(StartDateOfReturnsHistoricalPricingScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OutliersInReturnsScreen,{Utility.FormatNumber(Count(OutliersInReturnsScreenList), 0, true)},{Utility.FormatNumber(Count(OutliersInReturnsScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(OutliersInReturnsScreenList,',')}"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NegativeReturnsScreen,{Utility.FormatNumber(Count(NegativeReturnsScreenList), 0, true)},{Utility.FormatNumber(Count(NegativeReturnsScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(NegativeReturnsScreenList,',')}"));
                // Nothing ties the lists to TotalItems or to each other, so the shares across all
                // rows can add up to more or less than 100.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OverExtendedScreen,{Utility.FormatNumber(Count(OverExtendedScreenList), 0, true)},{Utility.FormatNumber(Count(OverExtendedScreenList) / TotalItems * 100, 3, false)}%,{Utility.ListToString(OverExtendedScreenList,',')}"));
            }
            else
            {
                // The summary branch writes the same label, count and share as the detail branch,
                // but without the entries. The row order matches the detail branch line for line.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"SymbolHeld,{Utility.FormatNumber(Count(SymbolHeldList), 0, true)},{Utility.FormatNumber(Count(SymbolHeldList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NoTradeList,{Utility.FormatNumber(Count(NoTradeListList), 0, true)},{Utility.FormatNumber(Count(NoTradeListList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NoFundamental,{Utility.FormatNumber(Count(NoFundamentalList), 0, true)},{Utility.FormatNumber(Count(NoFundamentalList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MarketCapLimit,{Utility.FormatNumber(Count(MarketCapLimitList), 0, true)},{Utility.FormatNumber(Count(MarketCapLimitList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"EBITDAScreen,{Utility.FormatNumber(Count(EBITDAScreenList), 0, true)},{Utility.FormatNumber(Count(EBITDAScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"PEScreen,{Utility.FormatNumber(Count(PEScreenList), 0, true)},{Utility.FormatNumber(Count(PEScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MaxPEScreen,{Utility.FormatNumber(Count(MaxPEScreenList), 0, true)},{Utility.FormatNumber(Count(MaxPEScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"RevenuePerShareScreen,{Utility.FormatNumber(Count(RevenuePerShareScreenList), 0, true)},{Utility.FormatNumber(Count(RevenuePerShareScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"FinancialSectorScreen,{Utility.FormatNumber(Count(FinancialSectorScreenList), 0, true)},{Utility.FormatNumber(Count(FinancialSectorScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OneDayPriceScreen,{Utility.FormatNumber(Count(OneDayPriceScreenList), 0, true)},{Utility.FormatNumber(Count(OneDayPriceScreenList) / TotalItems * 100, 3, false)}%"));
                // Only the displayDetail flag separates the two branches. Each branch calls Count
                // twice per row, once for the number and once for the share.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"PennyStockScreen,{Utility.FormatNumber(Count(PennyStockScreenList), 0, true)},{Utility.FormatNumber(Count(PennyStockScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"TradeDateHistoricalPricingScreen,{Utility.FormatNumber(Count(TradeDateHistoricalPricingScreenList), 0, true)},{Utility.FormatNumber(Count(TradeDateHistoricalPricingScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"LiquidityScreen,{Utility.FormatNumber(Count(LiquidityScreenList), 0, true)},{Utility.FormatNumber(Count(LiquidityScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"LowSlopePricesScreen,{Utility.FormatNumber(Count(LowSlopePricesScreenList), 0, true)},{Utility.FormatNumber(Count(LowSlopePricesScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"HighBetaBenchmarkSlopeScreen,{Utility.FormatNumber(Count(HighBetaBenchmarkSlopeScreenList), 0, true)},{Utility.FormatNumber(Count(HighBetaBenchmarkSlopeScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MACDWeakSellScreen,{Utility.FormatNumber(Count(MACDWeakSellScreenList), 0, true)},{Utility.FormatNumber(Count(MACDWeakSellScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"MACDStrongSellScreen,{Utility.FormatNumber(Count(MACDStrongSellScreenList), 0, true)},{Utility.FormatNumber(Count(MACDStrongSellScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StochasticsStrongSellScreen,{Utility.FormatNumber(Count(StochasticsStrongSellScreenList), 0, true)},{Utility.FormatNumber(Count(StochasticsStrongSellScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StochasticsWeakSellScreen,{Utility.FormatNumber(Count(StochasticsWeakSellScreenList), 0, true)},{Utility.FormatNumber(Count(StochasticsWeakSellScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"AnalystRatingsScreen,{Utility.FormatNumber(Count(AnalystRatingsScreenList), 0, true)},{Utility.FormatNumber(Count(AnalystRatingsScreenList) / TotalItems * 100, 3, false)}%"));
                // Every list is read here even when it is empty. With a nonzero total, an empty
                // list passes a count of zero and a share of zero to FormatNumber.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"StartDateOfReturnsHistoricalPricingScreen,{Utility.FormatNumber(Count(StartDateOfReturnsHistoricalPricingScreenList), 0, true)},{Utility.FormatNumber(Count(StartDateOfReturnsHistoricalPricingScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OutliersInReturnsScreen,{Utility.FormatNumber(Count(OutliersInReturnsScreenList), 0, true)},{Utility.FormatNumber(Count(OutliersInReturnsScreenList) / TotalItems * 100, 3, false)}%"));
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"NegativeReturnsScreen,{Utility.FormatNumber(Count(NegativeReturnsScreenList), 0, true)},{Utility.FormatNumber(Count(NegativeReturnsScreenList) / TotalItems * 100, 3, false)}%"));
                // This row is written unconditionally like the others, so each call emits the two
                // header lines plus exactly twenty-four rows, whatever the lists contain.
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format($"OverExtendedScreen,{Utility.FormatNumber(Count(OverExtendedScreenList), 0, true)},{Utility.FormatNumber(Count(OverExtendedScreenList) / TotalItems * 100, 3, false)}%"));
            }

        }
    }
}
