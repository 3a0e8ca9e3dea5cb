/*
 * Builds per-symbol stock valuations from stored prices, fundamentals, annual statements and
 * historical series, and renders them as comma-separated rows. The batch entry points load the
 * index price histories once, call GenerateValuation for each symbol, keep the non-null results,
 * notify the caller after each one, and then run two ranking passes over the whole collection.
 * GenerateValuation and GenerateValuationWithOverride share one pipeline: fetch data, reject the
 * symbol when price or fundamental data is missing, derive growth averages and ratios, copy
 * sticker-price results, then fill analyst targets and price spreads. Heading and ToString produce
 * a matching 46-column header and row.
 */
using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MarketData.Generator
{
    /// <summary>
    /// Holds the valuation pipeline as static methods only.
    /// </summary>
    public class ValuationGenerator
    {
        /// <summary>
        /// Called after each valuation is added to a batch; returning false stops the batch loop
        /// early, but the valuations gathered so far are still ranked and returned.
        /// </summary>
        public delegate bool OnItemCompleteHandler(Valuation valuation);
		/// <summary>
		/// Receives the uppercased symbol and a short reason when a symbol is skipped for missing
		/// price or fundamental data; it is not called when an exception aborts a symbol.
		/// </summary>
		public delegate void OnErrorItemHandler(string symbol, string message);

		/// <summary>
		/// Private, so the type is used only through its static members.
		/// </summary>
		private ValuationGenerator()
        {
        }

        /// <summary>
        /// Values the given symbols in list order. A null result from GenerateValuation is dropped
        /// without calling onItemCompleteHandler. Any exception that escapes the loop or the
        /// ranking passes is logged and turns the whole result into null, discarding partial work.
        /// An empty list still yields an empty collection, passed through both ranking calls and
        /// stamped with the current time.
        /// </summary>
        public static Valuations GenerateValuations(List<string> symbols, OnItemCompleteHandler onItemCompleteHandler = null, OnErrorItemHandler onErrorItemHandler = null)
        {
            try
            {
                Valuations valuations = new Valuations();
                // Stamped once, before any symbol is processed, so every valuation in the batch
                // shares this date rather than its own completion time.
                valuations.ValuationDate = DateTime.Now;
                // The index histories are loaded once per batch and handed to each per-symbol call
                // instead of being read again for every symbol.
                Prices pricesIndex90 = PricingDA.GetPrices("SPY", 90);
                Prices pricesIndex720 = PricingDA.GetPrices("SPY", 720);
                for (int indexCounter = 0; indexCounter < symbols.Count; indexCounter++)
                {
                    // GenerateValuation catches its own exceptions and returns null, so one
                    // failing symbol is skipped and the loop carries on with the next.
                    Valuation valuation = GenerateValuation(symbols[indexCounter], pricesIndex90, pricesIndex720, onItemCompleteHandler, onErrorItemHandler);
                    if (null != valuation)
                    {
                        valuations.Add(valuation);
                        // The callback runs only for valuations that were added, and only after
                        // the add, so the collection already contains the item the caller is
                        // shown.
                        if (null != onItemCompleteHandler)
                        {
                            if (!onItemCompleteHandler(valuation))
                            {
                                // Leaves the loop only; the ranking and the return below still run
                                // on the partial set.
                                break;
                            }
                        }
                    }
                }
                // Both ranking passes take the whole collection, so they run after the loop when
                // every collected valuation is present; TLB ranks are applied first.
                TLBRankGenerator.ApplyTLBRanks(valuations);
                AcquirersMultipeGenerator.ApplyRanks(valuations);
                return valuations;
            }
            catch (Exception exc)
            {
                // Logged at DEBUG only; the caller sees nothing but the null return.
                MDTrace.WriteLine(LogLevel.DEBUG, exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same batch flow as the list overload, but the symbols come from PricingDA.GetSymbols(),
        /// so the batch covers whatever list the pricing store returns. A failure while fetching
        /// that list is caught by the same handler and also returns null.
        /// </summary>
        public static Valuations GenerateValuations(OnItemCompleteHandler onItemCompleteHandler = null, OnErrorItemHandler onErrorItemHandler = null)
        {
            try
            {
                List<string> symbols = PricingDA.GetSymbols();
                Valuations valuations = new Valuations();
                valuations.ValuationDate = DateTime.Now;
                Prices pricesIndex90 = PricingDA.GetPrices("SPY", 90);
                Prices pricesIndex720 = PricingDA.GetPrices("SPY", 720);
                for (int indexCounter = 0; indexCounter < symbols.Count; indexCounter++)
                {
                    Valuation valuation = GenerateValuation(symbols[indexCounter], pricesIndex90, pricesIndex720, onItemCompleteHandler, onErrorItemHandler);
                    if (null != valuation)
                    {
                        valuations.Add(valuation);
                        if (null != onItemCompleteHandler)
                        {
                            if (!onItemCompleteHandler(valuation))
                            {
                                break;
                            }
                        }
                    }
                }
                TLBRankGenerator.ApplyTLBRanks(valuations);
                AcquirersMultipeGenerator.ApplyRanks(valuations);
                return valuations;
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds one Valuation for a symbol or returns null. Null comes back in three ways: no
        /// latest price or no fundamental record (both reported through onErrorItemHandler), or any
        /// exception, which is only logged. Fields are filled in a fixed order: data fetch, series
        /// averages, Graham-based values, balance-sheet and statement ratios, date ranges, price
        /// ratios, sticker-price copies, then analyst targets and the spreads that depend on
        /// LatestPrice.
        /// </summary>
        public static Valuation GenerateValuation(string symbol, 
												  Prices pricesIndex90, 
												  Prices pricesIndex720, 
												  OnItemCompleteHandler onItemCompleteHandler = null,
								                  OnErrorItemHandler onErrorItemHandler = null)
        {
            try
            {
				Valuation valuation = new Valuation();

				// Uppercasing here means every lookup below, the stored Symbol and the
				// error-handler calls all use the same form; only the local parameter changes, the
				// caller's string is untouched.
				symbol = symbol.ToUpper();
                String company = PricingDA.GetNameForSymbol(symbol);
                Price price = PricingDA.GetPrice(symbol);
                // Profile data is optional: a null profile leaves Industry and Sector unset rather
                // than rejecting the symbol.
                CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
                Prices prices90 = PricingDA.GetPrices(symbol, 90);
                Prices prices720 = PricingDA.GetPrices(symbol, 720);
                // The price check comes after the profile and price-series fetches, so those reads
                // happen even for symbols that are then rejected.
                if (null == price)
                {
					onErrorItemHandler?.Invoke(symbol, "No Prices.");
					return null;
                }
                // Only annual statements are used; each one is checked for null in the ratio
                // blocks below before its fields are read.
                IncomeStatement incomeStatement = IncomeStatementDA.GetIncomeStatement(symbol, IncomeStatement.PeriodType.Annual);
                CashflowStatement cashflowStatement = CashflowStatementDA.GetCashflowStatement(symbol, CashflowStatement.PeriodType.Annual);
                BalanceSheet balanceSheet = BalanceSheetDA.GetBalanceSheet(symbol, BalanceSheet.PeriodType.Annual);
                // Seven historical series are read; only the book-value series gets a fallback,
                // the rest are used as returned.
                TimeSeriesCollection bvpsSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.BVPS);
                TimeSeriesCollection epsSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.EPS);
                TimeSeriesCollection roicSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.ROIC);
                TimeSeriesCollection revenueSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.Revenue);
                TimeSeriesCollection freeCashflowSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.FreeCashflow);
                TimeSeriesCollection operatingCashflowSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.OperatingCashflow);
                TimeSeriesCollection workingCapitalSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.WorkingCapital);
                // An empty or missing book-value series is replaced by a single 0.0 entry dated
                // now, so the later reads of element 0 and the last element have something to
                // index; BVPS then becomes 0.0 and both ends of BVPSDates come from that one
                // entry.
                if (null == bvpsSeries || bvpsSeries.Count == 0)
                {
                    bvpsSeries = new TimeSeriesCollection();
                    TimeSeriesElement element = new TimeSeriesElement();
                    element.AsOf = DateTime.Now;
                    element.Value = 0.0;
                    bvpsSeries.Add(element);
                }
                // Rejecting here matters because EPS, shares outstanding, EBIT, enterprise value
                // and the next earnings date below all come from this record.
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol);
                if (null == fundamental)
                {
					onErrorItemHandler?.Invoke(symbol, "No Fundamental Data.");
					return null;
				}
                // Analyst targets are optional; a null record is handled where the target fields
                // are filled.
                AnalystPriceTarget analystPriceTarget = AnalystPriceTargetDA.GetAnalystPriceTarget(symbol);
                // The float arrays feed the Numerics averages, while the original collections are
                // still used later for date ranges, the latest ROIC and the ROIC slope.
                float[] felderBvpsSeries = bvpsSeries.ToFloat();
                float[] felderEpsSeries = epsSeries.ToFloat();
                float[] felderRoicSeries = roicSeries.ToFloat();
                float[] felderRevenueSeries = revenueSeries.ToFloat();
                float[] felderFreeCashflowSeries = freeCashflowSeries.ToFloat();
                float[] felderOperatingCashflowSeries = operatingCashflowSeries.ToFloat();
                float[] felderWorkingCapitalSeries = workingCapitalSeries.ToFloat();
                // Growth measures come at up to three horizons: the whole series, and
                // AverageReturnTop with 2 and 4. Book value, EPS and revenue get all three; free
                // cash flow gets only the whole-series figure; ROIC, operating cash flow and
                // working capital are plain means.
                double averageBVPSGrowth = Numerics.AverageReturn(ref felderBvpsSeries);
                double averageBVPSGrowth2Y = Numerics.AverageReturnTop(ref felderBvpsSeries, 2);
                double averageBVPSGrowth4Y = Numerics.AverageReturnTop(ref felderBvpsSeries, 4);
                double averageEPSGrowth = Numerics.AverageReturn(ref felderEpsSeries);
                double averageEPSGrowth2Y = Numerics.AverageReturnTop(ref felderEpsSeries, 2);
                double averageEPSGrowth4Y = Numerics.AverageReturnTop(ref felderEpsSeries, 4);
                double averageROIC = Numerics.Mean(ref felderRoicSeries);
                double averageRevenueGrowth = Numerics.AverageReturn(ref felderRevenueSeries);
                double averageRevenueGrowth2Y = Numerics.AverageReturnTop(ref felderRevenueSeries, 2);
                double averageRevenueGrowth4Y = Numerics.AverageReturnTop(ref felderRevenueSeries, 4);
                double averageFreeCashflowGrowth = Numerics.AverageReturn(ref felderFreeCashflowSeries);
                double averageOperatingCashflow = Numerics.Mean(ref felderOperatingCashflowSeries);
                double averageWorkingCapital = Numerics.Mean(ref felderWorkingCapitalSeries);
                // This latest close is the single price behind every price ratio below: PE, PBVPS,
                // RGV, the upside and downside spreads and the bargain flags.
                double latestPrice = price.Close;

                valuation.SharesOutstanding = fundamental.SharesOutstanding;
                // Dividend yield comes from DividendHistoryGenerator rather than from the
                // fundamental record.
                valuation.DividendYield = DividendHistoryGenerator.GetDividendYield(symbol);

                // Calculate Intrinsic value!!!!!
                double intrinsicValue = 1.0 * GrahamGenerator.IntrinsicValue(fundamental.EPS, averageEPSGrowth);

                // Calculate Fundamental Value/Graham Number
                valuation.FundamentalValue = GrahamGenerator.GrahamNumber(fundamental.EPS, fundamental.BookValuePerShare);

                // Calculate Net Current Asset Value
                if (0.0 != fundamental.SharesOutstanding && !Double.IsNaN(fundamental.SharesOutstanding) && null != balanceSheet && !Double.IsNaN(balanceSheet.NetCurrentAssetValue))
                {
                    // Computed only when shares outstanding is nonzero and both inputs are
                    // numbers; a net current asset value of 50,000,000 over 10,000,000 shares
                    // gives 5.0 per share. Otherwise NaN marks the figure as unavailable.
                    valuation.NetCurrentAssetValuePerShare = balanceSheet.NetCurrentAssetValue / fundamental.SharesOutstanding;
                }
                else
                {
                    valuation.NetCurrentAssetValuePerShare = Double.NaN;
                }

                // These four are copied straight from the fundamental record; NaN values pass
                // through unchanged.
                valuation.DebtToEquity = fundamental.DebtToEquity;
                valuation.MarketCap = fundamental.MarketCap;
                valuation.EnterpriseValue = fundamental.EnterpriseValue;
                valuation.EBIT = fundamental.EBIT;
                // LatestROC is EBIT over net fixed assets, e.g. EBIT 30 over 150 gives 0.2; it is
                // NaN when EBIT is NaN, the balance sheet is null or net fixed assets is NaN.
                if (!Double.IsNaN(fundamental.EBIT) && null != balanceSheet && !Double.IsNaN(balanceSheet.NetFixedAssets))
                {
                    valuation.LatestROC = fundamental.EBIT / balanceSheet.NetFixedAssets;
                }
                else
                    valuation.LatestROC = Double.NaN;
                // Earnings yield requires both EBIT and enterprise value to be positive, so a loss
                // or a non-positive enterprise value gives NaN instead of a misleading ratio; EBIT
                // 20 over enterprise value 200 gives 0.1.
                if (!Double.IsNaN(fundamental.EBIT) && !Double.IsNaN(fundamental.EnterpriseValue) && fundamental.EnterpriseValue > 0 && fundamental.EBIT > 0)
                {
                    valuation.EarningsYield = fundamental.EBIT / fundamental.EnterpriseValue;
                }
                else
                    valuation.EarningsYield = Double.NaN;
                // Operating earnings are revenue minus depreciation and amortization, cost of
                // revenue and SGA: 1000 - (50 + 600 + 150) = 200, and an enterprise value of 2400
                // then gives an AcquirersMultiple of 12. A null statement or any NaN input sets
                // both fields to NaN.
                if (null != fundamental && !Double.IsNaN(fundamental.EnterpriseValue) 
                                        && null != cashflowStatement && !Double.IsNaN(cashflowStatement.DepreciationAndAmortization) 
                                        && null != incomeStatement && !Double.IsNaN(incomeStatement.TotalRevenue) && !Double.IsNaN(incomeStatement.CostOfRevenue) && !Double.IsNaN(incomeStatement.SGA))
                {
                    valuation.OperatingEarnings = incomeStatement.TotalRevenue - (cashflowStatement.DepreciationAndAmortization + incomeStatement.CostOfRevenue + incomeStatement.SGA);
                    valuation.AcquirersMultiple = fundamental.EnterpriseValue / valuation.OperatingEarnings;
                }
                else
                {
                    valuation.OperatingEarnings = Double.NaN;
                    valuation.AcquirersMultiple = Double.NaN;
                }
                // The SEC13 fields are set only when the filing info reports true; otherwise they
                // keep the values a new Valuation starts with.
                SEC13Info sec13Info = SECFilingDA.GetSEC13Info(symbol);
                if (sec13Info.SEC13)
                {
                    valuation.SEC13 = true;
                    valuation.SEC13FilingDate = sec13Info.MostRecentFilingDate;
                }
				// Commas are stripped because ToString writes Company as an unquoted field of a
				// comma-separated row, where a comma would shift every following column.
				valuation.Company = company.Replace(",", "");
                valuation.Symbol = symbol;
                valuation.NextEarningsDate = fundamental.NextEarningsDate;
                // Both betas start from the symbol's latest pricing date and differ only in the 3
                // versus 24 passed to BetaGenerator.Beta.
                valuation.Beta90 = BetaGenerator.Beta(symbol, PricingDA.GetLatestDate(symbol), 3, true);
                valuation.Beta720 = BetaGenerator.Beta(symbol, PricingDA.GetLatestDate(symbol), 24, true);
				// Element 0 of the collection is what LatestROIC reads, and the last element
				// supplies the other end of the date range. The slope uses a copy sorted ascending
				// by AsOf, so its values run oldest to newest whatever order the collection holds.
				if (null != felderRoicSeries && felderRoicSeries.Length > 0)
                {
                    valuation.ROICDates = Utility.FormatDates(roicSeries[roicSeries.Count - 1].AsOf, roicSeries[0].AsOf);
                    TimeSeriesElement[] orderedRoicItems = roicSeries.Select(roicItem => roicItem).OrderBy(roicItem => roicItem.AsOf).ToArray();
                    double[] roicValues = orderedRoicItems.Select(element => element.Value).ToArray();
                    valuation.ROICSlope = Numerics.Slope(roicValues);
					valuation.LatestROIC = roicSeries[0].Value;
                }
                // Debt load passes when three times the latest revenue (element 0) exceeds
                // long-term debt: revenue 100 against debt 250 passes (300 > 250), while debt 300
                // fails because equality is not enough. Without revenue or debt data it is N/A and
                // both amounts are NaN.
                if (null != felderRevenueSeries && felderRevenueSeries.Length > 0 && null != balanceSheet && !Double.IsNaN(balanceSheet.LongTermDebt))
                {
                    double latestRevenue = felderRevenueSeries[0];
                    valuation.LongTermDebt = balanceSheet.LongTermDebt;
                    valuation.Revenue = latestRevenue;
                    if (latestRevenue * 3 > balanceSheet.LongTermDebt)
                        valuation.DebtLoad = "Pass";
                    else
                        valuation.DebtLoad = "Fail";
                }
                else
                {
                    valuation.LongTermDebt = Double.NaN;
                    valuation.Revenue = Double.NaN;
                    valuation.DebtLoad = "N/A";
                }
				// Divides the mean by 100, so a mean of 15 is stored as 0.15; the growth averages
				// below are stored without this scaling.
				valuation.AverageROIC = averageROIC / 100.0;
				// BVPS takes element 0 and BVPSDates spans the last element to element 0, the same
				// layout used for ROIC.
				if (null != bvpsSeries && bvpsSeries.Count > 0)
                {
                    valuation.BVPS = bvpsSeries[0].Value;
                    valuation.BVPSDates = Utility.FormatDates(bvpsSeries[bvpsSeries.Count - 1].AsOf, bvpsSeries[0].AsOf);
                }
                else
                    valuation.BVPSDates = "N/A";
                valuation.AverageEquityGrowth = averageBVPSGrowth;
                valuation.AverageEquityGrowth2Y = averageBVPSGrowth2Y;
                valuation.AverageEquityGrowth4Y = averageBVPSGrowth4Y;
                // The EPS and revenue date ranges fall back to N/A when their series are null or
                // empty, since only the book-value series gets a placeholder entry.
                if (null != epsSeries && epsSeries.Count > 0)
                    valuation.EPSDates = Utility.FormatDates(epsSeries[epsSeries.Count - 1].AsOf, epsSeries[0].AsOf);
                else
                    valuation.EPSDates = "N/A";
                valuation.AverageEPSGrowth = averageEPSGrowth;
                valuation.AverageEPSGrowth2Y = averageEPSGrowth2Y;
                valuation.AverageEPSGrowth4Y = averageEPSGrowth4Y;
                if (null != revenueSeries && revenueSeries.Count > 0)
                    valuation.RevenueDates = Utility.FormatDates(revenueSeries[revenueSeries.Count - 1].AsOf, revenueSeries[0].AsOf);
                else
                    valuation.RevenueDates = "N/A";
                valuation.AverageRevenueGrowth = averageRevenueGrowth;
                valuation.AverageRevenueGrowth2Y = averageRevenueGrowth2Y;
                valuation.AverageRevenueGrowth4Y = averageRevenueGrowth4Y;
                valuation.AverageFreeCashflowGrowth = averageFreeCashflowGrowth;
                valuation.AverageOperatingCashflow = averageOperatingCashflow;
                // Element 0 of the operating cash flow array serves as the current figure, with
                // NaN when the array is null or empty; the mean over the whole array is stored
                // separately above.
                valuation.OperatingCashflow = (null != felderOperatingCashflowSeries && felderOperatingCashflowSeries.Length > 0) ? felderOperatingCashflowSeries[0] : Double.NaN;
                valuation.AverageWorkingCapital = averageWorkingCapital;
                if (null != companyProfile)
                {
                    valuation.Industry = companyProfile.Industry;
                    valuation.Sector = companyProfile.Sector;
                }

                // PE is price over EPS, e.g. 50 / 2.5 = 20.
                valuation.EPS = fundamental.EPS;
                valuation.PE = latestPrice / fundamental.EPS;
                valuation.PEG = fundamental.PEG;
                // PBVPS is assigned only when both inputs are numbers; otherwise it keeps its
                // initial Valuation value.
                if (!Double.IsNaN(valuation.BVPS) && !Double.IsNaN(latestPrice))
                    valuation.PBVPS = latestPrice / valuation.BVPS;
                // Implied growth divides PE by PEG and scales by 100: PE 20 and PEG 2 give 10,
                // stored as 0.1. It is assigned only when neither input is NaN.
                if (!Double.IsNaN(valuation.PE) && !Double.IsNaN(valuation.PEG))
                    valuation.ImpliedEarningsGrowth = valuation.PE / valuation.PEG / 100.0;

                // StickerPrice takes only the symbol here and its results are copied across as
                // they are, so AverageBVPSGrowth comes from StickerPrice and is separate from the
                // AverageEquityGrowth figures computed above.
                StickerPrice stickerPrice = new StickerPrice(symbol);
                valuation.BVPSItems = stickerPrice.BVPSItems;
                valuation.AverageBVPSGrowth = stickerPrice.AverageBVPSGrowth;
                valuation.LowPE = stickerPrice.LowPE;
                valuation.TrailingPE = stickerPrice.TrailingPE;
                valuation.AverageLowTrailing = stickerPrice.AverageLowTrailing;
                valuation.CurrentStockEstimatePrice = stickerPrice.CurrentStockEstimatePrice;
                valuation.PriceEstimate10Y = stickerPrice.PriceEstimate10y;
                valuation.TodaysPriceForRequiredReturn = stickerPrice.TodaysPriceForRequiredReturn;
                valuation.MOS = stickerPrice.MarginOfSafety;
                valuation.MOS80 = stickerPrice.MarginOfSafety80Pcnt;
                // IntrinsicValue was computed from the fundamental EPS and the whole-series EPS
                // growth average, not the 2Y or 4Y figures; RGV is that value over the latest
                // price, e.g. 60 / 50 = 1.2.
                valuation.IntrinsicValue = intrinsicValue;
                valuation.RGV = intrinsicValue / latestPrice;
                valuation.LatestPrice = latestPrice;
                // Without an analyst record all three targets are NaN, which in turn makes both
                // spreads below NaN.
                if (null != analystPriceTarget)
                {
                    valuation.MeanTargetPrice = analystPriceTarget.MeanTargetPrice;
                    valuation.LowTargetPrice = analystPriceTarget.LowTargetPrice;
                    valuation.HighTargetPrice = analystPriceTarget.HighTargetPrice;
                }
                else
                {
                    valuation.MeanTargetPrice = Double.NaN;
                    valuation.LowTargetPrice = Double.NaN;
                    valuation.HighTargetPrice = Double.NaN;
                }

                // Needs LatestPrice assigned above. A NaN or non-positive target gives NaN;
                // otherwise the spread is relative to the price, e.g. a high target of 60 against
                // a price of 50 gives 0.2.
                valuation.UpsidePcnt = (Double.IsNaN(valuation.HighTargetPrice) || 0.0 >= valuation.HighTargetPrice) ? Double.NaN : ((valuation.HighTargetPrice - valuation.LatestPrice) / valuation.LatestPrice);
                // Same rule for the low target, so a low of 40 against 50 gives -0.2, a negative
                // downside.
                valuation.DownsidePcnt = (Double.IsNaN(valuation.LowTargetPrice) || 0.0 >= valuation.LowTargetPrice) ? Double.NaN : ((valuation.LowTargetPrice - valuation.LatestPrice) / valuation.LatestPrice);
                // Strict comparison: a price exactly equal to the margin-of-safety price is not a
                // bargain, and a NaN margin makes the flag false.
                valuation.Bargain = latestPrice < stickerPrice.MarginOfSafety;
                valuation.Bargain80 = latestPrice < stickerPrice.MarginOfSafety80Pcnt;
                return valuation;
            }
            catch (Exception exc)
            {
                // Exceptions are only logged here; onErrorItemHandler is not notified, so a batch
                // caller skips the symbol without any error callback.
                MDTrace.WriteLine(LogLevel.DEBUG, "Error calculating sticker for '" + symbol + "', exception was " + exc.ToString());
            }
            // Reached only from the catch, since every successful path returns inside the try.
            return null;
        }

        /// <summary>
        /// Same pipeline as GenerateValuation, except that all three book-value growth figures are
        /// the supplied bvpsGrowthOverride and StickerPrice is built with it too. EPS, revenue,
        /// cash-flow and ROIC figures are still computed from history, and the book-value series is
        /// still read for BVPS and its date range. Rejection rules, NaN handling and null returns
        /// match the other method.
        /// </summary>
        public static Valuation GenerateValuationWithOverride(	string symbol, 
                                                                Prices pricesIndex90, 
                                                                Prices pricesIndex720,
                                                                double bvpsGrowthOverride,
															    OnItemCompleteHandler onItemCompleteHandler = null,
															    OnErrorItemHandler onErrorItemHandler = null)
        {
            try
            {
                Valuation valuation = new Valuation();

                symbol = symbol.ToUpper();
                String company = PricingDA.GetNameForSymbol(symbol);
                Price price = PricingDA.GetPrice(symbol);
                CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
                Prices prices90 = PricingDA.GetPrices(symbol, 90);
                Prices prices720 = PricingDA.GetPrices(symbol, 720);
                // As above, a missing price rejects the symbol after the profile and price-series
                // reads have already run.
                if (null == price)
                {
                    onErrorItemHandler?.Invoke(symbol, "No Prices.");
                    return null;
                }
                BalanceSheet balanceSheet = BalanceSheetDA.GetBalanceSheet(symbol, BalanceSheet.PeriodType.Annual);
                IncomeStatement incomeStatement = IncomeStatementDA.GetIncomeStatement(symbol, IncomeStatement.PeriodType.Annual);
                CashflowStatement cashflowStatement = CashflowStatementDA.GetCashflowStatement(symbol, CashflowStatement.PeriodType.Annual);
                TimeSeriesCollection bvpsSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.BVPS);
                TimeSeriesCollection epsSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.EPS);
                TimeSeriesCollection roicSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.ROIC);
                TimeSeriesCollection revenueSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.Revenue);
                TimeSeriesCollection freeCashflowSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.FreeCashflow);
                TimeSeriesCollection operatingCashflowSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.OperatingCashflow);
                TimeSeriesCollection workingCapitalSeries = HistoricalDA.GetTimeSeries(symbol, TimeSeriesElement.ElementType.WorkingCapital);
                // The same single 0.0 placeholder keeps BVPS and BVPSDates indexable when no
                // book-value history exists.
                if (null == bvpsSeries || bvpsSeries.Count == 0)
                {
                    bvpsSeries = new TimeSeriesCollection();
                    TimeSeriesElement element = new TimeSeriesElement();
                    element.AsOf = DateTime.Now;
                    element.Value = 0.0;
                    bvpsSeries.Add(element);
                }
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol);
                if (null == fundamental)
                {
                    onErrorItemHandler?.Invoke(symbol, "No Fundamental Data.");
                    return null;
                }
                AnalystPriceTarget analystPriceTarget = AnalystPriceTargetDA.GetAnalystPriceTarget(symbol);
                float[] felderBvpsSeries = bvpsSeries.ToFloat();
                float[] felderEpsSeries = epsSeries.ToFloat();
                float[] felderRoicSeries = roicSeries.ToFloat();
                float[] felderRevenueSeries = revenueSeries.ToFloat();
                float[] felderFreeCashflowSeries = freeCashflowSeries.ToFloat();
                float[] felderOperatingCashflowSeries = operatingCashflowSeries.ToFloat();
                float[] felderWorkingCapitalSeries = workingCapitalSeries.ToFloat();
                // The override replaces every book-value growth horizon, so AverageEquityGrowth,
                // its 2Y and its 4Y figure all report the same supplied value, e.g. 0.08 for each.
                double averageBVPSGrowth = bvpsGrowthOverride;
                double averageBVPSGrowth2Y = bvpsGrowthOverride;
                double averageBVPSGrowth4Y = bvpsGrowthOverride;
                double averageEPSGrowth = Numerics.AverageReturn(ref felderEpsSeries);
                double averageEPSGrowth2Y = Numerics.AverageReturnTop(ref felderEpsSeries, 2);
                double averageEPSGrowth4Y = Numerics.AverageReturnTop(ref felderEpsSeries, 4);
                double averageROIC = Numerics.Mean(ref felderRoicSeries);
                double averageRevenueGrowth = Numerics.AverageReturn(ref felderRevenueSeries);
                double averageRevenueGrowth2Y = Numerics.AverageReturnTop(ref felderRevenueSeries, 2);
                double averageRevenueGrowth4Y = Numerics.AverageReturnTop(ref felderRevenueSeries, 4);
                double averageFreeCashflowGrowth = Numerics.AverageReturn(ref felderFreeCashflowSeries);
                double averageOperatingCashflow = Numerics.Mean(ref felderOperatingCashflowSeries);
                double averageWorkingCapital = Numerics.Mean(ref felderWorkingCapitalSeries);
                double latestPrice = price.Close;

                valuation.SharesOutstanding = fundamental.SharesOutstanding;
                valuation.DividendYield = DividendHistoryGenerator.GetDividendYield(symbol);

                // Calculate Intrinsic value!!!!!
                double intrinsicValue = 1.0 * GrahamGenerator.IntrinsicValue(fundamental.EPS, averageEPSGrowth);

                // Calculate Fundamental Value/Graham Number
                valuation.FundamentalValue = GrahamGenerator.GrahamNumber(fundamental.EPS, fundamental.BookValuePerShare);

                // Calculate Net Current Asset Value
                if (0.0 != fundamental.SharesOutstanding && !Double.IsNaN(fundamental.SharesOutstanding) && null != balanceSheet && !Double.IsNaN(balanceSheet.NetCurrentAssetValue))
                {
                    valuation.NetCurrentAssetValuePerShare = balanceSheet.NetCurrentAssetValue / fundamental.SharesOutstanding;
                }
                else
                {
                    valuation.NetCurrentAssetValuePerShare = Double.NaN;
                }

                valuation.DebtToEquity = fundamental.DebtToEquity;
                valuation.MarketCap = fundamental.MarketCap;
                valuation.EnterpriseValue = fundamental.EnterpriseValue;
                valuation.EBIT = fundamental.EBIT;
                if (!Double.IsNaN(fundamental.EBIT) && !Double.IsNaN(fundamental.EnterpriseValue) && fundamental.EnterpriseValue > 0 && fundamental.EBIT > 0)
                {
                    valuation.EarningsYield = fundamental.EBIT / fundamental.EnterpriseValue;
                }
                else
                    valuation.EarningsYield = Double.NaN;
                // Operating earnings and the multiple follow the same formula and NaN fallback as
                // in GenerateValuation.
                if (null != fundamental && !Double.IsNaN(fundamental.EnterpriseValue) 
                                        && null != cashflowStatement && !Double.IsNaN(cashflowStatement.DepreciationAndAmortization) 
                                        && null != incomeStatement && !Double.IsNaN(incomeStatement.TotalRevenue) && !Double.IsNaN(incomeStatement.CostOfRevenue) && !Double.IsNaN(incomeStatement.SGA))
                {
                    valuation.OperatingEarnings = incomeStatement.TotalRevenue - (cashflowStatement.DepreciationAndAmortization + incomeStatement.CostOfRevenue + incomeStatement.SGA);
                    valuation.AcquirersMultiple = fundamental.EnterpriseValue / valuation.OperatingEarnings;
                }
                else
                {
                    valuation.OperatingEarnings = Double.NaN;
                    valuation.AcquirersMultiple = Double.NaN;
                }
                SEC13Info sec13Info = SECFilingDA.GetSEC13Info(symbol);
                if (sec13Info.SEC13)
                {
                    valuation.SEC13 = true;
                    valuation.SEC13FilingDate = sec13Info.MostRecentFilingDate;
                }
                if (null != companyProfile)
                {
                    valuation.Industry = companyProfile.Industry;
                    valuation.Sector = companyProfile.Sector;
                }
                // Commas are stripped for the same reason as above: ToString emits the name
                // unquoted in a comma-separated row.
                valuation.Company = company.Replace(",", "");
                valuation.Symbol = symbol;
                valuation.NextEarningsDate = fundamental.NextEarningsDate;
                valuation.Beta90 = BetaGenerator.Beta(symbol, PricingDA.GetLatestDate(symbol), 3, true);
                valuation.Beta720 = BetaGenerator.Beta(symbol, PricingDA.GetLatestDate(symbol), 24, true);
                if (null != felderRoicSeries && felderRoicSeries.Length > 0)
                {
                    valuation.ROICDates = Utility.FormatDates(roicSeries[roicSeries.Count - 1].AsOf, roicSeries[0].AsOf);
                    TimeSeriesElement[] orderedRoicItems = roicSeries.Select(roicItem => roicItem).OrderBy(roicItem => roicItem.AsOf).ToArray();
                    double[] roicValues = orderedRoicItems.Select(element => element.Value).ToArray();
                    valuation.ROICSlope = Numerics.Slope(roicValues);
                    valuation.LatestROIC = roicSeries[0].Value;
                }
                // Same three-times-revenue debt test: Pass only when three times the latest
                // revenue is strictly greater than long-term debt.
                if (null != felderRevenueSeries && felderRevenueSeries.Length > 0 && null != balanceSheet && !Double.IsNaN(balanceSheet.LongTermDebt))
                {
                    double latestRevenue = felderRevenueSeries[0];
                    valuation.LongTermDebt = balanceSheet.LongTermDebt;
                    valuation.Revenue = latestRevenue;
                    if (latestRevenue * 3 > balanceSheet.LongTermDebt)
                        valuation.DebtLoad = "Pass";
                    else
                        valuation.DebtLoad = "Fail";
                }
                else
                {
                    valuation.LongTermDebt = Double.NaN;
                    valuation.Revenue = Double.NaN;
                    valuation.DebtLoad = "N/A";
                }
                valuation.AverageROIC = averageROIC / 100.0;
                if (null != bvpsSeries && bvpsSeries.Count > 0)
                {
                    valuation.BVPS = bvpsSeries[0].Value;
                    valuation.BVPSDates = Utility.FormatDates(bvpsSeries[bvpsSeries.Count - 1].AsOf, bvpsSeries[0].AsOf);
                }
                else
                    valuation.BVPSDates = "N/A";
                valuation.AverageEquityGrowth = averageBVPSGrowth;
                valuation.AverageEquityGrowth2Y = averageBVPSGrowth2Y;
                valuation.AverageEquityGrowth4Y = averageBVPSGrowth4Y;
                if (null != epsSeries && epsSeries.Count > 0)
                    valuation.EPSDates = Utility.FormatDates(epsSeries[epsSeries.Count - 1].AsOf, epsSeries[0].AsOf);
                else
                    valuation.EPSDates = "N/A";
                valuation.AverageEPSGrowth = averageEPSGrowth;
                valuation.AverageEPSGrowth2Y = averageEPSGrowth2Y;
                valuation.AverageEPSGrowth4Y = averageEPSGrowth4Y;
                if (null != revenueSeries && revenueSeries.Count > 0)
                    valuation.RevenueDates = Utility.FormatDates(revenueSeries[revenueSeries.Count - 1].AsOf, revenueSeries[0].AsOf);
                else
                    valuation.RevenueDates = "N/A";
                valuation.AverageRevenueGrowth = averageRevenueGrowth;
                valuation.AverageRevenueGrowth2Y = averageRevenueGrowth2Y;
                valuation.AverageRevenueGrowth4Y = averageRevenueGrowth4Y;
                valuation.AverageFreeCashflowGrowth = averageFreeCashflowGrowth;
                valuation.AverageOperatingCashflow = averageOperatingCashflow;
                valuation.OperatingCashflow = (null != felderOperatingCashflowSeries && felderOperatingCashflowSeries.Length > 0) ? felderOperatingCashflowSeries[0] : Double.NaN;
                valuation.AverageWorkingCapital = averageWorkingCapital;

                valuation.EPS = fundamental.EPS;
                valuation.PE = latestPrice / fundamental.EPS;
                valuation.PEG = fundamental.PEG;
                if (!Double.IsNaN(valuation.BVPS) && !Double.IsNaN(latestPrice))
                    valuation.PBVPS = latestPrice / valuation.BVPS;
                if (!Double.IsNaN(valuation.PE) && !Double.IsNaN(valuation.PEG))
                    valuation.ImpliedEarningsGrowth = valuation.PE / valuation.PEG / 100.0;

                // The override is also handed to StickerPrice, whose margins of safety feed MOS,
                // MOS80 and the Bargain flags below.
                StickerPrice stickerPrice = new StickerPrice(symbol, bvpsGrowthOverride);
                valuation.BVPSItems = stickerPrice.BVPSItems;
                valuation.AverageBVPSGrowth = stickerPrice.AverageBVPSGrowth;
                valuation.LowPE = stickerPrice.LowPE;
                valuation.TrailingPE = stickerPrice.TrailingPE;
                valuation.AverageLowTrailing = stickerPrice.AverageLowTrailing;
                valuation.CurrentStockEstimatePrice = stickerPrice.CurrentStockEstimatePrice;
                valuation.PriceEstimate10Y = stickerPrice.PriceEstimate10y;
                valuation.TodaysPriceForRequiredReturn = stickerPrice.TodaysPriceForRequiredReturn;
                valuation.MOS = stickerPrice.MarginOfSafety;
                valuation.MOS80 = stickerPrice.MarginOfSafety80Pcnt;
                valuation.IntrinsicValue = intrinsicValue;
                valuation.RGV = intrinsicValue / latestPrice;
                valuation.LatestPrice = latestPrice;
                if (null != analystPriceTarget)
                {
                    valuation.MeanTargetPrice = analystPriceTarget.MeanTargetPrice;
                    valuation.LowTargetPrice = analystPriceTarget.LowTargetPrice;
                    valuation.HighTargetPrice = analystPriceTarget.HighTargetPrice;
                }
                else
                {
                    valuation.MeanTargetPrice = Double.NaN;
                    valuation.LowTargetPrice = Double.NaN;
                    valuation.HighTargetPrice = Double.NaN;
                }

                // Spreads are computed exactly as in GenerateValuation and likewise depend on
                // LatestPrice being set first.
                valuation.UpsidePcnt = (Double.IsNaN(valuation.HighTargetPrice) || 0.0 >= valuation.HighTargetPrice) ? Double.NaN : ((valuation.HighTargetPrice - valuation.LatestPrice) / valuation.LatestPrice);
                valuation.DownsidePcnt = (Double.IsNaN(valuation.LowTargetPrice) || 0.0 >= valuation.LowTargetPrice) ? Double.NaN : ((valuation.LowTargetPrice - valuation.LatestPrice) / valuation.LatestPrice);
                valuation.Bargain = latestPrice < stickerPrice.MarginOfSafety;
                valuation.Bargain80 = latestPrice < stickerPrice.MarginOfSafety80Pcnt;
                return valuation;
            }
            catch (Exception exc)
            {
                // As in GenerateValuation, failures are only logged and return null without
                // notifying onErrorItemHandler.
                MDTrace.WriteLine(LogLevel.DEBUG, "Error calculating sticker for '" + symbol + "', exception was " + exc.ToString());
            }
            return null;
        }

        /// <summary>
        /// Formats one valuation as a row whose 46 fields follow Heading's column order exactly, so
        /// any field added, removed or moved here needs the same change in Heading. Numbers pass
        /// through Utility.FormatNumber, while the text fields are written unquoted and separated
        /// by commas. Fields such as the betas, sector, industry and ROIC slope are not written.
        /// </summary>
        public static string ToString(Valuation valuation)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(valuation.Company).Append(",");
            builder.Append(valuation.Symbol).Append(",");
            builder.Append(Utility.DateTimeToStringMMHDDHYYYY(valuation.NextEarningsDate)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.LongTermDebt)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.Revenue)).Append(",");
            builder.Append(valuation.DebtLoad).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageROIC)).Append(",");
            builder.Append(valuation.BVPSDates).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEquityGrowth)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEquityGrowth2Y)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEquityGrowth4Y)).Append(",");
            builder.Append(valuation.EPSDates).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEPSGrowth)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEPSGrowth2Y)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageEPSGrowth4Y)).Append(",");
            builder.Append(valuation.RevenueDates).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageRevenueGrowth)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageRevenueGrowth2Y)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageRevenueGrowth4Y)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageFreeCashflowGrowth)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageOperatingCashflow)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageWorkingCapital)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.BVPS)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.EPS)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.PE)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.PEG)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.ImpliedEarningsGrowth)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.LowPE)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.TrailingPE)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.AverageLowTrailing)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.CurrentStockEstimatePrice)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.PriceEstimate10Y)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.TodaysPriceForRequiredReturn)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.MOS)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.MOS80)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.IntrinsicValue)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.RGV)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.LatestPrice)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.UpsidePcnt)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.DownsidePcnt)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.MeanTargetPrice)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.LowTargetPrice)).Append(",");
            builder.Append(Utility.FormatNumber(valuation.HighTargetPrice)).Append(",");
            // The bool is appended directly, which StringBuilder writes as True or False.
            builder.Append((valuation.Bargain ? true : false)).Append(",");
            builder.Append((valuation.Bargain80 ? true : false)).Append(",");
            // The last column has no trailing comma, matching the final DividendYield header.
            builder.Append(Utility.FormatNumber(valuation.DividendYield));
            return builder.ToString();
        }

        /// <summary>
        /// Header row for ToString output. Only position ties a header to its value, not the name:
        /// the 43rd header, HighPrice, heads the HighTargetPrice column.
        /// </summary>
        public static string Heading()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Company,Symbol,NextEarningDate,LongTermDebt,Revenue,DebtLoad,ROIC(Avg%),BVPSDates,AvgEquityGrowth(AvgBVPS%),AvgEquityGrowth_2Y(AvgBVPS%),AvgEquityGrowth_4Y(AvgBVPS%),EPSDates,EPSGrowth(Avg%),EPSGrowth_2Y(Avg%),EPSGrowth_4Y(Avg%),RevenueDates,RevenueGrowth(Avg%),RevenueGrowth_2Y(Avg%),RevenueGrowth_4Y(Avg%),FreeCashflowGrowth(Avg%),OperatingCashflow(Avg),WorkingCapital(Avg),BVPS,EPS,PE,PEG,ImpliedEarningsGrowth,LowPE,TrailingPE,AverageLowTrailing,CurrentStockEstimatePrice,PriceEstimate10y,TodaysPriceForRequiredReturn,MOS,MOS(80%),IntrinsicValue,RGV(sb>1),LatestPrice,UpsidePcnt,DownsidePcnt,MeanTargetPrice,LowTargetPrice,HighPrice,Bargain(MOS),Bargain(MOS80%),DividendYield");
            return builder.ToString();
        }
    }
}
