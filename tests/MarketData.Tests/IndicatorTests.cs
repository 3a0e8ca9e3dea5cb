/*
 * Checks indicator generators against values worked by hand from synthetic price series. Series
 * builds newest-first Prices on business days from closes given oldest first. Store replaces a
 * symbol's stored rows with them. Generators then either read those rows by symbol and date or
 * take Prices built in memory. Mean, Near and Alternating supply the expected figures and a 1e-3
 * default tolerance. Some tests also write yield curve, lexicon or month-start rows, and the
 * sentiment test resets a process-wide instance through reflection so the fresh rows are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MarketData.Cache;
using MarketData.CSVHelper;
using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.Generator.Indicators;
using MarketData.Generator.MovingAverage;
using MarketData.Helper;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using Xunit;

namespace MarketData.Tests
{
    public class IndicatorTests
    {
        // Prices newest first on the business days up to last; closes are given oldest first, High/Low at close +/- 0.5.
        private static Prices Series(string symbol, DateTime last, IList<double> closes)
        {
            // dates[0] is last and later entries step back in time, so index i pairs with the i-th
            // newest close, closes[Count − 1 − i]; for closes {10, 11, 12}, prices[0] gets 12.
            List<DateTime> dates = new DateGenerator().GenerateHistoricalDates(last, closes.Count);
            Prices prices = new Prices();
            for (int i = 0; i < closes.Count; i++)
            {
                double close = closes[closes.Count - 1 - i];
                // High and Low sit 0.5 either side of each close; the stochastic and band-break
                // expectations depend on that spread.
                prices.Add(new Price { Symbol = symbol, Date = dates[i], Open = close, High = close + 0.5, Low = close - 0.5, Close = close, AdjClose = close, Volume = 1000 });
            }
            return prices;
        }

        private static Prices Store(Prices prices)
        {
            // Deleting first leaves only this series stored for the symbol.
            TestDb.Market("delete from prices where symbol=@p0", prices[0].Symbol);
            Assert.True(PricingDA.InsertPrices(prices));
            return prices;
        }

        // Mean of the newest count closes (closes oldest first).
        private static double Mean(IList<double> closes, int count)
        {
            // The list is oldest first, so skipping all but the last count entries keeps the
            // newest; Mean({1, 2, 3, 4}, 2) = 3.5.
            return closes.Skip(closes.Count - count).Average();
        }

        private static void Near(double expected, double actual, double tolerance = 1e-3)
        {
            // The check is on absolute difference, and a failure shows both values.
            Assert.True(Math.Abs(expected - actual) < tolerance, $"expected {expected}, got {actual}");
        }

        private static DateTime LastBusinessDay()
        {
            // GenerateMACD and GenerateMovingAverages take no end date, and their tests expect
            // ThruDate on this day, so those series end on the business day before now.
            return new DateGenerator().GetPrevBusinessDay(DateTime.Now);
        }

        // 60 closes alternating 100/102, then a last close given by the caller.
        private static double[] Alternating(double lastClose)
        {
            // For Alternating(110), the newest 20 closes are ten 102s, nine 100s and the final
            // 110.
            return Enumerable.Range(0, 60).Select(i => i % 2 == 0 ? 100.0 : 102.0).Concat(new[] { lastClose }).ToArray();
        }

        [Fact]
        public void MacdOfStoredPricesIsFastAverageLessSlowAverage()
        {
            DateTime last = LastBusinessDay();
            double[] closes = Enumerable.Range(0, 60).Select(i => 100 + i % 7 + i * 0.3).ToArray();
            Store(Series("ZZIMACD", last, closes));

            // 120 is asked for but only 60 closes exist; 35 is one value per day that has a full
            // 26-close window.
            MACDFastSlowSignals macd = MACDGenerator.GenerateMACD("ZZIMACD", 120);

            Assert.Equal(60 - 26 + 1, macd.Count);
            Assert.Equal(last, macd.ThruDate);
            Assert.Equal(last, macd[0].Date);
            // The expected lines are differences of simple means: 12 less 26 closes for MACDSlow,
            // and 8 less 17 for MACDFast.
            Near(Mean(closes, 12) - Mean(closes, 26), macd[0].MACDSlow);
            Near(Mean(closes, 8) - Mean(closes, 17), macd[0].MACDFast);
        }

        [Fact]
        public void MacdCrossingItsSignalLineGivesStrongSignals()
        {
            MACDSignals macds = new MACDSignals();
            // Histogram signs run −1.0, +0.3, −0.2 from day 1 to day 3, so MACD crosses its signal
            // upward between days 1 and 2 and downward between days 2 and 3.
            foreach (var (macd, signal, day) in new[] { (0.3, 0.5, 3), (-0.2, -0.5, 2), (-1.0, 0.0, 1) })
                macds.Add(new MACDSignal { Symbol = "ZZIX", Date = new DateTime(2024, 1, day), MACD = macd, Signal = signal, Histogram = macd - signal });

            Signals signals = SignalGenerator.GenerateSignals(macds);

            Assert.Equal(new[] { "SS", "SB", "WS" }, signals.Select(s => s.SignalIndicatorString));
        }

        [Fact]
        public void MovingAveragesOfStoredPrices()
        {
            DateTime last = LastBusinessDay();
            double[] closes = Enumerable.Range(0, 30).Select(i => 50 + i * 0.5 + i % 3).ToArray();
            Store(Series("ZZIMA", last, closes));

            // MA55 needs more than the 30 stored closes, so it is NaN while MA5 and MA21 are full.
            MovingAverages averages = MovingAverageGenerator.GenerateMovingAverages("ZZIMA", 30);

            Assert.Equal(30, averages.Count);
            Assert.Equal(last, averages.ThruDate);
            Near(Mean(closes, 21), averages[0].MA21);
            Near(Mean(closes, 5), averages[0].MA5);
            Assert.True(double.IsNaN(averages[0].MA55));
        }

        [Fact]
        public void ExponentialCrossoverFlagsTheJumpOfTheFastAverage()
        {
            DateTime last = new DateTime(2023, 3, 31);
            // Forty closes with a single 200 spike nine business days before last, which makes it
            // prices[9] in the newest-first list.
            double[] closes = Enumerable.Repeat(100.0, 30).Concat(new[] { 200.0 }).Concat(Enumerable.Repeat(100.0, 9)).ToArray();
            Prices prices = Store(Series("ZZIEMA", last, closes));

            MovingAverageCrossovers crossovers = ExponentialMovingAverageCrossover.GetMovingAverageCrossovers("ZZIEMA", last, 0.05, 3, 6);

            // Newest first: the fast average falls more than 5% twice after it drops below the slow one, which it crossed up on the spike.
            Assert.Equal(new[] { prices[3].Date, prices[6].Date, prices[9].Date }, crossovers.Select(x => x.EventDate));
            Assert.Equal(new[] { "DownCross", "DownCross", "UpCross" }, crossovers.Select(x => x.CrossOverDirection.ToString()));
            Assert.True(crossovers[2].ChangePercent > 5);
        }

        [Fact]
        public void ExponentialMovingAverageStartsAtTheOldestSimpleAverage()
        {
            double[] closes = { 100, 104, 101, 107, 105, 112, 110, 115 };
            Prices prices = Series("ZZIEMA", new DateTime(2023, 3, 31), closes);

            // Eight closes and a 3-day period give 8 − 3 + 1 = 6 averages.
            DMAPrices ema = MovingAverageGenerator.GenerateExponentialMovingAverage(prices, 3);

            // Seeded with the 3-day average of the oldest closes, then EMA = prev + k*(close - prev) toward the newest, k = 2/(3+1).
            double expected = closes.Take(3).Average();
            // With k = 0.5 the seed 101.667 moves to 104.333, 104.667, 108.333 and 109.167, then
            // to 112.083 on the newest day. That is away from the simple mean of 112.333 checked
            // below.
            for (int i = 3; i < closes.Length; i++) expected += 0.5 * (closes[i] - expected);
            Assert.Equal(6, ema.Count);
            Assert.Equal(prices[0].Date, ema[0].Date);
            Near(expected, ema[0].AVGPrice);
            Assert.NotEqual(Mean(closes, 3), ema[0].AVGPrice, 6);
        }

        [Fact]
        public void MovingAverageCrossoverSignals()
        {
            DMAPrices shortMA = new DMAPrices();
            DMAPrices longMA = new DMAPrices();
            // The short average moves from 9, below the flat 10, to 11 and then 12 above it.
            foreach (var (day, average) in new[] { (3, 12.0), (2, 11.0), (1, 9.0) })
            {
                shortMA.Add(new DMAPrice { Symbol = "ZZIX", Date = new DateTime(2024, 1, day), AVGPrice = average });
                longMA.Add(new DMAPrice { Symbol = "ZZIX", Date = new DateTime(2024, 1, day), AVGPrice = 10 });
            }

            Signals signals = SignalGenerator.GenerateSignals(shortMA, longMA);

            Assert.Equal(new[] { "SS", "SB", "WB" }, signals.Select(s => s.SignalIndicatorString));
        }

        [Fact]
        public void StochasticSignalsFollowTheBandOfK()
        {
            // Newest first: %K rises from 30 to 50.5 with %K above %D on both days.
            Stochastics stochastics = new Stochastics();
            foreach (var (day, pk, pd) in new[] { (3, 50.5, 40.0), (2, 30.0, 25.0) })
                stochastics.Add(new StochasticElement { Symbol = "ZZISTS", Date = new DateTime(2024, 1, day), PK = pk, PD = pd });

            Signals signals = SignalGenerator.GenerateSignals(stochastics);

            Assert.Equal(new[] { "SB", "WB" }, signals.Select(s => s.SignalIndicatorString));
            Assert.Equal(new DateTime(2024, 1, 3), signals[1].SignalDate);
        }

        [Fact]
        public void StochasticsOfPricesPassedIn()
        {
            double[] closes = { 10, 12, 11, 14, 13, 15, 12, 16 };
            Prices prices = Series("ZZIST", new DateTime(2023, 6, 30), closes);

            Stochastics stochastics = StochasticsGenerator.GenerateStochastics(prices, 3, 2);

            Assert.Equal(4, stochastics.Count);
            // Newest: close 16, lows 15.5/11.5/14.5, highs 16.5/12.5/15.5; the day before: close 12, range 12.5..15.5.
            Near(100 * (16 - 11.5) / (16.5 - 11.5), stochastics[0].PK);
            // %D here is the sum of the two newest numerators over the sum of their ranges, not
            // the mean of the two %K values.
            Near(100 * ((16 - 11.5) + (12 - 11.5)) / ((16.5 - 11.5) + (15.5 - 11.5)), stochastics[0].PD);
        }

        [Fact]
        public void RsiOfStoredPricesUsesAverageGainOverAverageLoss()
        {
            DateTime date = new DateTime(2023, 6, 30);
            // 14 changes: seven gains of 2 and seven losses of 1, so RS = 2.
            List<double> closes = new List<double> { 100 };
            // Closes run 100, 102, 101, 103 … up to 107. Over 14 changes the average gain is 14 /
            // 14 = 1 and the average loss is 7 / 14 = 0.5.
            for (int i = 0; i < 14; i++) closes.Add(closes.Last() + (i % 2 == 0 ? 2 : -1));
            Store(Series("ZZIRSI", date, closes));

            RSICollection rsi = RSIGenerator.GenerateRSI("ZZIRSI", date, 15, 14);

            Assert.Single(rsi);
            Assert.Equal(date, rsi[0].Date);
            // RSI = 100 − 100 / (1 + RS); with RS = 2 that is 66.67.
            Near(100 - 100 / 3.0, rsi[0].RSI);
        }

        [Fact]
        public void RsiStaysWithinZeroAndHundred()
        {
            DateTime date = new DateTime(2023, 6, 30);
            Store(Series("ZZIRSIU", date, Enumerable.Range(0, 20).Select(i => 100.0 + i).ToList()));
            Store(Series("ZZIRSID", date, Enumerable.Range(0, 20).Select(i => 100.0 - i).ToList()));

            RSICollection rising = RSIGenerator.GenerateRSI("ZZIRSIU", date, 20, 14);
            RSICollection falling = RSIGenerator.GenerateRSI("ZZIRSID", date, 20, 14);

            // With a 14-change period, 20 closes give 20 − 14 = 6 values, just as 15 closes above
            // gave one.
            Assert.Equal(6, rising.Count);
            // Only gains pin RSI at 100, and only losses pin it at 0.
            Assert.All(rising, e => Assert.Equal(100, e.RSI));
            Assert.All(falling, e => Assert.Equal(0, e.RSI));
        }

        [Fact]
        public void BollingerBandValuesOnStoredPrices()
        {
            DateTime last = new DateTime(2023, 6, 30);
            double[] closes = Alternating(110);
            Store(Series("ZZIBBV", last, closes));

            // 25 stored prices and a 20-day window leave 6 bands, one per day with a full window.
            BollingerBands bands = BollingerBandGenerator.GenerateBollingerBands(PricingDA.GetPrices("ZZIBBV", last, 25), 20);

            double mean = Mean(closes, 20);
            // This is the sample deviation, dividing by 19. Here the mean is 101.5 and σ = √(95 /
            // 19) = √5 ≈ 2.236, so K ≈ 105.97 and L ≈ 97.03.
            double stdev = Math.Sqrt(closes.Skip(closes.Length - 20).Sum(c => (c - mean) * (c - mean)) / 19);
            Assert.Equal(25 - 20 + 1, bands.Count);
            Assert.Equal(last, bands[0].Date);
            Near(mean, bands[0].SMAN);
            Near(mean + 2 * stdev, bands[0].K);
            Near(mean - 2 * stdev, bands[0].L);
            Near(mean + stdev, bands[0].KL1);
            Near(mean - stdev, bands[0].LP1);
        }

        [Fact]
        public void BandBreaksOfStoredPrices()
        {
            DateTime last = new DateTime(2023, 6, 30);
            Store(Series("ZZIBBU", last, Alternating(110)));
            Store(Series("ZZIBBD", last, Alternating(92)));
            // The day before's window ends on a 102 close: ten 100s and ten 102s, mean 101, σ ≈
            // 1.03. Its upper band is about 103.05, which the high of 102.5 stays under.
            DateTime dayBefore = new DateGenerator().FindPrevBusinessDay(last);

            // The last day's high of 110.5 is above its upper band of about 105.97.
            Assert.True(BandBreakIndicator.IsUpperBandBreakHigh("ZZIBBU", last, 20));
            Assert.False(BandBreakIndicator.IsUpperBandBreakHigh("ZZIBBU", dayBefore, 20));
            // Alternating(92) has mean 100.6 and σ ≈ 2.26, so the lower band is about 96.09 and
            // the close of 92 breaks it. The call returns that day, or Utility.Epoch when there is
            // no break.
            Assert.Equal(last, BandBreakIndicator.IsLowerBandBreakClose("ZZIBBD", last, 20));
            Assert.Equal(Utility.Epoch, BandBreakIndicator.IsLowerBandBreakClose("ZZIBBU", last, 20));
        }

        [Fact]
        public void OverExtendedWhenCloseRunsAboveTheUpperBand()
        {
            DateTime last = new DateTime(2023, 6, 30);
            Store(Series("ZZIOVX", last, Alternating(110)));
            DateTime dayBefore = new DateGenerator().FindPrevBusinessDay(last);

            Assert.True(OverExtendedIndicator.IsOverextended("ZZIOVX", last, 20));
            Assert.False(OverExtendedIndicator.IsOverextended("ZZIOVX", dayBefore, 20));
            // Only the last day closes above its band, so the count is one.
            Assert.Equal(1, OverExtendedIndicator.OverExtendedCount("ZZIOVX", last, 20));
            // One day above the band is not more than a threshold of one.
            Assert.False(OverExtendedIndicator.IsOverextended("ZZIOVX", last, 20, 1));
            // A symbol with no stored prices gives null rather than false.
            Assert.Null(OverExtendedIndicator.IsOverextended("ZZIOVXNONE", last, 20));
        }

        // Newest first: a close above the candle high, p1, candle, bottom, p4, and an older close above the candle high.
        private static Prices SwingSeries(List<DateTime> dates, DMAPricesByDate ma21)
        {
            double[] lows = { 97, 96, 95, 94, 96, 97 };
            double[] closes = { 98, 96.5, 95.5, 94.5, 96.5, 97.5 };
            Prices prices = new Prices();
            // The loop runs from index 5 down to 0, so unlike Series this list is oldest first.
            for (int i = lows.Length - 1; i >= 0; i--)
                prices.Add(new Price { Symbol = "ZZISW", Date = dates[i], Low = lows[i], High = lows[i] + 2, Close = closes[i] });
            // Only dates[1] has a 21-day average, and its 100 is above every close in the series.
            ma21.Add(dates[1], new DMAPrice { Date = dates[1], AVGPrice = 100 });
            return prices;
        }

        [Fact]
        public void SwingTradeBelowTheAverage()
        {
            List<DateTime> dates = new DateGenerator().GenerateHistoricalDates(new DateTime(2023, 6, 30), 6);
            DMAPricesByDate ma21 = new DMAPricesByDate();

            // SwingSeries runs before FindSwingTrades, so ma21 already holds its entry when
            // passed.
            SwingTrades swings = SwingTradeHelper.FindSwingTrades(SwingSeries(dates, ma21), ma21);
            Assert.Single(swings);
            Assert.Equal(SwingTrade.TypeOfSwing.Long, swings[0].SwingType);
            Assert.Equal(dates[2], swings[0].CandleDate);
            // The stop is the candle's low of 95.
            Assert.Equal(95, swings[0].StopPrice);
            // The close after the candle, not the older one; the entry is the next business day.
            Assert.Equal(dates[0], swings[0].CloseDate);
            Assert.Equal(new DateGenerator().FindNextBusinessDay(dates[0]), swings[0].EntryDate);
        }

        [Fact]
        public void BandSwingTradeIsEnteredAfterItsCandle()
        {
            List<DateTime> dates = new DateGenerator().GenerateHistoricalDates(new DateTime(2023, 6, 30), 6);
            DMAPricesByDate ma21 = new DMAPricesByDate();
            // The lower band lies above the lows of the candle and the bottom, below the low of p4.
            BollingerBandElementsByDate bands = new BollingerBandElementsByDate();
            foreach (int i in new[] { 2, 3, 4 }) bands.Add(dates[i], new BollingerBandElement { Date = dates[i], L = 95.5 });

            SwingTrades swings = SwingTradeHelper.FindSwingTrades(SwingSeries(dates, ma21), ma21, bands);
            Assert.Equal(SwingTrade.TypeOfSwing.LongBand, swings[0].SwingType);
            Assert.Equal(dates[2], swings[0].CandleDate);
            // With bands, the close date is dates[1], the day right after the candle, instead of
            // dates[0].
            Assert.Equal(dates[1], swings[0].CloseDate);
            Assert.True(swings[0].EntryDate > swings[0].CandleDate);
        }

        [Fact]
        public void BetaAgainstSpyOfStoredMonthlyPrices()
        {
            DateGenerator dateGenerator = new DateGenerator();
            double[] spy = { 100, 104, 101, 107, 105, 112, 110 };
            double[] doubled = { 50 };
            // Each monthly return of this series is exactly twice SPY's, so its beta against SPY
            // is 2 and SPY's against itself is 1.
            for (int i = 1; i < spy.Length; i++) doubled = doubled.Concat(new[] { doubled[i - 1] * (1 + 2 * (spy[i] / spy[i - 1] - 1)) }).ToArray();
            // Only 1990 SPY rows are removed, so the rest of SPY's history stays.
            TestDb.Market("delete from prices where symbol='SPY' and date between @p0 and @p1", new DateTime(1990, 1, 1), new DateTime(1990, 12, 31));
            Prices prices = new Prices();
            for (int month = 1; month <= spy.Length; month++)
            {
                // Seven month-start dates from January to July 1990 give seven closes and six
                // monthly returns.
                DateTime date = dateGenerator.GetCurrMonthStart(new DateTime(1990, month, 1));
                prices.Add(new Price { Symbol = "SPY", Date = date, Open = spy[month - 1], High = spy[month - 1], Low = spy[month - 1], Close = spy[month - 1] });
                prices.Add(new Price { Symbol = "ZZIBETA", Date = date, Open = doubled[month - 1], High = doubled[month - 1], Low = doubled[month - 1], Close = doubled[month - 1] });
            }
            TestDb.Market("delete from prices where symbol='ZZIBETA'");
            Assert.True(PricingDA.InsertPrices(prices));

            Near(2, BetaGenerator.Beta("ZZIBETA", new DateTime(1990, 8, 15), 6), 1e-9);
            Near(1, BetaGenerator.Beta("SPY", new DateTime(1990, 8, 15), 6), 1e-9);
        }

        [Fact]
        public void SharpeRatioWithStoredRiskFreeRate()
        {
            DateGenerator dateGenerator = new DateGenerator();
            double[] closes = { 100, 103, 101, 106, 108 };
            Prices prices = new Prices();
            for (int month = 1; month <= closes.Length; month++)
                prices.Add(new Price { Symbol = "ZZISHRP", Date = dateGenerator.GetCurrMonthStart(new DateTime(1991, month, 1)), Close = closes[month - 1] });
            TestDb.Market("delete from prices where symbol='ZZISHRP'");
            Assert.True(PricingDA.InsertPrices(prices));
            TestDb.Market("delete from yieldcurve where date=@p0", new DateTime(1991, 4, 30));
            // The three-month yield sits at the end of April, the month before the 15 May 1991
            // date passed below.
            TestDb.Market("insert into yieldcurve (date,3mo) values (@p0,@p1)", new DateTime(1991, 4, 30), 1.2);

            double sharpe = SharpeRatioGenerator.GenerateSharpeRatio("ZZISHRP", new DateTime(1991, 5, 15), 4);

            double[] returns = Enumerable.Range(1, 4).Select(i => closes[i] / closes[i - 1] - 1).ToArray();
            double mean = returns.Average();
            // Four monthly returns, with their sample deviation taken over n − 1 = 3.
            double stdev = Math.Sqrt(returns.Sum(r => (r - mean) * (r - mean)) / 3);
            // The stored 1.2 is an annual rate: 0.012 / 12 a month.
            Near((mean - 0.012 / 12) / stdev, sharpe, 1e-4);
        }

        [Fact]
        public void NumericsFitsSplinesAndTests()
        {
            // 1, 3, 5, 7 lie on a line of slope 2, so the fit equals the input and R² is 1.
            LeastSquaresResultWithR2 fit = LeastSquaresHelper.CalculateLeastSquaresWithR2(new double[] { 1, 3, 5, 7 });
            Assert.Equal(new double[] { 1, 3, 5, 7 }, fit.LeastSquares);
            Near(2, fit.Slope);
            Near(1, fit.RSquared);

            Element[] target = { new Element(1.5, 0) };
            // Catmull-Rom through y = x² at x = 0..3, taken at 1.5 between 1 and 4: 0.5 × (2 + 4 ×
            // 0.5 + 2 × 0.25 + 0 × 0.125) = 2.25.
            Assert.True(CatmullRom.PerformSpline(CatmullRom.CreateSplineSourceElements(new double[] { 0, 1, 2, 3 }, new double[] { 0, 1, 4, 9 }), target));
            Near(2.25, target[0].Row);
            Element[] falling = { new Element(1.5, 0) };
            // The same points listed with x falling give the same value.
            Assert.True(CatmullRom.PerformSpline(CatmullRom.CreateSplineSourceElements(new double[] { 3, 2, 1, 0 }, new double[] { 9, 4, 1, 0 }), falling));
            Near(2.25, falling[0].Row);

            float[] normal = { -1.5f, -1f, -0.6f, -0.3f, 0f, 0.3f, 0.6f, 1f, 1.5f };
            float[] shifted = normal.Select(x => x + 3).ToArray();
            // H is 0 for the sample centred on zero and 1 once every value is shifted by 3.
            Assert.Equal(0, Numerics.KSTest(ref normal).H);
            Assert.Equal(1, Numerics.KSTest(ref shifted).H);

            double[] series = { 0.01, -0.02, 0.03, 0.015 };
            // A series measured against itself has beta 1.
            Near(1, Numerics.Beta(ref series, ref series), 1e-12);
        }

        [Fact]
        public void SentimentOfHeadlinesWithLexiconWords()
        {
            TestDb.Market("delete from lexicon where word in ('zzisoar','zziplunge')");
            // One positive and one negative lowercase word; each headline below holds at most one
            // of them.
            TestDb.Market("insert into lexicon (word,sentiment,part_of_speech) values ('zzisoar','Positive',null),('zziplunge','Negative',null)");
            // The generator loads the lexicon once per process; drop it so the rows above are read.
            typeof(SentimentGenerator).GetField("sentimentGeneratorInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Headlines headlines = new Headlines();
            foreach (string entry in new[] { "Shares zzisoar after results", "Shares zziplunge after results", "Shares after results" })
                headlines.Add(new Headline("ZZISEN", new DateTime(2024, 1, 2), entry));

            HeadlinesSentiment sentiments = SentimentGenerator.GetInstance().ProcessHeadlines(headlines);

            // The headline with no lexicon word comes back Neutral.
            Assert.Equal(new[] { "Positive", "Negative", "Neutral" }, sentiments.Select(s => s.Sentiment));
        }

        [Fact]
        public void CsvFileWithHeaderRowsQuotedCellsAndDuplicates()
        {
            string path = Path.Combine(Path.GetTempPath(), "zzi_indicator_test.csv");
            // Two header rows precede the column row on the third line, and the quoted Name keeps
            // its comma.
            File.WriteAllText(path, "Report,Quarterly\nSource,Test\nSymbol,Name,Price\nAAA,\"Alpha, Inc\",10.5\nBBB,Beta,20\nAAA,\"Alpha, Inc\",11\n");

            CSVFileExt csv = new CSVFileExt2();
            Dictionary<string, string> header = csv.LoadCSVFile(path, 3);

            // Header rows become key/value pairs, upper-cased on both sides.
            Assert.Equal("QUARTERLY", header["REPORT"]);
            Assert.Equal(new[] { "Symbol", "Name", "Price" }, csv.Columns);
            Assert.Equal("Alpha, Inc", csv.GetRowData(0, "Name"));
            csv.RemoveAllDuplicateValues(csv.GetDuplicateValues("Symbol"), "Symbol");
            // Of the two AAA rows, the later one survives after BBB, carrying price 11.
            Assert.Equal(new[] { "BBB", "AAA" }, new[] { csv.GetRowData(0, "Symbol"), csv.GetRowData(1, "Symbol") });
            Assert.Equal("11", csv.GetRowData(1, "Price"));
        }

        [Fact]
        public void PriceCacheServesStoredPricesNewestFirst()
        {
            DateTime last = new DateTime(2023, 6, 30);
            Prices stored = Store(Series("ZZIGBC", last, new double[] { 10, 11, 12, 13, 14 }));

            // Closes 10 to 14 were given oldest first, so the three newest are 14, 13 and 12.
            Prices prices = GBPriceCache.GetInstance().GetPrices("ZZIGBC", last, 3);

            Assert.Equal(stored.Take(3).Select(p => p.Date), prices.Select(p => p.Date));
            Assert.Equal(14, prices[0].Close);
            Assert.Equal(12, GBPriceCache.GetInstance().GetPrice("ZZIGBC", stored[2].Date).Close);
            // 3 July 2023 is the Monday after the last stored day, so there is no price to return.
            Assert.Null(GBPriceCache.GetInstance().GetPrice("ZZIGBC", new DateTime(2023, 7, 3)));
        }

        [Fact]
        public void TermStructureCurveOfAStoredYieldCurveAndRatesBetweenTenors()
        {
            DateTime date = new DateTime(1992, 3, 31);
            TestDb.Market("delete from yieldcurve where date=@p0", date);
            TestDb.Market("insert into yieldcurve (date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr) values (@p0,1,1.5,2,2.5,3,3.25,3.5,3.75,4,4.5,5)", date);

            Generator.TermStructure.TermStructureRatesGenerator generator = new Generator.TermStructure.TermStructureRatesGenerator();
            // The generator holds no curve for a date until Add loads it.
            Assert.Null(generator.GetTermStructureCurve(date));
            generator.Add(date);

            // The 1yr column comes back as text with two decimals.
            Assert.Equal("2.50", generator.GetTermStructureCurve(date).GetTenorValue("1Y"));
            Assert.Equal(2.5, generator.GetRate(date, 360), 6);
            // Rates are looked up by days, with 360 as the one-year point. 540 lies halfway
            // between 1yr at 360 and 2yr at 720, so 2.75 is midway between 2.5 and 3.
            Assert.Equal(2.75, generator.GetRate(date, 540), 6);
            // 14400 lies past 30yr at 10800. Extending the 20yr-to-30yr slope of 0.5 per 3600 days
            // gives 5 + 0.5 = 5.5.
            Assert.Equal(5.5, generator.GetRate(date, 14400), 6);
            // A date never added gives NaN.
            Assert.True(double.IsNaN(generator.GetRate(date.AddDays(1), 360)));
        }
    }
}
