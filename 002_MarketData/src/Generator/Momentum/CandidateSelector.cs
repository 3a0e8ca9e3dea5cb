/*
 * Picks the best of several candidate symbols by scoring up to DAY_COUNT days of prices that end
 * at the analysis date. Both methods load prices for each symbol through PricingDA and skip
 * symbols that have none. They compute IDIndicator and ScoreIndicator values, then sort ascending
 * by IDIndicator when the quality type is IDIndicator and descending by Score otherwise, and take
 * the first entry. SelectBestCandidateSymbol returns only a symbol and falls back to the default
 * one. SelectBestCandidate returns a fuller record with return, PE and beta figures. Exceptions
 * are traced and swallowed rather than thrown to the caller.
 */
using MarketData.DataAccess;
using MarketData.Generator.PELVOROMomentum;
using MarketData.MarketDataModel;
using MarketData.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Generator.Momentum
{
    public class CandidateSelector
    {
        /// <summary>
        /// Number of days of prices requested for each candidate; SelectBestCandidate also copies
        /// it into DayCount.
        /// </summary>
        static int DAY_COUNT = 252;
        /// <summary>
        /// Private constructor, so the class is used only through its static methods.
        /// </summary>
        private CandidateSelector() 
        {
        }

        public static string SelectBestCandidateSymbol(QualityIndicator qualityIndicator, List<string> candidates, string defaultCandidate, DateTime analysisDate)
        {
            string symbol = defaultCandidate;
            try
            {
                // A missing or empty candidate list, an epoch analysis date or a null default
                // returns the default at once, with no price lookups.
                if (candidates == null || candidates.Count == 0 || Utility.IsEpoch(analysisDate) || defaultCandidate == null)
                    return symbol;

                List<QualityIndicatorCandidate> qualityIndicatorCandidates = new List<QualityIndicatorCandidate>();
                foreach (string candidateSymbol in candidates)
                {
                    Prices prices = PricingDA.GetPrices(candidateSymbol, analysisDate, DAY_COUNT);
                    // Symbols without price history are left out of the ranking rather than scored
                    // as zero.
                    if (prices == null || prices.Count == 0)
                        continue;
                    QualityIndicatorCandidate qualityIndicatorCandidate = new QualityIndicatorCandidate();
                    qualityIndicatorCandidate.Symbol = candidateSymbol;
                    qualityIndicatorCandidate.IDIndicator = IDIndicator.Calculate(prices);
                    qualityIndicatorCandidate.Score = ScoreIndicator.Calculate(prices);
                    qualityIndicatorCandidates.Add(qualityIndicatorCandidate);
                }

                // If every symbol was skipped, the default symbol is returned.
                if (qualityIndicatorCandidates.Count == 0)
                    return symbol;
                // A lower IDIndicator ranks first, so IDs of -30 and 10 pick the -30 symbol.
                // Otherwise a higher Score ranks first, so scores of 5 and 8 pick the 8 symbol.
                if (qualityIndicator.Quality.Equals(QualityIndicator.QualityType.IDIndicator))
                {
                    qualityIndicatorCandidates = qualityIndicatorCandidates.Cast<QualityIndicatorCandidate>().OrderBy(qualityIndicatorCandidate => qualityIndicatorCandidate.IDIndicator).ToList();
                }
                else
                {
                    qualityIndicatorCandidates = qualityIndicatorCandidates.Cast<QualityIndicatorCandidate>().OrderByDescending(qualityIndicatorCandidate => qualityIndicatorCandidate.Score).ToList();
                }
                // The list is non-empty here, so FirstOrDefault returns an element. Because
                // OrderBy is stable, ties keep the input order of the candidates.
                symbol = qualityIndicatorCandidates.Take(1).FirstOrDefault().Symbol;
            }
            catch (Exception ex1){
                // symbol is assigned only in the last step of the try block, so after an exception
                // the default is returned.
                MDTrace.WriteLine($"{ex1.ToString()}");
            }

            return symbol;
        }

        /// <summary>
        /// Uses the same ranking as SelectBestCandidateSymbol but returns the whole record. It
        /// returns null for invalid input. It returns a blank candidate with a null Symbol when no
        /// symbol has prices or an exception occurs.
        /// </summary>
        public static QualityIndicatorCandidate SelectBestCandidate(QualityIndicator qualityIndicator, List<string> candidates, string defaultCandidate, DateTime analysisDate)
        {
            QualityIndicatorCandidate defaultQualityIndicatorCandidate = new QualityIndicatorCandidate();
            try
            {
                if (candidates == null || candidates.Count == 0 || Utility.IsEpoch(analysisDate) || defaultCandidate == null)
                    return null;
                List<QualityIndicatorCandidate> qualityIndicatorCandidates = new List<QualityIndicatorCandidate>();
                foreach (string candidateSymbol in candidates)
                {
                    Prices prices            = PricingDA.GetPrices(candidateSymbol, analysisDate, DAY_COUNT);
                    Fundamental fundamental  = FundamentalDA.GetFundamentalMaxDate(candidateSymbol, analysisDate);
                    if (prices == null || prices.Count == 0)
                        continue;
                    QualityIndicatorCandidate qualityIndicatorCandidate = new QualityIndicatorCandidate();
                    qualityIndicatorCandidate.Symbol = candidateSymbol;
                    qualityIndicatorCandidate.IDIndicator = IDIndicator.Calculate(prices);
                    qualityIndicatorCandidate.Score = ScoreIndicator.Calculate(prices);
                    qualityIndicatorCandidate.CumReturn252 = prices.GetCumulativeReturn();
                    qualityIndicatorCandidate.DayCount = DAY_COUNT;
                    qualityIndicatorCandidate.Return1D = prices.GetReturn1D();
                    // Without a fundamental record, PE and Beta stay at their default of 0.
                    if (fundamental != null) 
                    {
                        qualityIndicatorCandidate.PE = fundamental.PE;
                        qualityIndicatorCandidate.Beta = fundamental.Beta;
                    }    
                    qualityIndicatorCandidates.Add(qualityIndicatorCandidate);
                }

                // In this case the caller gets a blank candidate, not null, which differs from the
                // invalid-input path.
                if (qualityIndicatorCandidates.Count == 0)
                    return defaultQualityIndicatorCandidate;
                if (qualityIndicator.Quality.Equals(QualityIndicator.QualityType.IDIndicator))
                {
                    qualityIndicatorCandidates = qualityIndicatorCandidates.Cast<QualityIndicatorCandidate>().OrderBy(qualityIndicatorCandidate => qualityIndicatorCandidate.IDIndicator).ToList();
                }
                else
                {
                    qualityIndicatorCandidates = qualityIndicatorCandidates.Cast<QualityIndicatorCandidate>().OrderByDescending(qualityIndicatorCandidate => qualityIndicatorCandidate.Score).ToList();
                }
                // The list is non-empty here, so a real candidate is returned.
                return qualityIndicatorCandidates.Take(1).FirstOrDefault();
            }
            catch (Exception ex1)
            {
                MDTrace.WriteLine($"{ex1.ToString()}");
            }
            return defaultQualityIndicatorCandidate;
        }
    }
}
