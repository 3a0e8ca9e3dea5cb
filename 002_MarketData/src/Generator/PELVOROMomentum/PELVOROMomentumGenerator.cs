/*
 * Screens every symbol from PricingDA.GetSymbols and turns the ones that pass into ranked momentum
 * candidates. Each symbol goes through, in order: held and no-trade lists, fundamentals, sector,
 * price, liquidity, beta, MACD, stochastics, recent analyst downgrades, and the outliers and level
 * of its trailing return. The first check it fails is recorded as a CandidateViolation, and the
 * loop moves to the next symbol. Symbols that fail only the MaxPE screen are kept aside and can
 * backfill up to MaxPositions. The result is sorted by IDIndicator or Score, and the two wrapper
 * overloads call the main overload with an empty held list.
 */
using MarketData.DataAccess;
using MarketData.Generator.Momentum;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Security.Policy;
using System.CodeDom;

namespace MarketData.Generator.PELVOROMomentum
{
    /// <summary>
    /// All members are static, and the private constructor prevents instances, so callers use only
    /// the three GenerateMomentum entry points.
    /// </summary>
    public class PELVOROMomentumGenerator
    {
        /// <summary>
        /// The required length of every ranking and signal price window. It is also the base of the
        /// 272-price high/low window and of the look-back used to find the oldest analyst rating
        /// that still counts.
        /// </summary>
        public enum MomentumGeneratorConstants { DayCount = 252 };

        private PELVOROMomentumGenerator() { }

        /// <summary>
        /// Given first, a trade date for retrieving all data and second, a strategy configuration;
        /// identifies candidate securities for the momentum strategy.
        /// NOTE: This overload assumes symbols held is empty.
        /// </summary>
        /// <param name="tradeDate">The date on which candidates will be traded.</param>
        /// <param name="config">A set of parameters controlling this strategy.</param>
        /// <returns>A list of PELVOROMomentumCandidates</returns>
        public static PELVOROMomentumCandidates GenerateMomentum(DateTime tradeDate, PELVOROConfiguration config)
        {
            // With an empty held list, the "already held" screen in the main overload never
            // rejects anything.
            List<String> symbolsHeld = new List<String>();
            // The main overload returns the full ranked list. Take then keeps the best
            // MaxPositions, so 12 ranked candidates with MaxPositions 5 yield the first five.
            return new PELVOROMomentumCandidates(GenerateMomentum(tradeDate, symbolsHeld, config).Take(config.MaxPositions).ToList());
        }

        public static PELVOROMomentumCandidates GenerateMomentumWithFallback(DateTime tradeDate, PELVOROConfiguration config)
        {
            // As in the overload above, no symbol counts as held. Unlike it, this path does not
            // truncate to MaxPositions, so a non-empty result is returned in full.
            List<String> symbolsHeld = new List<String>();

            PELVOROMomentumCandidates momentumCandidates = GenerateMomentum(tradeDate, symbolsHeld, config);
            // Built from the configured quality type. Its ToString is passed to QualityIndicator
            // so the fallback symbols are scored under the same setting.
            PELVOROQualityIndicator qualityIndicator = new PELVOROQualityIndicator(config.QualityIndicatorType);

            // The fallback runs only when screening produced no candidates and
            // UseFallbackCandidate is set. Otherwise the screened result is returned unchanged.
            if ((momentumCandidates == null || momentumCandidates.Count == 0) && config.UseFallbackCandidate)
            {
                // Score the configured fallback candidates and take the highest scoring one

                Momentum.QualityIndicatorCandidate candidate = null;

                // A null or empty best-of list skips the fallback entirely, so the empty screened
                // result is returned.
                if (config.FallbackCandidateBestOf != null && !config.FallbackCandidateBestOf.Equals(""))
                {
                    // FallbackCandidateBestOf is split on commas into the symbols to score, and
                    // config.FallbackCandidate is passed alongside them. A null selection leaves
                    // the empty result in place.
                    candidate = CandidateSelector.SelectBestCandidate(new QualityIndicator(qualityIndicator.ToString()), Utility.ToList(config.FallbackCandidateBestOf, ','), config.FallbackCandidate, tradeDate);
                    if (candidate != null)
                    {
                        // Copies the selector's metrics into a momentum candidate. Velocity and
                        // Volume are not copied.
                        PELVOROMomentumCandidate momentumCandidate = new PELVOROMomentumCandidate();
                        momentumCandidate.Symbol = candidate.Symbol;
                        momentumCandidate.AnalysisDate = tradeDate;
                        momentumCandidate.CumReturn252 = candidate.CumReturn252;
                        momentumCandidate.IDIndicator = candidate.IDIndicator;
                        momentumCandidate.Score = candidate.Score;
                        momentumCandidate.DayCount = candidate.DayCount;
                        momentumCandidate.PE = candidate.PE;
                        momentumCandidate.Beta = candidate.Beta;
                        momentumCandidate.Return1D = candidate.Return1D;

                        // The empty collection is replaced by a new one holding just the selected
                        // fallback.
                        momentumCandidates = new PELVOROMomentumCandidates();
                        momentumCandidates.Add(momentumCandidate);
                    }
                }
            }

            return momentumCandidates;
        }
        /// <summary>
        /// Given first, a knowledge date for retrieving all data, second, a universe of securities,
        /// and third, a list of securities currently held; identifies candidate securities for the momentum strategy.
        /// </summary>
        /// <param name="tradeDate">Trade date.</param>
        /// <param name="symbolsHeld">List of symbols currently held.</param>
        /// <param name="config">A set of parameters controling this strategy.</param>
        /// <returns>The ranked momentum candidates.</returns>
        public static PELVOROMomentumCandidates GenerateMomentum(DateTime tradeDate, List<String> symbolsHeld, PELVOROConfiguration config)
        {
            DateGenerator dateGenerator = new DateGenerator();

            // The universe is every symbol PricingDA returns. Each symbol either becomes a
            // candidate, becomes a high-PE candidate, or records exactly one violation.
            List<String> symbols = PricingDA.GetSymbols();
            PELVOROMomentumCandidates momentumCandidates = new PELVOROMomentumCandidates();
            PELVOROMomentumCandidates momentumCandidatesHighPE = new PELVOROMomentumCandidates();
            // The month end that GetPrevMonthEnd gives for tradeDate with an offset of 2. The
            // ranking window and the analyst rating cut-off are anchored here rather than on
            // tradeDate.
            DateTime monthEnd = dateGenerator.GetPrevMonthEnd(tradeDate, 2);
            List<String> noTradeSymbols = Utility.ToList(config.NoTradeSymbols, ',');
            // Unlike noTradeSymbols, this comma-separated list is compared against a company's
            // sector, not its symbol.
            List<String> noTradeFinancialSymbols = Utility.ToList(config.NoTradeFinancialSymbols, ',');
            // Every rejection, including high-PE set-asides, is added here. Its Count feeds the
            // summary totals logged after the loop.
            CandidateViolations candidateViolations = new CandidateViolations();

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Generate momentum.. examining candidates"));
            for (int i = 0; i < symbols.Count; i++)
            {
                // Progress is printed at i = 0, 500, 1000…, shown one-based as items 1, 501,
                // 1001….
                if (i % 500 == 0) Console.WriteLine("Processing item {0} of {1}", i + 1, symbols.Count);
                String symbol = symbols[i];
                // Matching uses exact string equality, so a symbol differing only in case is not
                // treated as held.
                if (symbolsHeld.Any(x => x.Equals(symbol)))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate already held."));
                    continue;
                }

                if (noTradeSymbols.Any(x => x.Equals(symbol)))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate in NoTradeSymbol."));
                    continue;
                }

                /*****  M I N I M A L   F U N D A M E N T A L   S C R E E N S  ******/

                Fundamental fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, tradeDate);
                // A symbol without a fundamental record cannot be screened on market cap, EBITDA,
                // revenue or PE, so it is rejected.
                if (fundamental == null )
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate no fundamental."));
                    continue;
                }

                // Written as a negated >= so that a NaN MarketCap also fails, since any comparison
                // with NaN is false.
                if (!(fundamental.MarketCap >= config.MarketCapLowerLimit))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate MarketCapLimit."));
                    continue;
                }

                if (config.UseEBITDAScreen && (Double.IsNaN(fundamental.EBITDA) || fundamental.EBITDA <= 0))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate EBITDA violation."));
                    continue;
                }

                // Zero revenue per share passes this screen; only negative or NaN values fail.
                if (config.UseRevenuePerShareScreen && (Double.IsNaN(fundamental.RevenuePerShare) || fundamental.RevenuePerShare < 0))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate RevenuePerShare violation."));
                    continue;
                }

                // Rejects a zero, negative or NaN PE. The separate MaxPE screen further down
                // handles PEs that are too high.
                if (config.UsePEScreen && (Double.IsNaN(fundamental.PE) || fundamental.PE <= 0))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate PE violation."));
                    continue;
                }

                /**** COMPANY_PROFILE SCREENS ****/
                CompanyProfile companyProfile = CompanyProfileDA.GetCompanyProfile(symbol);
                // A missing profile or a null sector passes; only a sector found in the no-trade
                // list rejects.
                if (companyProfile != null && companyProfile.Sector != null && noTradeFinancialSymbols.Any(x => x.Equals(companyProfile.Sector)))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate Financial Sector violation."));
                    continue;
                }

                /***** SECURITY PRICE SCREENS  *****/
                Price price = Cache.GBPriceCache.GetInstance().GetPrice(symbol, tradeDate);
                if (price == null)
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate missing price on trade date."));
                    continue;
                }

                // An open or a close below 1 on the trade date counts as a penny stock.
                if (price.Close < 1 || price.Open < 1)
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate penny stock violation."));
                    continue;
                }

                Prices prices = null;
                
                // Requires exactly 252 prices ending at tradeDate. For example, a symbol with only
                // 251 available is rejected.
                prices = Cache.GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, (int)MomentumGeneratorConstants.DayCount);
                if (prices == null || !(prices.Count == (int)MomentumGeneratorConstants.DayCount))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate missing price history."));
                    continue;
                }

                // Taken from the trade-date window, not the month-end window used later. It is
                // stored as the candidate's Return1D tie-breaker.
                double v1D = prices.GetReturn1D();
                // More than one day under 10000 volume in the window rejects. A single thin day is
                // tolerated.
                if (prices.Where(xPrice => xPrice.Volume < 10000).Count() > 1)
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Liquidity violation."));
                    continue;
                }

                // A 272-price window gives the high and low of daily opens. These measure where
                // today's open sits in that range.
                Prices pricesR = Cache.GBPriceCache.GetInstance().GetPrices(symbol, tradeDate, (int)MomentumGeneratorConstants.DayCount + 20);
                double priceHigh = pricesR.Select(selectPrice => selectPrice.Open).Cast<Double>().Max();
                double priceLow = pricesR.Select(selectPrice => selectPrice.Open).Cast<Double>().Min();
                double v;
                // v is (open − low) / (high − low); the ×100 and ÷100 cancel. For example, low 10,
                // high 20 and open 15 give (5 × 10) / 100 = 0.5. A flat range sets v to 0 to avoid
                // dividing by zero.
                if (0 == priceHigh - priceLow)
                    v = 0;
                else
                    v = ((price.Open - priceLow) * (100 / (priceHigh - priceLow))) / 100;

                double[] pricesLow = null;
                // Starts from the fundamental beta. When UseBetaGenerator is on, the generated
                // beta replaces it, and a NaN result rejects.
                double beta = fundamental.Beta;
                if (config.UseBetaGenerator)
                {
                    beta = Numerical.BetaGenerator.Beta(symbol, config.UseBetaGeneratorMonths, false);
                    if (Double.IsNaN(beta))
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "No Beta violation."));
                        continue;
                    }
                }

                // High-beta symbols are accepted only while the benchmark trends up. Rejection
                // happens when the least-squares slope of the benchmark's lows over
                // LowSlopeBetaDays is negative. The benchmark series does not depend on the
                // symbol, so every high-beta symbol gets the same outcome on a given run.
                if (config.UseLowSlopeBetaCheck && beta >= config.LowSlopeBetaThreshhold)
                {
                    Prices pricesBenchmark = Cache.GBPriceCache.GetInstance().GetPrices(config.Benchmark, tradeDate, config.LowSlopeBetaDays);
                    pricesLow = Numerics.ToDouble(pricesBenchmark.GetPricesLow());
                    LeastSquaresResult leastSquaresResult = Numerics.LeastSquares(pricesLow);
                    double slope = leastSquaresResult.Slope;
                    if (slope < 0.0)
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "Beta threshhold violation."));
                        continue;
                    }
                }

                // MACD signals come from the trade-date window. Take keeps the first
                // MACDSignalDays in whatever order GenerateSignals returns, since this list is not
                // re-sorted by date.
                if (config.UseMACD)
                {
                    MACDSetup macdSetup = new MACDSetup(config.MACDSetup);
                    MACDSignals macds = MACDGenerator.GenerateMACD(prices, macdSetup);

                    Signals signals = SignalGenerator.GenerateSignals(macds);
                    signals = new Signals(signals.Take(config.MACDSignalDays).ToList());

                    int rawWeakSells = signals.Where(signal => signal.IsWeakSell()).Cast<Signal>().Count();
                    int rawStrongSells = signals.Where(signal => signal.IsStrongSell()).Cast<Signal>().Count();

                    // Weak sells are checked before strong sells here, so a symbol with both is
                    // recorded under the weak-sell reason.
                    if (config.MACDRejectWeakSellSignals && rawWeakSells > 0)
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "MACD Reject Weak Sell violation."));
                        continue;
                    }
                    if (config.MACDRejectStrongSellSignals && rawStrongSells > 0)
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "MACD Reject Strong Sell violation."));
                        continue;
                    }
                }

                if (config.UseStochastics)
                {
                    // The stochastics use fixed parameters 9 and 3. The signals are ordered newest
                    // first, so Take keeps the most recent StochasticsSignalDays signals.
                    Stochastics stochastics = StochasticsGenerator.GenerateStochastics(prices,
                                                                9,
                                                                3);

                    Signals signals = new Signals(SignalGenerator.GenerateSignals(stochastics).OrderByDescending(x => x.SignalDate).ToList());
                    signals = new Signals(signals.Take(config.StochasticsSignalDays).ToList());

                    int rawWeakSells = signals.Where(signal => signal.IsWeakSell()).Cast<Signal>().Count();
                    int rawStrongSells = signals.Where(signal => signal.IsStrongSell()).Cast<Signal>().Count();

                    // The order is reversed from MACD: strong sells are checked first, so a symbol
                    // with both records the strong-sell reason.
                    if (config.StochasticsRejectStrongSells && rawStrongSells > 0)
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "Stochastics Oscillator Reject Strong Sell violation."));
                        continue;
                    }
                    if (config.StochasticsRejectWeakSells && rawWeakSells > 0)
                    {
                        candidateViolations.Add(new CandidateViolation(symbol, "Stochastics Oscillator Reject Weak Sell violation."));
                        continue;
                    }
                }

                /**** FACTORS_SECURITY */
                DateTime minRatingDate = dateGenerator.GenerateHistoricalDate(monthEnd, (int)MomentumGeneratorConstants.DayCount);
                // Ratings dated before minRatingDate (252 days back from monthEnd via
                // GenerateHistoricalDate) are removed from the returned list. Only a recent rating
                // typed exactly "Downgrades" rejects.
                AnalystRatings analystRatings = AnalystRatingsDA.GetAnalystRatingsMaxDateNoZacks(symbol, tradeDate);
                if (analystRatings != null)
                    analystRatings.RemoveAll(x => x.Date < minRatingDate);
                AnalystRating analystRating = null;
                if (analystRatings != null)
                    analystRating = analystRatings.Where(rating => rating.Type.Equals("Downgrades")).Cast<AnalystRating>().FirstOrDefault();

                if (analystRating != null)
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "AnalystRating Downgrade violation within set period."));
                    continue;
                }

                /*****  P R I C I N G   S C R E E N S *****/
                prices = Cache.GBPriceCache.GetInstance().GetPrices(symbol, monthEnd, (int)MomentumGeneratorConstants.DayCount);
                // prices now holds 252 prices ending at monthEnd, and all ranking metrics below
                // use this window. The earlier screens used the window ending at tradeDate.
                if (prices == null || !((int)MomentumGeneratorConstants.DayCount == prices.Count))
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Insufficient pricing, cannot determine rank."));
                    continue;
                }

                // Any single return whose absolute value exceeds 0.5 marks the series as
                // containing outliers.
                float[] returns = prices.GetReturns();
                int cntOutliers = returns.Where(value => Math.Abs(value) > .5f).Cast<float>().Count();
                if (cntOutliers > 0)
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate pricing contains outliers in the returns."));
                    continue;
                }

                // The trailing return must be at least 0.1. For example, 0.08 is rejected and 0.12
                // passes.
                double cumulativeReturn = prices.GetCumulativeReturn();               
                if ( cumulativeReturn < .1 ) 
                {
                    candidateViolations.Add(new CandidateViolation(symbol, "Candidate cumulative returns below threshhold."));
                    continue;
                }

                /*****  T E S T   M O M E N T U M   G E N E R A T O R    *****/

                if (config.UseMaxPEScreen && !Double.IsNaN(fundamental.PE) && fundamental.PE > config.MaxPE)
                {
                    // A PE above MaxPE both records a violation and keeps a fully scored candidate
                    // in the high-PE list. Such a symbol is counted as disqualified yet may still
                    // be backfilled below.
                    candidateViolations.Add(new CandidateViolation(symbol, "PE violation."));
                    PELVOROMomentumCandidate momentumCandidateHighPE = new PELVOROMomentumCandidate();
                    momentumCandidateHighPE.AnalysisDate = tradeDate;
                    momentumCandidateHighPE.Symbol = symbol;
                    momentumCandidateHighPE.CumReturn252 = prices.GetCumulativeReturn();
                    momentumCandidateHighPE.DayCount = (int)MomentumGeneratorConstants.DayCount;
                    momentumCandidateHighPE.IDIndicator = IDIndicator.Calculate(prices);
                    momentumCandidateHighPE.Score = ScoreIndicator.Calculate(prices);
                    momentumCandidateHighPE.PE = fundamental.PE;
                    momentumCandidateHighPE.Beta = beta;
                    momentumCandidateHighPE.Velocity = v;
                    momentumCandidateHighPE.Volume = price.Volume;
                    momentumCandidateHighPE.Return1D = v1D;

                    momentumCandidatesHighPE.Add(momentumCandidateHighPE);
                    continue;
                }

                // CumReturn252, IDIndicator and Score come from the month-end window. Velocity,
                // Volume and Return1D come from tradeDate data.
                PELVOROMomentumCandidate momentumCandidate = new PELVOROMomentumCandidate();
                momentumCandidate.AnalysisDate = tradeDate;
                momentumCandidate.Symbol = symbol;
                momentumCandidate.CumReturn252 = prices.GetCumulativeReturn();
                momentumCandidate.DayCount = (int)MomentumGeneratorConstants.DayCount;
                momentumCandidate.IDIndicator = IDIndicator.Calculate(prices);
                momentumCandidate.Score = ScoreIndicator.Calculate(prices);
                momentumCandidate.PE = fundamental.PE;
                momentumCandidate.Beta = beta;
                momentumCandidate.Velocity = v;
                momentumCandidate.Volume = price.Volume;
                momentumCandidate.Return1D = v1D;

                momentumCandidates.Add(momentumCandidate);
            }

            // Violations are grouped by ReasonCategory and logged with the largest group first.
            if (candidateViolations.Count > 0)
            {

                /***** D I S P L A Y   C A N D I D A T E   V I O L A T I O N S *****/
                MDTrace.WriteLine(LogLevel.DEBUG, "**************** C A N D I D A T E   S U M M A R Y  ************************");

                IEnumerable<Tuple<string, int>> violationGroups =
                  from violationGroup in candidateViolations.GroupBy(x => x.ReasonCategory)
                  orderby violationGroup.Count() descending
                  select Tuple.Create
                  (
                    violationGroup.Key,
                    violationGroup.Count()
                  );

                foreach (Tuple<string, int> group in violationGroups)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Group: {0} Count:{1}", group.Item1, group.Item2));
                }
            }

            // Considered is eligible plus violations. The totals are logged before any high-PE
            // backfill, so Eligible excludes backfilled symbols.
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Considered : {0}", momentumCandidates.Count + candidateViolations.Count)));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Disqualified : {0}", candidateViolations.Count)));
            MDTrace.WriteLine(LogLevel.DEBUG, string.Format(string.Format("Total Eligible : {0}", momentumCandidates.Count)));
            MDTrace.WriteLine(LogLevel.DEBUG, "******************************************************************************************************");


            // Without StrictMaxPE, a shortfall below MaxPositions is filled with the lowest-PE
            // high-PE candidates. For example, MaxPositions 10, 7 eligible and 5 high-PE adds the
            // 3 lowest-PE ones.
            if (!config.StrictMaxPE && momentumCandidates.Count < config.MaxPositions && momentumCandidatesHighPE.Count > 0)
            {
                int addCnt = config.MaxPositions - momentumCandidates.Count;

                momentumCandidatesHighPE = new PELVOROMomentumCandidates(momentumCandidatesHighPE.OrderBy(x => x.PE).Take(addCnt).ToList());
                momentumCandidates.AddRange(momentumCandidatesHighPE);

                if (config.Verbose) MDTrace.WriteLine(LogLevel.DEBUG, string.Format("High PE Candidates,{0}",
                                                                Utility.FromList(momentumCandidatesHighPE.Select(momentumCandidate => momentumCandidate.Symbol).Cast<String>().ToList(), ",")));
            }

            // Backfilled candidates are ranked together with the others here, so they need not end
            // up last.
            PELVOROQualityIndicator qualityIndicator = new PELVOROQualityIndicator(config.QualityIndicatorType);
            // For the IDIndicator type, lower IDIndicator ranks first. Ties go to higher
            // CumReturn252, then higher Return1D, then higher Volume.
            if (qualityIndicator.Quality.Equals(PELVOROQualityIndicator.QualityType.IDIndicator))
            {
                momentumCandidates = new PELVOROMomentumCandidates(momentumCandidates.Cast<PELVOROMomentumCandidate>()
                                        .OrderBy(momentumCandidate => momentumCandidate.IDIndicator)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.CumReturn252)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.Return1D)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.Volume)
                                        .ToList());
            }
            else
            {
                // For every other type, higher Score ranks first, with the same descending
                // tie-breakers.
                momentumCandidates = new PELVOROMomentumCandidates(momentumCandidates.Cast<PELVOROMomentumCandidate>()
                                        .OrderByDescending(momentumCandidate => momentumCandidate.Score)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.CumReturn252)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.Return1D)
                                        .ThenByDescending(momentumCandidate => momentumCandidate.Volume)
                                        .ToList());
            }

            MDTrace.WriteLine(LogLevel.DEBUG, string.Format("MomentumGenertor.GenerateMomentum:{0} candidates", momentumCandidates.Cast<PELVOROMomentumCandidate>().Count()));

            // The full ranked list is returned. Only the two-argument overload truncates it to
            // MaxPositions.
            return momentumCandidates;
        }
    }
}
