/*
 * Seeds the market tables with synthetic price and fundamental series and checks the model
 * generators against them: the CMMomentum, CMTrend, MMTrend and PELVORO candidate screens, the
 * quality-based candidate selector, the hedge stop logic, and session and slot persistence.
 * ModelGeneratorData writes the rows once per test class through xUnit's class fixture, and every
 * test reads the same data. The shape given to each symbol therefore decides its expected pass,
 * rank or rejection reason. Generator tests run both a whole-universe ranking and a per-symbol
 * GenerateCandidate call whose reason text is matched. The session and position tests build
 * objects in memory and round-trip them through temp files or name-value collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MarketData.DataAccess;
using MarketData.Generator.CMMomentum;
using MarketData.Generator.CMTrend;
using MarketData.Generator.MMTrend;
using MarketData.Generator.Momentum;
using MarketData.Generator.PELVOROMomentum;
using MarketData.MarketDataModel;
using MarketData.Utils;
using Xunit;
using ActivePositions = MarketData.Generator.Momentum.ActivePositions;
using Position = MarketData.Generator.Momentum.Position;
using Positions = MarketData.Generator.Momentum.Positions;
using StopLimit = MarketData.Generator.Model.StopLimit;
using StopLimits = MarketData.Generator.Model.StopLimits;
using QualityIndicatorCandidate = MarketData.Generator.Momentum.QualityIndicatorCandidate;

namespace MarketData.Tests
{
    // Stores, once per run, a universe of ZZMO symbols over 320 business days up to TradeDate: each
    // symbol but the good ones (A, B, ETF E) breaks one screen. SPY (the beta benchmark) is stored
    // only for these dates.
    public class ModelGeneratorData
    {
        /// <summary>
        /// Every stored series ends on this day, and each generator is run as of it.
        /// </summary>
        public static readonly DateTime TradeDate = new DateTime(2041, 6, 14);
        /// <summary>
        /// This is the default number of business days stored per symbol. It exceeds the 252 and
        /// 260 days of history the CMTrend and MMTrend screens are expected to require.
        /// </summary>
        public const int Days = 320;

        public ModelGeneratorData()
        {
            // Builds a smooth exponential trend with a small sine ripple: close factor
            // exp(growth*t + wave*sin(t/5)). For growth 0.004 at t = 319, exp(1.276) ≈ 3.58, so a
            // base of 20 ends near 72. The wave term is what the beta checks compare against SPY's
            // own ripple.
            Func<double, double, Func<int, double>> trend = (growth, wave) => t => Math.Exp(growth * t + wave * Math.Sin(t / 5.0));
            // A's curve is kept as a variable so the variants that break one screen share exactly
            // the same prices.
            Func<int, double> a = trend(0.004, 0.01);
            Store("ZZMOA", "EQUITY", t => 20 * a(t));
            Store("ZZMOB", "EQUITY", t => 20 * trend(0.003, 0.01)(t));
            Store("ZZMOE", "ETF", t => 30 * trend(0.0045, 0.01)(t));
            // This symbol has the same prices as A, but its market cap is a tenth of the default
            // 5e9, so only the lower market-cap limit should reject it.
            Store("ZZMOCAP", "EQUITY", t => 20 * a(t), marketCap: 5e8);
            // A market cap of 0 stops the fundamentals loop in Store before any row is written,
            // which leaves this symbol with no fundamental.
            Store("ZZMONF", "EQUITY", t => 20 * a(t), marketCap: 0);
            // The ripple is 2.5 times A's and in phase with SPY's, which is meant to push the
            // regression beta above MaxBeta 2.0.
            Store("ZZMOHB", "EQUITY", t => 20 * trend(0.005, 0.025)(t));
            // The negative wave moves this ripple opposite to SPY's, so the measured beta is
            // expected to come out at or below zero.
            Store("ZZMONB", "EQUITY", t => 20 * trend(0.004, -0.01)(t));
            // Scaled to a hundredth of A, this ends near 0.72, which puts it under the penny-stock
            // threshold.
            Store("ZZMOPN", "EQUITY", t => 0.2 * a(t));
            // A volume of 5000 is below the MinVolume of 10000 set in the CMTrend and MMTrend
            // params.
            Store("ZZMOLQ", "EQUITY", t => 20 * a(t), volume: 5000);
            // From t = 260 onward, the close is multiplied by 1.6. That gives a single 60% daily
            // return 60 business days before TradeDate.
            Store("ZZMOJP", "EQUITY", t => 20 * a(t) * (t >= Days - 60 ? 1.6 : 1));
            // This series declines by 0.3% a day, so it ends near 50*exp(-0.957) ≈ 19. Its close
            // stays below every moving average, and the same series serves as a falling benchmark
            // in the fallback test.
            Store("ZZMODN", "EQUITY", t => 50 * trend(-0.003, 0.01)(t));
            // Only 100 days are stored. The t is shifted so that t = 99 hits a(319), which makes
            // the last close equal to A's while the history is too short.
            Store("ZZMOSH", "EQUITY", t => 20 * a(t + Days - 100), days: 100);
            // Over the last five days, an extra 5% a day is compounded on top of A. At t = 319
            // that factor is 1.05^5 ≈ 1.28, which overextends the price.
            Store("ZZMOOX", "EQUITY", t => 20 * a(t) * Math.Pow(1.05, Math.Max(0, t - (Days - 6))));
            // EPS falls 3, 2, 1 across the three fundamental dates, so the EPS slope is negative.
            // The default EPS rises 1, 2, 3.
            Store("ZZMOEP", "EQUITY", t => 20 * a(t), eps: new double[] { 3, 2, 1 });
            // A PE of 60 against the default 20 trips the strict max-PE check in the PELVORO
            // screen.
            Store("ZZMOPE", "EQUITY", t => 20 * trend(0.0035, 0.01)(t), pe: 60);
            // This is the steepest and noisiest trend in the set. The selector test relies on it
            // to outscore B by score but not by the ID indicator.
            Store("ZZMOVL", "EQUITY", t => 20 * trend(0.006, 0.05)(t));
            // Flat near 10, a rise above the band middle, three closes at the lower band, then a break below it.
            double[] hedgeTail = { 10.6, 10.6, 10.6, 9.4, 9.4, 9.4, 8.6 };
            // The series holds near 10 with a ripple of ±0.05 until the last seven days. Those
            // days read hedgeTail by offset from t = 313, so TradeDate gets 8.6 and the day before
            // it gets 9.4.
            Store("ZZMOHG", "ETF", t => t < Days - hedgeTail.Length ? 10 + 0.05 * Math.Sin(t) : hedgeTail[t - (Days - hedgeTail.Length)]);
            // SPY passes all = false, so only its rows inside this date range are replaced and any
            // older SPY history is kept.
            StorePrices("SPY", t => 100 * trend(0.001, 0.01)(t), Days, 1000000, false);
            // The row is deleted before the insert so that rerunning the fixture leaves a single
            // yield-curve entry for this date.
            TestDb.Market("delete from yieldcurve where date=@p0", new DateTime(2040, 1, 2));
            TestDb.Market("insert into yieldcurve (date,3mo) values (@p0,@p1)", new DateTime(2040, 1, 2), 1.0);
        }

        /// <summary>
        /// Replaces every row for the symbol. This covers the security master entry, one
        /// fundamental per EPS value (unless marketCap is 0) and the full price series. The
        /// optional arguments default to values that pass every screen, and each caller overrides
        /// the one it means to break.
        /// </summary>
        private static void Store(string symbol, string securityType, Func<int, double> close, double marketCap = 5e9, double pe = 20, long volume = 100000, int days = Days, double[] eps = null)
        {
            TestDb.Market("delete from securitymaster where symbol=@p0", symbol);
            TestDb.Market("insert into securitymaster (symbol,company,security_type,sector) values (@p0,@p1,@p2,@p3)", symbol, symbol + " Inc", securityType, "Technology");
            TestDb.Market("delete from fundamentals where symbol=@p0", symbol);
            // When no EPS is given, a rising EPS series is used, which keeps the EPS slope
            // positive.
            eps = eps ?? new double[] { 1, 2, 3 };
            // The marketCap > 0 condition is how a symbol ends up with no fundamental at all.
            for (int index = 0; marketCap > 0 && index < eps.Length; index++)
            {
                // The fundamentals are dated 300, 200 and 100 days before TradeDate, one for each
                // EPS value. PE 20 and Beta 1.1 are the values the fallback and selector
                // assertions read back.
                Fundamental fundamental = new Fundamental { Symbol = symbol, AsOf = TradeDate.AddDays(-300 + 100 * index), MarketCap = marketCap, PE = pe, EPS = eps[index], EBITDA = 1e8, RevenuePerShare = 5, Beta = 1.1 };
                Assert.True(FundamentalDA.InsertFundamental(fundamental));
            }
            StorePrices(symbol, close, days, volume, true);
        }

        // close(t) gives the close t business days after the first stored day; the last stored day is TradeDate.
        private static void StorePrices(string symbol, Func<int, double> close, int days, long volume, bool all)
        {
            // As the close(t) mapping below shows, the list runs newest first: dates[0] is
            // TradeDate and dates.Last() is the earliest day stored.
            List<DateTime> dates = new DateGenerator().GenerateHistoricalDates(TradeDate, days);
            // With all set, every price row of the symbol is dropped first. Otherwise only the
            // stored range is cleared.
            if (all)
                TestDb.Market("delete from prices where symbol=@p0", symbol);
            else
                TestDb.Market("delete from prices where symbol=@p0 and date between @p1 and @p2", symbol, dates.Last(), TradeDate);
            Prices prices = new Prices();
            for (int index = 0; index < dates.Count; index++)
            {
                // Reversing the index gives dates[0] t = Count - 1, the newest close. For 320
                // days, TradeDate reads close(319) and the oldest day reads close(0).
                double value = close(dates.Count - 1 - index);
                // High and Low sit 0.5% around the close. The hedge stop test depends on Low being
                // 0.995 times the close.
                prices.Add(new Price { Symbol = symbol, Date = dates[index], Open = value, High = value * 1.005, Low = value * 0.995, Close = value, AdjClose = value, Volume = volume });
            }
            Assert.True(PricingDA.InsertPrices(prices));
        }
    }

    /// <summary>
    /// xUnit builds ModelGeneratorData once and shares it with every test of this class, so the
    /// database rows exist before the first test runs.
    /// </summary>
    public class ModelGeneratorTests : IClassFixture<ModelGeneratorData>
    {
        private static readonly DateTime TradeDate = ModelGeneratorData.TradeDate;

        /// <summary>
        /// Other symbols may already be stored in the same database. Keeping only the ZZMO ones, in
        /// the generator's order, lets ranks be compared without them.
        /// </summary>
        private static List<string> Mine(IEnumerable<string> symbols)
        {
            return symbols.Where(symbol => symbol != null && symbol.StartsWith("ZZMO")).ToList();
        }

        private static CMParams CMParams(string benchmark)
        {
            // MaxPositions 1000 keeps the result list from being cut short. The no-trade symbol is
            // never stored, so no stored symbol is excluded unless a test sets its own list.
            return new CMParams { Benchmark = benchmark, BenchmarkMovingAverageDays = 50, BetaMonths = 6, UseMaxBeta = true, MaxBeta = 2.0, MaxPositions = 1000, NoTradeSymbols = "ZZMONOTRADE" };
        }

        [Fact]
        public void CMMomentumRanksTheStoredSymbolsThatPassEveryScreen()
        {
            // The last argument is the list of held symbols, so here nothing counts as already
            // held.
            CMGeneratorResult result = CMMomentumGenerator.GenerateCMCandidates(TradeDate, TradeDate, CMParams("ZZMOE"), new List<string>());

            Assert.True(result.Success);
            Assert.False(result.InFallback);
            List<CMCandidate> mine = result.CMCandidates.Where(candidate => candidate.Symbol.StartsWith("ZZMO")).ToList();
            // Only the four symbols that break no screen should remain. They are sorted here
            // because this assertion checks membership and not rank.
            Assert.Equal(new[] { "ZZMOA", "ZZMOB", "ZZMOEP", "ZZMOPE" }, mine.Select(candidate => candidate.Symbol).OrderBy(symbol => symbol));
            CMCandidate best = mine.First(candidate => candidate.Symbol == "ZZMOA");
            // log closes rise 0.004 a day: exp(0.004)^252 = 2.74, scaled by the fit's R squared.
            Assert.InRange(best.AnnualizedReturn, 2.6, 2.9);
            // Score lies between 90% and 100% of AnnualizedReturn, which means the fit's R squared
            // on this smooth series is at least 0.9.
            Assert.InRange(best.Score, 0.9 * best.AnnualizedReturn, best.AnnualizedReturn);
            // With the same ripple phase as SPY, A's beta is expected to fall between 0.5 and
            // MaxBeta.
            Assert.InRange(best.Beta, 0.5, 2.0);
        }

        [Fact]
        public void CMMomentumRejectsACandidateForEachViolation()
        {
            CMParams cmParams = CMParams("ZZMOE");
            // B is moved onto the no-trade list, and A is passed as held below, so both good
            // symbols get a violation of their own.
            cmParams.NoTradeSymbols = "ZZMOB";
            var expected = new Dictionary<string, string>
            {
                { "ZZMONF", "No fundamental." }, { "ZZMOCAP", "MarketCapLowerLimit constraint violation." }, { "ZZMOA", "Already held." },
                { "ZZMOB", "Candidate in the No-Trade list." }, { "ZZMOE", "Candidate is not an equity." },
                { "ZZMOSH", "Insufficient pricing to generate moving average." }, { "ZZMODN", "Current price is less than moving average." },
                { "ZZMOPN", "Penny stock violation." }, { "ZZMOLQ", "Liquidity check violation." },
                { "ZZMOOX", "OverExtended violation.  The security is price overextended." }, { "ZZMOJP", "Daily return violation.  A daily return exceeded expectations." },
                { "ZZMONB", "Beta is less than or equal to zero." }, { "ZZMOHB", "Beta exceeds maximum allowed." },
            };
            foreach (var pair in expected)
            {
                // Each symbol is evaluated on its own against A as held. The reason is compared
                // exactly, including the double spaces in the two messages that have them.
                CMCandidate candidate = CMCandidateGenerator.GenerateCandidate(pair.Key, TradeDate, TradeDate, cmParams, new List<string> { "ZZMOA" });
                Assert.True(candidate.Violation, pair.Key);
                Assert.Equal(pair.Value, candidate.ReasonCategory);
            }
        }

        [Fact]
        public void CMMomentumFallsBackToTheBestOfListWhenTheBenchmarkIsBelowItsAverage()
        {
            // DN's falling closes sit below their 50-day average, so the benchmark check fails and
            // the generator switches to the fallback list.
            CMParams cmParams = CMParams("ZZMODN");
            cmParams.FallbackCandidateBestOf = "ZZMOA,ZZMOB,ZZMOHB";
            CMGeneratorResult result = CMMomentumGenerator.GenerateCMCandidates(TradeDate, TradeDate, cmParams, new List<string> { "ZZMOA" });
            Assert.True(result.InFallback);
            // A is held and HB's beta is over the limit: B is the best of what is left.
            Assert.Equal(new[] { "ZZMOB" }, result.CMCandidates.Select(candidate => candidate.Symbol));

            // When every listed symbol is rejected, the one with the steepest slope is taken anyway.
            cmParams.FallbackCandidateBestOf = "ZZMONB,ZZMOHB";
            // With both listed symbols rejected and no held list, the test expects exactly one
            // candidate: HB, whose growth of 0.005 is the steepest.
            Assert.Equal("ZZMOHB", CMMomentumGenerator.GenerateFallbackCandidates(TradeDate, TradeDate, cmParams, null).Single().Symbol);
        }

        private static CMTParams CMTParams()
        {
            // The profit-margin check is turned off because the stored fundamentals carry no
            // margin data. MinRSI 50 lets the rising series pass.
            return new CMTParams { MinVolume = 10000, ProfitMarginCheck = false, UseMaxBeta = true, MaxBeta = 2.0, BetaMonths = 6, MinRSI = 50 };
        }

        [Fact]
        public void CMTTrendRanksTheStoredSymbolsByScore()
        {
            // Generate the CMTrend candidates as of TradeDate with nothing held.
            CMTGeneratorResult result = CMTTrendGenerator.GenerateCMTCandidates(TradeDate, CMTParams(), new List<string>());

            Assert.True(result.Success);
            List<CMTCandidate> mine = result.CMTCandidates.Where(candidate => candidate.Symbol.StartsWith("ZZMO")).ToList();
            // OX's late surge gives it the steepest trend; A, PE and B follow their growth rates.
            Assert.Equal(new[] { "ZZMOOX", "ZZMOA", "ZZMOPE", "ZZMOB" }, mine.Select(candidate => candidate.Symbol));
            // OX at index 0 is left out of the comparison. The other three must score strictly in
            // the order of their growth rates: 0.004, 0.0035, then 0.003.
            Assert.True(mine[1].Score > mine[2].Score && mine[2].Score > mine[3].Score);
            // CAP is expected among the violations that are reported back, not silently dropped.
            Assert.Contains(result.CMTCandidatesWithViolation, candidate => candidate.Reason == "MarketCapLowerLimit constraint violation for ZZMOCAP.");
        }

        [Fact]
        public void CMTTrendRejectsACandidateForEachViolation()
        {
            CMTParams cmtParams = CMTParams();
            cmtParams.NoTradeSymbols = "ZZMOB";
            var expected = new Dictionary<string, string>
            {
                { "ZZMONF", "No fundamental for ZZMONF." }, { "ZZMOCAP", "MarketCapLowerLimit constraint violation for ZZMOCAP." },
                { "ZZMOA", "ZZMOA is already held." }, { "ZZMOB", "ZZMOB is in the No-Trade list." },
                { "ZZMOSH", "Insufficient pricing history, 252 days required." }, { "ZZMOLQ", "Insufficient liquidity." },
                { "ZZMODN", "Trend#1 Violation : currentPrice.Close<=dma150Close." }, { "ZZMOPN", "Penny stock violation ZZMOPN" },
                { "ZZMOJP", "Daily return violation for ZZMOJP." }, { "ZZMOEP", "Trend#9 Violation : epsSlope<=0." },
                { "ZZMONB", "Beta for ZZMONB is less than or equal to zero" }, { "ZZMOHB", "Beta for ZZMOHB exceeds maximum allowed." },
            };
            foreach (var pair in expected)
            {
                CMTCandidate candidate = CMTCandidateGenerator.GenerateCandidate(pair.Key, TradeDate, cmtParams, new List<string> { "ZZMOA" });
                Assert.True(candidate.Violation, pair.Key);
                // CMTrend reasons can carry trailing detail, so only the start of each reason is
                // matched.
                Assert.StartsWith(pair.Value, candidate.Reason);
            }
        }

        private static MMParams MMParams()
        {
            // No beta limits are set here, so the high-beta and negative-beta symbols are not in
            // the rejected list below.
            return new MMParams { MinVolume = 10000, ProfitMarginCheck = false, MinRSI = 50 };
        }

        [Fact]
        public void MMTrendRanksTheStoredSymbolsByScore()
        {
            MMGeneratorResult result = MMTrendGenerator.GenerateMMCandidates(TradeDate, MMParams(), new List<string>());

            Assert.True(result.Success);
            List<MMCandidate> mine = result.MMCandidates.Where(candidate => candidate.Symbol.StartsWith("ZZMO")).ToList();
            List<string> symbols = mine.Select(candidate => candidate.Symbol).ToList();
            // The ETF passes without fundamentals; the four rank by their growth rates.
            Assert.Equal(new[] { "ZZMOE", "ZZMOA", "ZZMOPE", "ZZMOB" }, symbols.Where(symbol => new[] { "ZZMOA", "ZZMOB", "ZZMOE", "ZZMOPE" }.Contains(symbol)));
            // A's annualized return matches the CMMomentum figure for the same series, about 2.74.
            Assert.InRange(mine[symbols.IndexOf("ZZMOA")].AnnualizedReturn, 2.6, 2.9);
            // Each of these symbols breaks a screen that MMTrend applies, so none may appear in
            // the ranked list.
            foreach (string rejected in new[] { "ZZMONF", "ZZMOCAP", "ZZMOLQ", "ZZMOSH", "ZZMODN", "ZZMOJP", "ZZMOEP" })
                Assert.DoesNotContain(rejected, symbols);
        }

        [Fact]
        public void MMTrendRejectsACandidateForEachViolation()
        {
            MMParams mmParams = MMParams();
            mmParams.NoTradeSymbols = "ZZMOB";
            // EquityOnly is what turns the ETF E into a rejection. Without it, E ranks first in
            // the test above.
            mmParams.EquityOnly = true;
            var expected = new Dictionary<string, string>
            {
                { "ZZMOA", "Already held violation." }, { "ZZMOB", "No-Trade list violation." }, { "ZZMOE", "Equity only violation" },
                { "ZZMOSH", "Insufficient pricing history, 260 days required." }, { "ZZMOLQ", "Insufficient liquidity." },
                { "ZZMODN", "Trend#1 Violation : currentPrice.Close<=dma150Close." }, { "ZZMONF", "Trend#14 Violation : Missing Fundamental." },
                { "ZZMOCAP", "Trend#14 Violation : Market Cap" }, { "ZZMOEP", "Trend#9 Violation : epsSlope<=0." },
                { "ZZMOJP", "Trend#11 Violation : Daily return violation." },
            };
            foreach (var pair in expected)
            {
                MMCandidate candidate = MMCandidateGenerator.GenerateCandidate(pair.Key, TradeDate, mmParams, new List<string> { "ZZMOA" });
                Assert.True(candidate.Violation, pair.Key);
                Assert.StartsWith(pair.Value, candidate.Reason);
            }
            // Once an only-trade list exists, any symbol missing from it is rejected before the
            // other checks. The overload without a held list is used here.
            mmParams.OnlyTradeSymbols = "ZZMOB";
            Assert.Equal("Only-Trade list violation.", MMCandidateGenerator.GenerateCandidate("ZZMOE", TradeDate, mmParams).Reason);
        }

        [Fact]
        public void CandidateSelectorPicksByTheChosenQuality()
        {
            // ZZMONOPRICE has no stored prices, so it cannot be scored and should never be picked.
            List<string> candidates = new List<string> { "ZZMOB", "ZZMOVL", "ZZMONOPRICE" };
            // B rises every day (ID indicator -100, the lowest); VL's steeper but noisy trend scores higher.
            Assert.Equal("ZZMOB", CandidateSelector.SelectBestCandidateSymbol(new QualityIndicator("IDIndicator"), candidates, "ZZMODEF", TradeDate));
            Assert.Equal("ZZMOVL", CandidateSelector.SelectBestCandidateSymbol(new QualityIndicator("ScoreIndicator"), candidates, "ZZMODEF", TradeDate));
            // When no candidate can be scored, the default symbol passed in is returned instead.
            Assert.Equal("ZZMODEF", CandidateSelector.SelectBestCandidateSymbol(new QualityIndicator("ScoreIndicator"), new List<string> { "ZZMONOPRICE" }, "ZZMODEF", TradeDate));

            QualityIndicatorCandidate best = CandidateSelector.SelectBestCandidate(new QualityIndicator("ScoreIndicator"), candidates, "ZZMODEF", TradeDate);
            Assert.Equal("ZZMOVL", best.Symbol);
            // PE comes from the stored fundamentals, and DayCount shows the score was computed
            // over 252 days.
            Assert.Equal(20, best.PE);
            Assert.Equal(252, best.DayCount);
        }

        private static PELVOROConfiguration PELVOROConfiguration()
        {
            // The beta generator, low-slope beta check, MACD and stochastics are turned off so
            // that only the core screens apply. StrictMaxPE keeps PE out.
            return new PELVOROConfiguration { MaxPositions = 1000, UseBetaGenerator = false, UseLowSlopeBetaCheck = false, UseMACD = false, UseStochastics = false, StrictMaxPE = true, Verbose = false };
        }

        [Fact]
        public void PELVOROMomentumRanksTheStoredSymbolsThatPassEveryScreen()
        {
            List<string> mine = Mine(PELVOROMomentumGenerator.GenerateMomentum(TradeDate, PELVOROConfiguration()).Select(candidate => candidate.Symbol));

            Assert.Contains("ZZMOA", mine);
            Assert.Contains("ZZMOB", mine);
            // Score ranking: A's steeper trend comes before B's.
            Assert.True(mine.IndexOf("ZZMOA") < mine.IndexOf("ZZMOB"));
            // PE is in this list only while StrictMaxPE is on; the lenient run below lets it
            // through.
            foreach (string rejected in new[] { "ZZMONF", "ZZMOCAP", "ZZMOPN", "ZZMOLQ", "ZZMOSH", "ZZMODN", "ZZMOJP", "ZZMOPE" })
                Assert.DoesNotContain(rejected, mine);

            PELVOROConfiguration lenient = PELVOROConfiguration();
            lenient.StrictMaxPE = false;
            // A is put on the no-trade list to show that exclusion applies even when the PE rule
            // is relaxed.
            lenient.NoTradeSymbols = "ZZMOA";
            mine = Mine(PELVOROMomentumGenerator.GenerateMomentum(TradeDate, lenient).Select(candidate => candidate.Symbol));
            Assert.Contains("ZZMOPE", mine);
            Assert.DoesNotContain("ZZMOA", mine);
        }

        [Fact]
        public void PELVOROMomentumFallsBackToTheBestOfListWhenNothingQualifies()
        {
            PELVOROConfiguration configuration = PELVOROConfiguration();
            configuration.FallbackCandidateBestOf = "ZZMOB,ZZMOA";
            // No symbol is priced two weeks after the stored data, so every one fails the screen.
            PELVOROMomentumCandidates candidates = PELVOROMomentumGenerator.GenerateMomentumWithFallback(TradeDate.AddDays(14), configuration);

            PELVOROMomentumCandidate fallback = candidates.Single();
            // A wins even though B is listed first, so the fallback takes the best of the list and
            // not its first entry.
            Assert.Equal("ZZMOA", fallback.Symbol);
            // PE and Beta are copied from A's stored fundamental (20 and 1.1).
            Assert.Equal(20, fallback.PE);
            Assert.Equal(1.1, fallback.Beta);
        }

        [Fact]
        public void HedgeOpensOnALowerBandBreakAndRatchetsItsStop()
        {
            HedgeManager hedgeManager = new HedgeManager { HedgeShortSymbol = "ZZMOHG" };
            // On TradeDate the close of 8.6 breaks below the band after three closes at 9.4, so
            // the open signal fires. One day earlier it does not.
            Assert.True(hedgeManager.IsOpenHedgeIndicator(TradeDate));
            Assert.False(hedgeManager.IsOpenHedgeIndicator(TradeDate.AddDays(-1)));

            // Bought at 8 with R 0.25: the day's low of 8.557 is two whole R above, so the stop rises to 7.5 + 0.5
            // (the large ATR multiplier keeps the volatility floor below it).
            PELVOROPosition position = new PELVOROPosition { Symbol = "ZZMOHG", PurchaseDate = TradeDate.AddDays(-10), PurchasePrice = 8, Shares = 100, InitialStopLimit = 7.5, R = 0.25 };
            PELVOROConfiguration configuration = new PELVOROConfiguration { HedgeATRMultiplier = 100 };
            StopLimit stopLimit = hedgeManager.EvaluateStopPriceHedge(TradeDate, position, configuration);
            Assert.Equal(8.0, stopLimit.NewStop, 6);
            // PreviousStop reports the position's InitialStopLimit because no trailing stop
            // existed yet.
            Assert.Equal(7.5, stopLimit.PreviousStop);
            // The evaluation writes the new stop and the adjustment day back into the position it
            // was given.
            Assert.Equal(8.0, position.TrailingStopLimit, 6);
            Assert.Equal(TradeDate, position.LastStopAdjustment);
            // Again on the same day: within HedgeMinDaysBetweenStopAdjustments of the last raise, so no new stop.
            Assert.Null(hedgeManager.EvaluateStopPriceHedge(TradeDate, position, configuration));
        }

        [Fact]
        public void MomentumSessionIsSavedAndRestoredWithItsSlots()
        {
            ActivePositions activePositions = new ActivePositions();
            // Slot 0 holds A, and slot 1 holds B and a second A lot bought on another day.
            activePositions.Add(0, new Positions { new Position { Symbol = "ZZMOA", PurchaseDate = new DateTime(2041, 5, 3), Exposure = 1000, MarketValue = 1100 } });
            activePositions.Add(1, new Positions { new Position { Symbol = "ZZMOB", PurchaseDate = new DateTime(2041, 6, 3), Exposure = 500, MarketValue = 450 },
                                                   new Position { Symbol = "ZZMOA", PurchaseDate = new DateTime(2041, 6, 3), Exposure = 500, MarketValue = 550 } });
            // Exposure is 1000 + 500 + 500 = 2000 and market value is 1100 + 450 + 550 = 2100.
            // That gives a gain of 100, and 100 / 2000 = 0.05.
            Assert.Equal(2000, activePositions.GetExposure());
            Assert.Equal(100, activePositions.GetGainLoss());
            Assert.Equal(0.05, activePositions.GetGainLossPercent(), 10);
            // A sits in two slots but is listed once.
            Assert.Equal(new[] { "ZZMOA", "ZZMOB" }, activePositions.SymbolsHeld());
            // Lookup is by symbol and purchase date, which together tell the lots apart.
            Position found = activePositions.FindPosition("ZZMOB", new DateTime(2041, 6, 3));
            Assert.Equal(450, found.MarketValue);

            MGSessionParams sessionParams = new MGSessionParams
            {
                LastUpdated = new DateTime(2041, 6, 14, 9, 30, 0), TradeDate = TradeDate, StartDate = new DateTime(2041, 1, 4), AnalysisDate = TradeDate, Cycle = 2,
                CashBalance = 1234.5, NonTradeableCash = 10, Configuration = new MGConfiguration { HoldingPeriod = 2, MaxPositions = 2 }, ActivePositions = activePositions,
                AllPositions = new Positions { new Position { Symbol = "ZZMOC", PurchaseDate = new DateTime(2041, 2, 1), Exposure = 300, MarketValue = 330 } },
            };
            // This fixed file in the temp folder is overwritten on each run.
            string path = Path.Combine(Path.GetTempPath(), "zzmomgsession.txt");
            Assert.True(new MGSessionManager().SaveSession(sessionParams, path));

            MGSessionParams restored = MGSessionManager.RestoreSession(path);
            Assert.Equal(sessionParams.LastUpdated, restored.LastUpdated);
            Assert.Equal(2, restored.Cycle);
            Assert.Equal(1234.5, restored.CashBalance);
            Assert.Equal(2, restored.Configuration.HoldingPeriod);
            Assert.Equal(new[] { 0, 1 }, restored.ActivePositions.Keys.OrderBy(key => key));
            // The positions in a slot come back in the order they were saved.
            Assert.Equal(new[] { "ZZMOB", "ZZMOA" }, restored.ActivePositions[1].Select(position => position.Symbol));
            Assert.Equal(2000, restored.ActivePositions.GetExposure());
            Assert.Equal(330, restored.AllPositions.Single().MarketValue);
            // The four combined positions are the three in the slots plus the one in AllPositions.
            Assert.Equal(4, restored.GetCombinedPositions().Count);

            // Removing B's lot (exposure 500) from the original leaves 2000 - 500. The restored
            // copy is a separate object and is not affected.
            Assert.True(activePositions.Remove(found));
            Assert.Equal(1500, activePositions.GetExposure());
        }

        [Fact]
        public void CMTSessionIsSavedAndRestored()
        {
            CMTSessionParams sessionParams = new CMTSessionParams
            {
                LastUpdated = new DateTime(2041, 6, 14, 9, 30, 0), TradeDate = TradeDate, StartDate = new DateTime(2041, 1, 4), AnalysisDate = TradeDate,
                CashBalance = 2500, NonTradeableCash = 5, CMTParams = new CMTParams { MinRSI = 55, NoTradeSymbols = "ZZMOX,ZZMOY" },
                PricingExceptions = new CMTPricingExceptions { new CMTPricingException("ZZMOA", 2) },
                ActivePositions = new MarketData.Generator.CMTrend.ActivePositions { new Position { Symbol = "ZZMOA", PurchaseDate = new DateTime(2041, 6, 1), Exposure = 800, MarketValue = 900 } },
                AllPositions = new Positions(),
                Candidates = new CMTCandidates { new CMTCandidate { Symbol = "ZZMOB", AnalysisDate = TradeDate, Score = 2.5, Beta = 1.2, EPSSlope = double.NaN } },
                StopLimits = new StopLimits { new StopLimit("ZZMOA", TradeDate, 9, 9.5, 9.8, 10, 0.01) },
            };
            string path = Path.Combine(Path.GetTempPath(), "zzmocmtsession.txt");
            Assert.True(CMTSessionManager.SaveSession(sessionParams, path));

            CMTSessionParams restored = CMTSessionManager.RestoreSession(path);
            Assert.Equal(2500, restored.CashBalance);
            Assert.Equal(55, restored.CMTParams.MinRSI);
            // The comma-separated NoTradeSymbols string comes back split into a list.
            Assert.Equal(new[] { "ZZMOX", "ZZMOY" }, restored.CMTParams.NoTradeSymbolsList);
            Assert.Equal(2, restored.PricingExceptions.Single().ExceptionCount);
            Assert.Equal(900, restored.ActivePositions.Single().MarketValue);
            // An empty position list must restore as empty rather than as null.
            Assert.Empty(restored.AllPositions);
            Assert.Equal(2.5, restored.Candidates.Single().Score);
            Assert.Equal(9.5, restored.StopLimits.Single().NewStop);
        }

        [Fact]
        public void PELVOROSlotsKeepTheirPositionsAndTotals()
        {
            PELVOROActivePositions activePositions = new PELVOROActivePositions();
            // A: exposure 10*50 = 500 and value 12*50 = 600. B: exposure 20*10 = 200 and value
            // 15*10 = 150.
            PELVOROPosition a = new PELVOROPosition { Symbol = "ZZMOA", PurchaseDate = new DateTime(2041, 5, 3), PurchasePrice = 10, CurrentPrice = 12, Shares = 50 };
            PELVOROPosition b = new PELVOROPosition { Symbol = "ZZMOB", PurchaseDate = new DateTime(2041, 6, 3), PurchasePrice = 20, CurrentPrice = 15, Shares = 10, R = 2, TrailingStopLimit = 18 };
            activePositions.Add(0, new PELVOROPositions(a));
            // Slot 1 is skipped, so the highest slot number (2) is not the same as the slot count.
            activePositions.Add(2, new PELVOROPositions(b));

            Assert.Equal(2, activePositions.GetMaxSlotNumber());
            // Exposure is 500 + 200 = 700, market value is 600 + 150 = 750, and the gain is 50. B
            // alone loses (15 - 20) / 20 = -0.25.
            Assert.Equal(700, activePositions.GetExposure());
            Assert.Equal(750, activePositions.GetMarketValue());
            Assert.Equal(50, activePositions.GetGainLoss());
            Assert.Equal(-0.25, b.GainLossPcnt);

            PELVOROActivePositions restored = new PELVOROActivePositions();
            // Each slot flattens into one name-value collection per position, and
            // AddFromNVPCollection places each one back under its own slot number.
            foreach (NVPCollections slot in activePositions.ToNVPCollections())
                foreach (NVPCollection nvpCollection in slot)
                    restored.AddFromNVPCollection(nvpCollection);
            Assert.Equal(new[] { 0, 2 }, restored.Keys.OrderBy(key => key));
            // R and the trailing stop survive the round trip along with the slot numbers.
            Assert.Equal(18, restored.FindPosition("ZZMOB", new DateTime(2041, 6, 3)).TrailingStopLimit);

            Assert.True(activePositions.Remove(a));
            // With A removed from slot 0, only B remains held.
            Assert.Equal(new[] { "ZZMOB" }, activePositions.SymbolsHeld());
        }
    }
}
