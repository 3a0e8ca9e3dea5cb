/*
 * Checks the valuation generators against rows seeded in the market database. Each test stores its
 * own symbols through StoreCompany or StoreDcfCompany, which first clear that symbol's rows so a
 * rerun starts from the same data. It then calls one generator and compares the result with
 * figures worked out by hand from the seeded inputs. The DCF tests also store a yield-curve row
 * dated in 2099, and their finally blocks delete it even when a check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.MarketDataModel;
using MarketData.Utils;
using Xunit;

namespace MarketData.Tests
{
    public class ValuationTests
    {
        /// <summary>
        /// One as-of day shared by the price, the fundamental and the analyst target, so the
        /// generators read all three for the same date.
        /// </summary>
        private static readonly DateTime PriceDate = new DateTime(2024, 6, 3);

        /// <summary>
        /// Passes only when the absolute difference is strictly below the tolerance, so a NaN
        /// result always fails because every comparison with NaN is false.
        /// </summary>
        private static void Near(double expected, double actual, double tolerance = 1e-6)
        {
            Assert.True(Math.Abs(expected - actual) < tolerance, $"expected {expected}, got {actual}");
        }

        private static void Clear(string symbol)
        {
            // Only the table names are concatenated into the SQL, while the symbol goes in as @p0;
            // yield-curve rows and SPY prices are not cleared here, and StoreDcfCompany deletes
            // those itself.
            foreach (string table in new[] { "securitymaster", "prices", "fundamentals", "incomestatement", "cashflowstatement", "balancesheet", "historical", "analystpricetarget", "dividendhistory" })
                TestDb.Market("delete from " + table + " where symbol=@p0", symbol);
        }

        private static void StorePrices(string symbol, params KeyValuePair<DateTime, double>[] closes)
        {
            // Open, high, low, close and adjusted close all get the same value, so whichever price
            // field a generator reads, it sees that number; volume is fixed at 1000.
            Prices prices = new Prices();
            foreach (KeyValuePair<DateTime, double> close in closes)
                prices.Add(new Price { Symbol = symbol, Date = close.Key, Open = close.Value, High = close.Value, Low = close.Value, Close = close.Value, AdjClose = close.Value, Volume = 1000 });
            Assert.True(PricingDA.InsertPrices(prices));
        }

        // Yearly values dated at the ends of lastYear, lastYear - 1, ... (newest first).
        private static void StoreHistory(string symbol, TimeSeriesElement.ElementType type, int lastYear, params double[] newestFirst)
        {
            TimeSeriesCollection series = new TimeSeriesCollection();
            // With lastYear 2023 and values 10, 5, 2.5, this stores 10 at 2023-12-31, 5 at
            // 2022-12-31 and 2.5 at 2021-12-31.
            for (int i = 0; i < newestFirst.Length; i++)
                series.Add(new TimeSeriesElement { Symbol = symbol, AsOf = new DateTime(lastYear - i, 12, 31), Type = type, Value = newestFirst[i] });
            Assert.True(HistoricalDA.InsertTimeSeries(series));
        }

        // What the valuation jobs read for a symbol: company, a price of 40, fundamentals (EPS 2, BVPS 10, 100 shares),
        // annual statements (revenue 1000, cost 600, SGA 200, D&A 50; current assets 800, liabilities 300, PP&E 400),
        // yearly history and an analyst target (high 60, low 30).
        private static void StoreCompany(string symbol, double ebit, double enterpriseValue, double marketCap, double latestRoic)
        {
            // Clearing first keeps rows left by an earlier or failed run from being read together
            // with the new ones.
            Clear(symbol);
            TestDb.Market("insert into securitymaster (symbol,company) values (@p0,@p1)", symbol, "Test Co " + symbol);
            StorePrices(symbol, new KeyValuePair<DateTime, double>(PriceDate, 40));
            // EBIT, enterprise value and market cap come from the arguments, because the ranking
            // tests vary them; every other fundamental is the same for each company.
            Assert.True(FundamentalDA.InsertFundamental(new Fundamental { Symbol = symbol, AsOf = PriceDate, EPS = 2, BookValuePerShare = 10, SharesOutstanding = 100, EBIT = ebit, EnterpriseValue = enterpriseValue, MarketCap = marketCap, PEG = 1.5, TrailingPE = 16, TotalDebt = 400, Revenue = 1000 }));
            DateTime yearEnd = new DateTime(2023, 12, 31);
            Assert.True(IncomeStatementDA.InsertIncomeStatements(new List<IncomeStatement> { new IncomeStatement { Symbol = symbol, AsOf = yearEnd, Period = IncomeStatement.PeriodType.Annual, TotalRevenue = 1000, CostOfRevenue = 600, SGA = 200, InterestExpense = 20 } }));
            Assert.True(CashflowStatementDA.InsertCashflowStatement(new List<CashflowStatement> { new CashflowStatement { Symbol = symbol, AsOf = yearEnd, Period = CashflowStatement.PeriodType.Annual, DepreciationAndAmortization = 50 } }));
            Assert.True(BalanceSheetDA.InsertBalanceSheets(new List<BalanceSheet> { new BalanceSheet { Symbol = symbol, AsOf = yearEnd, Period = BalanceSheet.PeriodType.Annual, TotalCurrentAssets = 800, TotalLiabilities = 300, PropertyPlantAndEquipment = 400, LongTermDebt = 250 } }));
            // BVPS and EPS both double each year (2.5, 5, 10 and 0.5, 1, 2), while ROIC takes the
            // caller's latest value followed by 12 and 10.
            StoreHistory(symbol, TimeSeriesElement.ElementType.BVPS, 2023, 10, 5, 2.5);
            StoreHistory(symbol, TimeSeriesElement.ElementType.EPS, 2023, 2, 1, 0.5);
            StoreHistory(symbol, TimeSeriesElement.ElementType.ROIC, 2023, latestRoic, 12, 10);
            StoreHistory(symbol, TimeSeriesElement.ElementType.Revenue, 2023, 1000, 800);
            StoreHistory(symbol, TimeSeriesElement.ElementType.FreeCashflow, 2023, 110, 100);
            StoreHistory(symbol, TimeSeriesElement.ElementType.OperatingCashflow, 2023, 200, 100);
            StoreHistory(symbol, TimeSeriesElement.ElementType.WorkingCapital, 2023, 500, 300);
            Assert.True(AnalystPriceTargetDA.InsertAnalystPriceTarget(new AnalystPriceTarget { Symbol = symbol, Date = PriceDate, MeanTargetPrice = 45, MedianTargetPrice = 44, HighTargetPrice = 60, LowTargetPrice = 30 }));
        }

        [Fact]
        public void GenerateValuationComputesFromStoredStatements()
        {
            // Traced with EBIT 100 and EV 1000. NCAV per share is (800 - 300) / 100 = 5, ROC is
            // EBIT / PP&E = 0.25, operating earnings are 1000 - 850 = 150, and the acquirer's
            // multiple is 1000 / 150 ≈ 6.67.
            StoreCompany("ZZVA", 100, 1000, 1e9, 15);

            Valuation valuation = ValuationGenerator.GenerateValuation("ZZVA", null, null);

            Near(Math.Sqrt(22.5 * 2 * 10), valuation.FundamentalValue);
            Near((800 - 300) / 100.0, valuation.NetCurrentAssetValuePerShare);
            Near(100 / 400.0, valuation.LatestROC);
            Near(100 / 1000.0, valuation.EarningsYield);
            Near(1000 - (50 + 600 + 200), valuation.OperatingEarnings);
            Near(1000 / 150.0, valuation.AcquirersMultiple);
            Near(15, valuation.LatestROIC);
            // ROIC is stored in percent, so the average (15 + 12 + 10) / 3 ≈ 12.33 is expected as
            // the fraction 0.1233.
            Near((15 + 12 + 10) / 3.0 / 100, valuation.AverageROIC);
            Assert.Equal("Pass", valuation.DebtLoad);
            // PE is the price of 40 over EPS 2, and UpsidePcnt is (high target 60 - 40) / 40.
            Near(20, valuation.PE);
            Near(10, valuation.BVPS);
            Near(0.5, valuation.UpsidePcnt);
            // EPS doubled each year: growth 1.0, so the Graham intrinsic value is 2 x (8.5 + 2 x 100).
            Near(2 * (8.5 + 200), valuation.IntrinsicValue);
            // The company is stored as "Test Co ZZVA" but is expected back in upper case.
            Assert.Equal("TEST CO ZZVA", valuation.Company);
        }

        [Fact]
        public void GenerateValuationWithOverrideUsesTheGivenGrowth()
        {
            StoreCompany("ZZVO", 100, 1000, 1e9, 15);

            // An override of 0.15 is expected to replace both the overall and the four-year
            // average equity growth.
            Valuation valuation = ValuationGenerator.GenerateValuationWithOverride("ZZVO", null, null, 0.15);

            Near(0.15, valuation.AverageEquityGrowth);
            Near(0.15, valuation.AverageEquityGrowth4Y);
            // Growth equal to the 15% required return: today's price is the current estimate, EPS x (2 EPS + trailing PE) / 2 = 20.
            Near(10, valuation.MOS);
            Near(16, valuation.MOS80);
            Assert.False(valuation.Bargain);
        }

        [Fact]
        public void GenerateValuationsRanksTheBatch()
        {
            // All three companies share the same statements, so operating earnings are 150 for
            // each. Earnings yields come out as 0.1, 0.025 and 0.03, ROCs as 0.25, 0.125 and
            // 0.225, and acquirer's multiples as 6.67, 13.33 and 20.
            StoreCompany("ZZVB1", 100, 1000, 1e9, 15);
            StoreCompany("ZZVB2", 50, 2000, 1e9, 8);
            StoreCompany("ZZVB3", 90, 3000, 1e8, 9);

            Valuations valuations = ValuationGenerator.GenerateValuations(new List<string> { "ZZVB1", "ZZVB2", "ZZVB3" });

            Assert.Equal(3, valuations.Count);
            Dictionary<string, Valuation> bySymbol = valuations.ToDictionary(v => v.Symbol);
            // Ranks are positions in ascending order: ROIC 8 < 9 < 15, earnings yield 0.025 < 0.03 < 0.1, ROC 0.125 < 0.225 < 0.25.
            Assert.Equal(new double[] { 4, 0, 2 }, new[] { "ZZVB1", "ZZVB2", "ZZVB3" }.Select(s => bySymbol[s].TLBRankROIC));
            Assert.Equal(new double[] { 4, 0, 2 }, new[] { "ZZVB1", "ZZVB2", "ZZVB3" }.Select(s => bySymbol[s].TLBRankROC));
            // Acquirer's multiples 6.7 < 13.3 < 20 rank descending, the cheapest highest; the third is below the 200M market cap and ranks 0.
            Assert.Equal(new double[] { 2, 1, 0 }, new[] { "ZZVB1", "ZZVB2", "ZZVB3" }.Select(s => bySymbol[s].AMRank));
        }

        [Fact]
        public void ApplyTLBRanksOverStoredSymbolsRanksHigherReturnsHigher()
        {
            StoreCompany("ZZVT1", 100, 1000, 1e9, 15);
            StoreCompany("ZZVT2", 50, 2000, 1e9, 8);

            // ApplyTLBRanks works over every stored symbol, so the results are filtered by prefix;
            // the test asserts only relative order, because other symbols in the database shift
            // the absolute ranks.
            Dictionary<string, TLBItem> items = TLBRankGenerator.ApplyTLBRanks().Where(i => i.Symbol.StartsWith("ZZVT")).ToDictionary(i => i.Symbol);

            // Here ROC is expected in percent (100 / 400 as 25), while the earnings yield stays
            // the fraction 0.1.
            Near(25, items["ZZVT1"].ROC);
            Near(0.1, items["ZZVT1"].EarningsYield);
            Assert.True(items["ZZVT1"].TLBRankROC > items["ZZVT2"].TLBRankROC);
            Assert.True(items["ZZVT1"].TLBRankROIC > items["ZZVT2"].TLBRankROIC);
        }

        [Fact]
        public void AcquirersMultipleRanksHighestMultipleLastAndDropsIncompleteSymbols()
        {
            // With operating earnings of 150, EV 1500 and 750 give multiples of 10 and 5, while
            // ZZVM3 is cleared and has no data at all.
            StoreCompany("ZZVM1", 100, 1500, 1e9, 15);
            StoreCompany("ZZVM2", 100, 750, 1e9, 15);
            Clear("ZZVM3");

            AcquirersMultipleCollection collection = AcquirersMultipeGenerator.ApplyRanks(new List<string> { "ZZVM1", "ZZVM2", "ZZVM3" });

            // Sorted descending with the missing (NaN) multiple first: ZZVM3, ZZVM1 (10), ZZVM2 (5).
            Assert.Equal(new[] { "ZZVM3", "ZZVM1", "ZZVM2" }, collection.Select(i => i.Symbol));
            Assert.Equal(new double[] { 0, 1, 2 }, collection.Select(i => i.Rank));
            // Index 1 is ZZVM1 after the descending sort with NaN first.
            Near(150, collection[1].OperatingEarnings);
            Near(10, collection[1].AcquirersMultiple);
            Assert.True(double.IsNaN(collection[0].AcquirersMultiple));
        }

        // DCF inputs in the first half of 1985: monthly closes where the symbol moves twice as much as SPY (beta 2),
        // fundamentals with debt 400 and market cap 1600, interest expense 20 and a 25% tax rate for 1984, free cash flow
        // growing 10% a year, 3-month yield 5%.
        private static void StoreDcfCompany(string symbol)
        {
            int year = 1985;
            Clear(symbol);
            // Clear covers neither SPY prices nor yield-curve rows, so the 1985 SPY rows and both
            // yield-curve dates are deleted before being reinserted; this also removes the July
            // and August SPY rows that CalculateWACCWeighsEquityAndDebtCosts adds.
            TestDb.Market("delete from prices where symbol='SPY' and date between @p0 and @p1", new DateTime(year, 1, 1), new DateTime(year, 12, 31));
            TestDb.Market("delete from yieldcurve where date in (@p0,@p1)", new DateTime(year, 6, 28), new DateTime(2099, 12, 31));
            // Month to month, SPY moves +10%, -10%, +10%, +10%, -10% while the stock moves +20%,
            // -20%, +20%, +20%, -20%, for example 50 to 60 and 60 to 48.
            double[] spy = { 100, 110, 99, 108.9, 119.79, 107.811 };
            double[] stock = { 50, 60, 48, 57.6, 69.12, 55.296 };
            List<KeyValuePair<DateTime, double>> spyCloses = new List<KeyValuePair<DateTime, double>>(), stockCloses = new List<KeyValuePair<DateTime, double>>();
            // Every weekday from January 2 to June 28 gets its month's close, so both series stay
            // flat within a month and change only at month boundaries.
            for (DateTime date = new DateTime(year, 1, 2); date <= new DateTime(year, 6, 28); date = date.AddDays(1))
            {
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) continue;
                spyCloses.Add(new KeyValuePair<DateTime, double>(date, spy[date.Month - 1]));
                stockCloses.Add(new KeyValuePair<DateTime, double>(date, stock[date.Month - 1]));
            }
            StorePrices("SPY", spyCloses.ToArray());
            StorePrices(symbol, stockCloses.ToArray());
            Assert.True(FundamentalDA.InsertFundamental(new Fundamental { Symbol = symbol, AsOf = new DateTime(year, 6, 3), EPS = 2, BookValuePerShare = 10, SharesOutstanding = 100, TotalDebt = 400, MarketCap = 1600, Revenue = 1000 }));
            Assert.True(IncomeStatementDA.InsertIncomeStatements(new List<IncomeStatement> { new IncomeStatement { Symbol = symbol, AsOf = new DateTime(year - 1, 12, 31), Period = IncomeStatement.PeriodType.Annual, InterestExpense = 20 } }));
            StoreHistory(symbol, TimeSeriesElement.ElementType.TaxRate, year - 1, 25);
            // Free cash flow runs 100, 110, 121 for 1982 to 1984, growing 10% each year, which is
            // the growth the DCF test expects.
            StoreHistory(symbol, TimeSeriesElement.ElementType.FreeCashflow, year - 1, 121, 110, 100);
            YieldCurve yieldCurve = new YieldCurve();
            // Every tenor is 5% on both dates.
            foreach (DateTime date in new[] { new DateTime(year, 6, 28), new DateTime(2099, 12, 31) })
                yieldCurve.Add(new YieldCurveData { Date = date, Mo1 = 5, Mo3 = 5, Mo6 = 5, Yr1 = 5, Yr2 = 5, Yr3 = 5, Yr5 = 5, Yr7 = 5, Yr10 = 5, Yr20 = 5, Yr30 = 5 });
            Assert.True(YieldCurveDA.InsertOrUpdate(yieldCurve));
        }

        // Cost of equity 0.05 + 2 x (0.11 - 0.05) = 0.17; after-tax cost of debt 20 / 400 x 0.75.
        private const double ExpectedWacc = 1600 / 2000.0 * 0.17 + 400 / 2000.0 * (20 / 400.0 * 0.75);

        [Fact]
        public void CalculateWACCWeighsEquityAndDebtCosts()
        {
            // ExpectedWacc works out to 0.8 x 0.17 + 0.2 x 0.0375 = 0.136 + 0.0075 = 0.1435.
            StoreDcfCompany("ZZVW");
            try
            {
                Near(ExpectedWacc, DCFGenerator.CalculateWACC("ZZVW", new DateTime(1985, 6, 28)));
                // NaN is expected for May 31, a date for which StoreDcfCompany stores no
                // yield-curve row.
                Assert.True(double.IsNaN(DCFGenerator.CalculateWACC("ZZVW", new DateTime(1985, 5, 31))));
                // Prices after the as-of date, where the symbol moves against SPY, leave its beta and WACC as they were.
                StorePrices("SPY", new KeyValuePair<DateTime, double>(new DateTime(1985, 7, 1), 118.5921), new KeyValuePair<DateTime, double>(new DateTime(1985, 8, 1), 106.73289));
                // July and August each reverse the direction between the two series: SPY 107.811 x
                // 1.1 = 118.5921 then x 0.9, while the stock 55.296 x 0.9 = 49.7664 then x 1.1.
                StorePrices("ZZVW", new KeyValuePair<DateTime, double>(new DateTime(1985, 7, 1), 49.7664), new KeyValuePair<DateTime, double>(new DateTime(1985, 8, 1), 54.74304));
                Near(ExpectedWacc, DCFGenerator.CalculateWACC("ZZVW", new DateTime(1985, 6, 28)));
            }
            finally { TestDb.Market("delete from yieldcurve where date=@p0", new DateTime(2099, 12, 31)); }
        }

        [Fact]
        public void GenerateDCFValuationDiscountsProjectedCashflowsAtWACC()
        {
            StoreDcfCompany("ZZVD");
            DCFValuation dcf;
            // The finally block removes the 2099 yield-curve row even if the generator throws.
            try { dcf = DCFGenerator.GenerateDCFValuation("ZZVD"); }
            finally { TestDb.Market("delete from yieldcurve where date=@p0", new DateTime(2099, 12, 31)); }

            Assert.True(dcf.Success, dcf.Message);
            Near(ExpectedWacc, dcf.WACC);
            Near(0.1, dcf.FreeCashflowGrowth);
            // Growth runs linearly from the history's 10% in year 1 to 3% in year 10; year 10 adds the terminal value.
            double cashflow = 121, presentValue = 0, growth = dcf.FreeCashflowGrowth;
            for (int year = 1; year <= 10; year++)
            {
                // Traced with WACC 0.1435: year 1 grows at 0.10, year 10 at 0.03, and the terminal
                // year divides by |0.1435 - 0.03| = 0.1135.
                double rate = growth + (0.03 - growth) * (year - 1) / 9;
                cashflow = year < 10 ? cashflow * (1 + rate) : cashflow * (1 + rate) / Math.Abs(ExpectedWacc - rate);
                presentValue += cashflow / Math.Pow(1 + ExpectedWacc, year);
            }
            // Value per share is the summed present value minus debt of 400, divided by 100
            // shares; the looser 1e-4 tolerance allows for the compounded sums.
            Near((presentValue - 400) / 100, dcf.StockPriceValuation, 1e-4);
            Assert.Equal(10, dcf.Cashflows.Count);
            // ToString must produce as many comma-separated fields as the Header has columns.
            Assert.Equal(DCFValuation.Header.Split(',').Length, dcf.ToString().Split(',').Length);
        }

        [Fact]
        public void GrahamNumberAndIntrinsicValues()
        {
            // Traced: sqrt(22.5 x 2 x 10) = sqrt(450) ≈ 21.21, and a negative EPS is expected to
            // give NaN.
            Near(Math.Sqrt(22.5 * 2 * 10), GrahamGenerator.GrahamNumber(2, 10));
            Assert.True(double.IsNaN(GrahamGenerator.GrahamNumber(-2, 10)));
            // Growth 0.1 enters as 10 in the 2g term, giving 2 x (8.5 + 20) = 57; the revised
            // value scales this by 4.4 over the third argument 5.5, which is 0.8, giving 45.6.
            Near(2 * (8.5 + 2 * 10), GrahamGenerator.IntrinsicValue(2, 0.1));
            Near(2 * (8.5 + 2 * 10) * 4.4 / 5.5, GrahamGenerator.IntrinsicValueRevised(2, 0.1, 5.5));
        }

        [Fact]
        public void StickerPriceGrowsEstimateAtHistoricalBookValueGrowth()
        {
            StoreCompany("ZZVS", 100, 1000, 1e9, 15);
            // Replaces StoreCompany's BVPS history of 10, 5, 2.5 with 12.1, 11, 10, which grows
            // 10% each year.
            TestDb.Market("delete from historical where symbol=@p0 and type='bvps'", "ZZVS");
            StoreHistory("ZZVS", TimeSeriesElement.ElementType.BVPS, 2023, 12.1, 11, 10);

            StickerPrice stickerPrice = new StickerPrice("ZZVS");

            Near(0.1, stickerPrice.AverageBVPSGrowth);
            // Current estimate EPS x (2 EPS + trailing PE) / 2 = 20, grown 10 years at 10% and discounted 10 years at 15%.
            double today = 20 * Math.Pow(1 + stickerPrice.AverageBVPSGrowth, 10) / Math.Pow(1.15, 10);
            Near(today, stickerPrice.TodaysPriceForRequiredReturn);
            Near(today * 0.5, stickerPrice.MarginOfSafety);
        }

        [Fact]
        public void DividendYieldAnnualizesAQuarterlyPayer()
        {
            // The dates are based on the current year, so the ex-dates stay within last year and
            // this year whenever the test runs.
            int year = DateTime.Now.Year;
            Clear("ZZVY");
            StorePrices("ZZVY", new KeyValuePair<DateTime, double>(new DateTime(year, 1, 2), 40));
            // Four ex-dates fall last year and two this year, each for a cash amount of 0.25.
            DateTime[] exDates = { new DateTime(year - 1, 2, 10), new DateTime(year - 1, 5, 10), new DateTime(year - 1, 8, 10), new DateTime(year - 1, 11, 10), new DateTime(year, 2, 10), new DateTime(year, 5, 10) };
            foreach (DateTime exDate in exDates)
                TestDb.Market("insert into dividendhistory (symbol,dividend_type,cash_amount,div_ex_date) values (@p0,'Cash',@p1,@p2)", "ZZVY", 0.25, exDate);

            // Four payments last year: the current year's average payment times four over the price.
            Near(0.25 * 4 / 40, DividendHistoryGenerator.GetDividendYield("ZZVY"));
        }
    }
}
