/*
 * Ranks companies by adding each one's position in an ascending sort of a return measure to its
 * position in an ascending sort of earnings yield, once for ROC and once for ROIC.
 * TLBRankGenerator.ApplyTLBRanks() builds one TLBItem per symbol from balance sheet, time series
 * and fundamental data, then passes the list to TLBItemList.ApplyTLBRanks, which writes TLBRankROC
 * and TLBRankROIC onto those same item objects. The Valuations overload runs the same ranking on
 * Valuation objects. Positions are zero-based and sorts ascend, so a larger rank means larger
 * values, and the TLB comparers place NaN first, giving missing data the lowest positions.
 */
using MarketData.DataAccess;
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class TLBItemList : List<TLBItem>
    {
        public TLBItemList()
        {
        }

        /// <summary>
        /// Copies references, not items, so sorting the copy leaves the source order alone while
        /// rank values written later still land on the shared TLBItem objects.
        /// </summary>
        public TLBItemList(TLBItemList itemList)
        {
            foreach (TLBItem item in itemList)
                Add(item);
        }

        /// <summary>
        /// Apply rank for ROCI and EBIT.
        /// </summary>
        /// <param name="items"></param>
        public static void ApplyTLBRanks(TLBItemList items)
        {
            Dictionary<string, TLBItem> itemBySymbol = new Dictionary<string, TLBItem>();
            Dictionary<string, int> rankROC = new Dictionary<string, int>();
            Dictionary<string, int> rankROIC = new Dictionary<string, int>();
            Dictionary<string, int> rankEarningsYield = new Dictionary<string, int>();

            foreach (TLBItem item in items)
            {
                if (!itemBySymbol.ContainsKey(item.Symbol))
                {
                    itemBySymbol.Add(item.Symbol, item);
                }
            }

            //
            // Create sorted lists and rank based on order.
            //
            TLBItemList itemsSortedByROC = new TLBItemList(items);
            TLBItemList itemsSortedByROIC = new TLBItemList(items);
            TLBItemList itemsSortedByEarningsYield = new TLBItemList(items);

            // Each sort works on its own copy so the three orderings don't disturb one another or
            // the caller's list.
            itemsSortedByROC.Sort(new TLBListByROC());
            itemsSortedByROIC.Sort(new TLBListByROIC());
            itemsSortedByEarningsYield.Sort(new TLBListByEarningsYield());

            // A symbol's rank is its zero-based index in ascending order; if a symbol occurs twice
            // only its first position counts, and tied values still get distinct consecutive
            // indices in whatever order List.Sort, which is not stable, leaves them.
            for (int i = 0; i < itemsSortedByROC.Count; i++)
            {
                string sym = itemsSortedByROC[i].Symbol;
                if (!rankROC.ContainsKey(sym))
                    rankROC.Add(sym, i);
            }

            for (int i = 0; i < itemsSortedByROIC.Count; i++)
            {
                string sym = itemsSortedByROIC[i].Symbol;
                if (!rankROIC.ContainsKey(sym))
                    rankROIC.Add(sym, i);
            }

            for (int i = 0; i < itemsSortedByEarningsYield.Count; i++)
            {
                string sym = itemsSortedByEarningsYield[i].Symbol;
                if (!rankEarningsYield.ContainsKey(sym))
                    rankEarningsYield.Add(sym, i);
            }

            // Every symbol in items appears in each sorted copy, so these lookups always find a
            // key. Example: A has ROC 5 and yield 0.20, B has ROC NaN and yield 0.10, C has ROC 10
            // and yield NaN; ROC ranks are B 0, A 1, C 2, yield ranks are C 0, B 1, A 2, so
            // TLBRankROC is A 3, B 1, C 2.
            for (int i = 0; i < items.Count; i++)
            {
                TLBItem item = items[i];
                item.TLBRankROC = rankROC[item.Symbol] + rankEarningsYield[item.Symbol];
                item.TLBRankROIC = rankROIC[item.Symbol] + rankEarningsYield[item.Symbol];
            }
        }
    }

    #region Sorting

    public class TLBListByROC : IComparer<TLBItem>
    {
        /// <summary>
        /// NaN orders before every number and two NaNs compare equal, so items missing a value take
        /// the lowest ranks; numbers compare by double.CompareTo.
        /// </summary>
        public int Compare(TLBItem v1, TLBItem v2)
        {
            if (double.IsNaN(v1.ROC) && double.IsNaN(v2.ROC)) return 0;
            if (double.IsNaN(v1.ROC)) return -1;
            if (double.IsNaN(v2.ROC)) return 1;
            return v1.ROC.CompareTo(v2.ROC);
        }
    }

    public class TLBListByROIC : IComparer<TLBItem>
    {
        public int Compare(TLBItem v1, TLBItem v2)
        {
            if (double.IsNaN(v1.ROIC) && double.IsNaN(v2.ROIC)) return 0;
            if (double.IsNaN(v1.ROIC)) return -1;
            if (double.IsNaN(v2.ROIC)) return 1;
            return v1.ROIC.CompareTo(v2.ROIC);
        }
    }

    public class TLBListByEarningsYield : IComparer<TLBItem>
    {
        public int Compare(TLBItem v1, TLBItem v2)
        {
            if (double.IsNaN(v1.EarningsYield) && double.IsNaN(v2.EarningsYield)) return 0;
            if (double.IsNaN(v1.EarningsYield)) return -1;
            if (double.IsNaN(v2.EarningsYield)) return 1;
            return v1.EarningsYield.CompareTo(v2.EarningsYield);
        }
    }
    #endregion
    /// <summary>
    /// Individual Item to be sorted within an TLB set.
    /// </summary>
    public class TLBItem
    {
        public string Symbol { get; set; }      // IBM
        public Double EBIT { get; set; }        // 5,555
        public double EarningsYield { get; set; }   // 0.1234
        public double EnterpriseValue { get; set; } // 4,444
        public double WorkingCapital { get; set; }  // 1,234
        public double PPE { get; set; }             // 2,000
        public double ROIC { get; set; }
        /// <summary>
        /// ApplyTLBRanks() fills ROC as a percentage, e.g. EBIT 50 over net fixed assets 200 gives
        /// 25, while ROIC is copied unscaled from the ROIC time series.
        /// </summary>
        public double ROC { get; set; }
        /// <summary>
        /// As a sum of two zero-based positions this ranges from 0 to 2 times (n - 1) for n ranked
        /// items.
        /// </summary>
        public double TLBRankROIC { get; set; }      // TLB + number of companies less than the ROIC
        public double TLBRankROC { get; set; }       // TLB + number of companies less than the ROC

    }

    /// <summary>
    /// Generate the TLB ranks.
    /// </summary>
    public class TLBRankGenerator
    {
        private TLBRankGenerator() { }

        /// <summary>
        /// Compute the TLB Ranks.
        /// </summary>
        public static TLBItemList ApplyTLBRanks()
        {
            //
            // Compute all of the necessary values.
            //
            List<string> symbols = PricingDA.GetSymbols();
            TLBItemList items = new TLBItemList();
            foreach (string s in symbols)
            {
                // NaN marks a value that couldn't be computed; the comparers then sort it ahead of
                // all numbers.
                double earningsYield = double.NaN;   // EBIT/EV
                double LT_ROC = double.NaN;         // EBIT/NetPPE
                double LT_ROIC = double.NaN;        // From cash flow

                Console.WriteLine("Working on " + s);
                BalanceSheet balanceSheet = BalanceSheetDA.GetBalanceSheet(s, BalanceSheet.PeriodType.Annual);
                TimeSeriesCollection tsWorkingCapital = HistoricalDA.GetTimeSeries(s, TimeSeriesElement.ElementType.WorkingCapital);
                TimeSeriesCollection tsROIC = HistoricalDA.GetTimeSeries(s, TimeSeriesElement.ElementType.ROIC);
                Fundamental fundamental = FundamentalDA.GetFundamental(s);

                // Symbols without fundamental data get no TLBItem at all, so they are left out of
                // the ranking rather than ranked last.
                if (fundamental == null)
                    continue;

                TLBItem item = new TLBItem();

                // Yield is only computed when EBIT and enterprise value are both positive numbers;
                // e.g. EBIT 5,555 over EV 44,440 gives 0.125, while a negative EBIT leaves NaN.
                if (!double.IsNaN(fundamental.EBIT) &&
                    !double.IsNaN(fundamental.EnterpriseValue) &&
                    fundamental.EnterpriseValue > 0 && fundamental.EBIT > 0)
                {
                    earningsYield = fundamental.EBIT / fundamental.EnterpriseValue;
                }

                if (!double.IsNaN(fundamental.EBIT) && balanceSheet != null && !double.IsNaN(balanceSheet.NetFixedAssets))
                {
                    LT_ROC = fundamental.EBIT / balanceSheet.NetFixedAssets;
                }

                // Uses the first entry of the ROIC series as HistoricalDA returns it; a null or
                // empty series leaves NaN.
                if (tsROIC != null && tsROIC.Count > 0)
                    LT_ROIC = tsROIC[0].Value;

                item.Symbol = s;
                item.EBIT = fundamental.EBIT;
                item.EarningsYield = earningsYield;
                item.EnterpriseValue = fundamental.EnterpriseValue;
                // NaN times 100 stays NaN, so a missing ROC survives the scaling.
                item.ROC = LT_ROC * 100;
                item.ROIC = LT_ROIC;

                items.Add(item);
            }

            // Ranks are written into the same TLBItem objects that are returned.
            TLBItemList.ApplyTLBRanks(items);

            return items;
        }

        

        /// <summary>
        /// Same ranking as TLBItemList.ApplyTLBRanks, applied in place to Valuation objects, with
        /// ordering set by the Valuations comparers.
        /// </summary>
        public static void ApplyTLBRanks(Valuations valuations)
        {
            Dictionary<string, Valuation> valuationsBySymbol = new Dictionary<string, Valuation>();
            Dictionary<string, int> rankROC = new Dictionary<string, int>();
            Dictionary<string, int> rankROIC = new Dictionary<string, int>();
            Dictionary<string, int> rankEarningsYield = new Dictionary<string, int>();

            foreach (Valuation v in valuations)
            {
                if (!valuationsBySymbol.ContainsKey(v.Symbol))
                    valuationsBySymbol.Add(v.Symbol, v);
            }

            //
            // Create sorted list and ranking of current indexes.
            //
            Valuations valuationsSortedByROIC = new Valuations(valuations);
            valuationsSortedByROIC.Sort(new ValuationsByROIC());
            Valuations valuationsSortedByROC = new Valuations(valuations);
            valuationsSortedByROC.Sort(new ValuationsByROC());
            Valuations valuationsSortedByEarningsYield = new Valuations(valuations);
            valuationsSortedByEarningsYield.Sort(new ValuationsByEarningsYield());

            for (int i = 0; i < valuationsSortedByROIC.Count; i++)
            {
                string sym = valuationsSortedByROIC[i].Symbol;
                if (!rankROIC.ContainsKey(sym))
                    rankROIC.Add(sym, i);
            }

            for (int i = 0; i < valuationsSortedByROC.Count; i++)
            {
                string sym = valuationsSortedByROC[i].Symbol;
                if (!rankROC.ContainsKey(sym))
                    rankROC.Add(sym, i);
            }

            for (int i = 0; i < valuationsSortedByEarningsYield.Count; i++)
            {
                string sym = valuationsSortedByEarningsYield[i].Symbol;
                if (!rankEarningsYield.ContainsKey(sym))
                    rankEarningsYield.Add(sym, i);
            }

            // Create the adjusted ranking of the sorted list combined
            // with the earnings yield ranking.
            // EBIT's ranking + Earnings yield ranking
            for (int i = 0; i < valuations.Count; i++)
            {
                // Every Valuation's symbol is present in each sorted copy, so the dictionary
                // lookups find it; each rank is the sum of two zero-based positions.
                Valuation item = valuations[i];
                item.TLBRankROIC = rankROIC[item.Symbol] + rankEarningsYield[item.Symbol];
                item.TLBRankROC = rankROC[item.Symbol] + rankEarningsYield[item.Symbol];
            }
        }
    }
}
