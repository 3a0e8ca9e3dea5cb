/*
 * Computes the acquirer's multiple (enterprise value divided by an operating-earnings figure) for
 * stock symbols and turns it into a rank. The list overload loads each symbol's annual statements
 * and fundamentals and builds one AcquirersMultipleItem per symbol, with all values NaN when
 * inputs are missing. It then sorts the items with AcquirersMultipleItemSorter and writes each
 * item's sorted position as its Rank. The no-argument and single-symbol overloads only build the
 * symbol list for it. The Valuations overload ranks existing valuations by the same screen without
 * loading any data.
 */
using System;
using System.Collections.Generic;
using MarketData.DataAccess;
using MarketData.MarketDataModel;

namespace MarketData.Generator
{
    public class AcquirersMultipeGenerator
    {
        /// <summary>
        /// Ranks every symbol PricingDA.GetSymbols returns; each symbol costs four data-access
        /// calls, so run time grows with the symbol count.
        /// </summary>
        public static AcquirersMultipleCollection ApplyRanks()
        {
            List<string> symbols = PricingDA.GetSymbols();
            return ApplyRanks(symbols);
        }
        /// <summary>
        /// With a single symbol the lone item always sits at index 0 after sorting, so its Rank
        /// comes out 0 whether or not it passes the screen.
        /// </summary>
        public static AcquirersMultipleCollection ApplyRanks(string symbol)
        {
            List<string> symbols = new List<string>();
            symbols.Add(symbol);
            return ApplyRanks(symbols);
        }
        /// <summary>
        /// Returns the items in AcquirersMultipleItemSorter order, not input order; every entry in
        /// symbols yields one item, duplicates included.
        /// </summary>
        public static AcquirersMultipleCollection ApplyRanks(List<string> symbols)
        {
            AcquirersMultipleCollection collection = new AcquirersMultipleCollection();
            IncomeStatement incomeStatement = null;
            CashflowStatement cashflowStatement = null;
            BalanceSheet balancesheet = null;
            foreach (string symbol in symbols)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Working on {0}", symbol));
                incomeStatement = IncomeStatementDA.GetIncomeStatement(symbol, IncomeStatement.PeriodType.Annual);
                cashflowStatement = CashflowStatementDA.GetCashflowStatement(symbol, CashflowStatement.PeriodType.Annual);
                balancesheet = BalanceSheetDA.GetBalanceSheet(symbol, BalanceSheet.PeriodType.Annual);
                Fundamental fundamental = FundamentalDA.GetFundamental(symbol);
                
                AcquirersMultipleItem item = new AcquirersMultipleItem();
                item.Symbol = symbol;
                // All five inputs must be loaded and not NaN for the item to be computed;
                // otherwise every number on the item is set to NaN.
                if ((fundamental != null && !Double.IsNaN(fundamental.EnterpriseValue))
                    && (cashflowStatement != null && !Double.IsNaN(cashflowStatement.DepreciationAndAmortization))
                    && (incomeStatement != null && !Double.IsNaN(incomeStatement.TotalRevenue) && !Double.IsNaN(incomeStatement.CostOfRevenue) && !Double.IsNaN(incomeStatement.SGA)))
                {
                    item.MarketCapitalization = fundamental.MarketCap;
                    // Operating earnings are revenue less D&A, cost of revenue and SGA: revenue
                    // 1000, D&A 100, cost 500 and SGA 200 give 200, and an enterprise value of
                    // 3000 then gives a multiple of 3000 / 200 = 15.
                    item.OperatingEarnings = incomeStatement.TotalRevenue - (cashflowStatement.DepreciationAndAmortization + incomeStatement.CostOfRevenue + incomeStatement.SGA);
                    item.AcquirersMultiple = fundamental.EnterpriseValue / (item.OperatingEarnings);
                    item.EnterpriseValue = fundamental.EnterpriseValue;
                    item.DepreciationAndAmortization = cashflowStatement.DepreciationAndAmortization;
                    item.TotalRevenue = incomeStatement.TotalRevenue;
                    item.CostOfRevenue = incomeStatement.CostOfRevenue;
                    item.SGA = incomeStatement.SGA;
                    
                }
                else
                {
                    // Logs which inputs were missing; the item is still added with NaN values so
                    // the symbol appears in the result with Rank 0.
                    if(fundamental == null)
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing fundamental.", symbol));
                    if (cashflowStatement == null)
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing cashflow statement.", symbol));
                    if(incomeStatement == null)
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing income statement.", symbol));
                    if(fundamental != null && Double.IsNaN(fundamental.EnterpriseValue))
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing fundamental data point (EnterpriseValue).", symbol));
                    if (cashflowStatement != null && Double.IsNaN(cashflowStatement.DepreciationAndAmortization))
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing cashflow statement data point (DepreciationAndAmortization).", symbol));
                    if (incomeStatement != null && Double.IsNaN(incomeStatement.CostOfRevenue))
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing income statement data point (Cost of Revenue).", symbol));
                    if (incomeStatement != null && Double.IsNaN(incomeStatement.SGA))
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0} missing income statement data point (SGA).", symbol));
                    item.MarketCapitalization = Double.NaN;
                    item.OperatingEarnings = double.NaN;
                    item.AcquirersMultiple = double.NaN;
                    item.EnterpriseValue = double.NaN;
                    item.DepreciationAndAmortization = double.NaN;
                    item.TotalRevenue = double.NaN;
                    item.CostOfRevenue = double.NaN;
                    item.SGA = double.NaN;
                }
                collection.Add(item);
            }

            // Maps each symbol to its first item only, so for a repeated symbol the first item's
            // Rank is overwritten by each copy's position and later copies keep the default 0.
            Dictionary<string, AcquirersMultipleItem> dict = new Dictionary<string, AcquirersMultipleItem>();
            Dictionary<string, int> rankDict = new Dictionary<string, int>();
            foreach (AcquirersMultipleItem item in collection)
            {
                if (!dict.ContainsKey(item.Symbol))
                    dict.Add(item.Symbol, item);
            }
            // After sorting, NaN multiples come first and the rest run from highest to lowest, so
            // a lower multiple gets a higher index.
            collection.Sort(new AcquirersMultipleItemSorter());
            for (int i = 0; i < collection.Count; i++)
            {
                string symbol = collection[i].Symbol;
                AcquirersMultipleItem valuation = dict[symbol];
                // NaN or non-positive multiples, market caps under 200,000,000, negative
                // enterprise value or negative earnings get Rank 0; the rest take their sorted
                // index. Example: one NaN item plus valid multiples 20, 10 and 5 sort to indexes 0
                // to 3, so the 5 ranks 3, the highest.
                if (Double.IsNaN(valuation.AcquirersMultiple) || valuation.AcquirersMultiple <= 0 || valuation.MarketCapitalization < 200000000 || valuation.EnterpriseValue < 0 || valuation.OperatingEarnings < 0)
                    valuation.Rank = 0;
                else
                    valuation.Rank = i;
            }
            return collection;
        }
        /// <summary>
        /// Sets AMRank on each Valuation in the list, using the ValuationsByAcquirersMultiple order
        /// of a second Valuations built from the input.
        /// </summary>
        public static void ApplyRanks(MarketData.MarketDataModel.Valuations valuations)
        {
            Dictionary<string, MarketData.MarketDataModel.Valuation> dict = new Dictionary<string, MarketData.MarketDataModel.Valuation>();
            Dictionary<string, int> rankDict = new Dictionary<string, int>();
            foreach (MarketData.MarketDataModel.Valuation item in valuations)
            {
                if (!dict.ContainsKey(item.Symbol))
                    dict.Add(item.Symbol, item);
            }
            MarketData.MarketDataModel.Valuations valuationsSortedByAmRank = new MarketData.MarketDataModel.Valuations(valuations);
            valuationsSortedByAmRank.Sort(new MarketData.MarketDataModel.ValuationsByAcquirersMultiple());
            // Keeps the first sorted index seen for each symbol, so repeated symbols share one
            // rank.
            for (int i = 0; i < valuationsSortedByAmRank.Count; i++)
            {
                string symbol = valuationsSortedByAmRank[i].Symbol;
                if (!rankDict.ContainsKey(symbol))
                    rankDict.Add(symbol, i);
            }
            for (int i = 0; i < valuations.Count; i++)
            {
                MarketData.MarketDataModel.Valuation valuation = valuations[i];
                double am = valuation.AcquirersMultiple;
                // Same screen as the item overload; a passing valuation takes its symbol's sorted
                // index, found by symbol rather than by its position in valuations.
                if (Double.IsNaN(am) || am <= 0 || valuation.MarketCap < 200000000 || valuation.EnterpriseValue < 0 || valuation.OperatingEarnings < 0)
                    valuation.AMRank = 0;
                else
                    valuation.AMRank = rankDict[valuation.Symbol];
            }
        }

    }
}
