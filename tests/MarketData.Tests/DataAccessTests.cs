/*
 * Round-trip tests for the market and portfolio data-access classes: each test inserts rows,
 * either through a DA method or as raw SQL through TestDb, then reads them back and checks values,
 * ordering and missing-value handling. Each test uses its own symbol, account or key, and first
 * deletes leftover rows for it, so reruns start from a known state. No state is shared between
 * tests beyond the two databases. Inside a test the order matters: delete, then insert, then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using Xunit;

namespace MarketData.Tests
{
    // Round trips (insert, then read back) through the DA classes the valuation jobs reach.
    public class DataAccessTests
    {
        private static void Clear(string table, string symbol)
        {
            TestDb.Market("delete from " + table + " where symbol=@p0", symbol);
        }

        [Fact]
        public void IncomeStatementsComeBackByPeriodAndDate()
        {
            // Two annual rows and one quarterly row are stored. TotalRevenue is set to the year,
            // so each annual row can be told apart by its revenue.
            Clear("incomestatement", "ZZDAI");
            List<IncomeStatement> statements = new List<IncomeStatement>();
            foreach (int year in new[] { 2022, 2023 })
                statements.Add(new IncomeStatement { Symbol = "ZZDAI", AsOf = new DateTime(year, 12, 31), Period = IncomeStatement.PeriodType.Annual, TotalRevenue = year, CostOfRevenue = 600, SGA = 200, EBIT = 150, InterestExpense = 20 });
            statements.Add(new IncomeStatement { Symbol = "ZZDAI", AsOf = new DateTime(2024, 3, 31), Period = IncomeStatement.PeriodType.Quarterly, TotalRevenue = 300 });
            Assert.True(IncomeStatementDA.InsertIncomeStatements(statements));

            // The newer annual row is expected, so its revenue reads back as 2023. The quarterly
            // row must not be picked even though it is the newest row overall.
            IncomeStatement latest = IncomeStatementDA.GetIncomeStatement("ZZDAI", IncomeStatement.PeriodType.Annual);
            Assert.Equal(new DateTime(2023, 12, 31), latest.AsOf);
            Assert.Equal(new[] { 2023.0, 600, 200, 150, 20 }, new[] { latest.TotalRevenue, latest.CostOfRevenue, latest.SGA, latest.EBIT, latest.InterestExpense });
            // NetIncome was never set on the inserted row, and the test expects it to read back as
            // NaN rather than zero.
            Assert.True(double.IsNaN(latest.NetIncome));
            // A cutoff in the middle of the later fiscal year falls before that year's row, so the
            // earlier row (revenue 2022) is the one expected.
            Assert.Equal(2022, IncomeStatementDA.GetIncomeStatementMaxAsOf("ZZDAI", new DateTime(2023, 6, 30), IncomeStatement.PeriodType.Annual).TotalRevenue);
            Assert.Equal(300, IncomeStatementDA.GetIncomeStatement("ZZDAI", IncomeStatement.PeriodType.Quarterly).TotalRevenue);
        }

        [Fact]
        public void BalanceSheetAndCashflowStatementComeBack()
        {
            Clear("balancesheet", "ZZDAB");
            Clear("cashflowstatement", "ZZDAB");
            DateTime asOf = new DateTime(2023, 12, 31);
            Assert.True(BalanceSheetDA.InsertBalanceSheets(new List<BalanceSheet> { new BalanceSheet { Symbol = "ZZDAB", AsOf = asOf, Period = BalanceSheet.PeriodType.Annual, TotalCurrentAssets = 800, TotalLiabilities = 300, PropertyPlantAndEquipment = 400, LongTermDebt = 250, Goodwill = 30, TotalStockHolderEquity = 500 } }));
            Assert.True(CashflowStatementDA.InsertCashflowStatement(new List<CashflowStatement> { new CashflowStatement { Symbol = "ZZDAB", AsOf = asOf, Period = CashflowStatement.PeriodType.Annual, DepreciationAndAmortization = 50, FreeCashflow = 120 } }));

            BalanceSheet balanceSheet = BalanceSheetDA.GetBalanceSheet("ZZDAB", BalanceSheet.PeriodType.Annual);
            Assert.Equal(asOf, balanceSheet.AsOf);
            Assert.Equal(new[] { 800.0, 300, 400, 250 }, new[] { balanceSheet.TotalCurrentAssets, balanceSheet.TotalLiabilities, balanceSheet.PropertyPlantAndEquipment, balanceSheet.LongTermDebt });
            // The expected 500 equals the 800 of current assets less the 300 of total liabilities.
            Assert.Equal(500, balanceSheet.NetCurrentAssetValue);
            // The expected 400 matches the PropertyPlantAndEquipment value stored above.
            Assert.Equal(400, balanceSheet.NetFixedAssets);
            // With no quarterly row stored, the lookup is expected to give null rather than an
            // empty object.
            Assert.Null(BalanceSheetDA.GetBalanceSheet("ZZDAB", BalanceSheet.PeriodType.Quarterly));
            CashflowStatement cashflowStatement = CashflowStatementDA.GetCashflowStatement("ZZDAB", CashflowStatement.PeriodType.Annual);
            Assert.Equal(new[] { 50.0, 120 }, new[] { cashflowStatement.DepreciationAndAmortization, cashflowStatement.FreeCashflow });
            // Goodwill and equity series are tagged as such, not as inventory.
            TimeSeriesElement goodwill = BalanceSheetDA.GetGoodwill("ZZDAB", BalanceSheet.PeriodType.Annual).Single();
            // Single() fails the test if the one stored balance sheet yields more or fewer than
            // one element.
            TimeSeriesElement equity = BalanceSheetDA.GetTotalStockholderEquity("ZZDAB", BalanceSheet.PeriodType.Annual).Single();
            Assert.Equal(new[] { TimeSeriesElement.ElementType.OTHER, TimeSeriesElement.ElementType.OTHER }, new[] { goodwill.Type, equity.Type });
            Assert.Equal(new[] { "Goodwill", "TotalStockholderEquity" }, new[] { goodwill.OtherType, equity.OtherType });
            Assert.Equal(new[] { 30.0, 500 }, new[] { goodwill.Value, equity.Value });
        }

        [Fact]
        public void TimeSeriesComeBackNewestFirstByType()
        {
            // Years are added out of order, 2021, 2023, 2022, with values 1, 3 and 2. This shows
            // that the read order follows the dates, not the insertion order.
            Clear("historical", "ZZDAH");
            TimeSeriesCollection series = new TimeSeriesCollection();
            foreach (int year in new[] { 2021, 2023, 2022 })
                series.Add(new TimeSeriesElement { Symbol = "ZZDAH", AsOf = new DateTime(year, 12, 31), Type = TimeSeriesElement.ElementType.EPS, Value = year - 2020 });
            // A BVPS element on the same date as an EPS element checks that reads filter by type.
            series.Add(new TimeSeriesElement { Symbol = "ZZDAH", AsOf = new DateTime(2023, 12, 31), Type = TimeSeriesElement.ElementType.BVPS, Value = 10 });
            Assert.True(HistoricalDA.InsertTimeSeries(series));
            // Storing a value again replaces it.
            Assert.True(HistoricalDA.InsertTimeSeries(new TimeSeriesCollection { new TimeSeriesElement { Symbol = "ZZDAH", AsOf = new DateTime(2023, 12, 31), Type = TimeSeriesElement.ElementType.EPS, Value = 4 } }));

            // The 2023 EPS value was replaced by 4, so newest first gives 4, 2, 1.
            Assert.Equal(new[] { 4.0, 2, 1 }, HistoricalDA.GetTimeSeries("ZZDAH", TimeSeriesElement.ElementType.EPS).Select(e => e.Value));
            // A cutoff in the middle of 2023 drops the 2023 element and leaves 2 and 1.
            Assert.Equal(new[] { 2.0, 1 }, HistoricalDA.GetTimeSeriesMaxAsOf("ZZDAH", new DateTime(2023, 6, 30), TimeSeriesElement.ElementType.EPS).Select(e => e.Value));
            Assert.Equal(new[] { 10.0 }, HistoricalDA.GetTimeSeries("ZZDAH", TimeSeriesElement.ElementType.BVPS).Select(e => e.Value));
            // A type that was never stored comes back as an empty collection, not null.
            Assert.Empty(HistoricalDA.GetTimeSeries("ZZDAH", TimeSeriesElement.ElementType.ROIC));
        }

        [Fact]
        public void FundamentalsComeBackLatestOnOrBeforeADate()
        {
            Clear("fundamentals", "ZZDAF");
            // Three daily rows are stored: EPS is 1.5 on days 3 and 4 and 2 on day 5, and
            // MarketCap is day × 1e9 (3e9, 4e9, 5e9).
            foreach (int day in new[] { 3, 4, 5 })
                Assert.True(FundamentalDA.InsertFundamental(new Fundamental { Symbol = "ZZDAF", AsOf = new DateTime(2024, 6, day), EPS = day < 5 ? 1.5 : 2, MarketCap = day * 1e9, EnterpriseValue = double.NaN, Volume = 1000, NextEarningsDate = new DateTime(2024, 7, 20) }));

            Fundamental latest = FundamentalDA.GetFundamental("ZZDAF");
            Assert.Equal(new DateTime(2024, 6, 5), latest.AsOf);
            Assert.Equal(5e9, latest.MarketCap);
            Assert.Equal(1000, latest.Volume);
            Assert.Equal(new DateTime(2024, 7, 20), latest.NextEarningsDate);
            // EnterpriseValue was stored as NaN and is expected to come back as NaN.
            Assert.True(double.IsNaN(latest.EnterpriseValue));
            // With the cutoff on day 4, the day-4 row is expected, so MarketCap is 4e9.
            Assert.Equal(4e9, FundamentalDA.GetFundamentalMaxDate("ZZDAF", new DateTime(2024, 6, 4)).MarketCap);
            // A cutoff before the first stored day finds no row and gives null.
            Assert.Null(FundamentalDA.GetFundamentalMaxDate("ZZDAF", new DateTime(2024, 6, 2)));
            // The rows were written during this test run, so a check against the current time is
            // expected to succeed.
            Assert.True(FundamentalDA.CheckFundamentalModifiedOn("ZZDAF", DateTime.Now));
            // One EPS element per reported value, newest first.
            TimeSeriesCollection eps = FundamentalDA.GetEPS("ZZDAF", new DateTime(2024, 6, 30));
            Assert.Equal(new[] { 2.0, 1.5 }, eps.Select(e => e.Value));
            // Days 3 and 4 both report 1.5, so they collapse into one element. That element
            // carries the later of the two dates, day 4.
            Assert.Equal(new DateTime(2024, 6, 4), eps[1].AsOf);
        }

        [Fact]
        public void AnalystPriceTargetComesBackNewest()
        {
            Clear("analystpricetarget", "ZZDAP");
            foreach (int day in new[] { 3, 10 })
                Assert.True(AnalystPriceTargetDA.InsertAnalystPriceTarget(new AnalystPriceTarget { Symbol = "ZZDAP", Date = new DateTime(2024, 6, day), MeanTargetPrice = 40 + day, MedianTargetPrice = 41, HighTargetPrice = 60, LowTargetPrice = 30 }));

            AnalystPriceTarget target = AnalystPriceTargetDA.GetAnalystPriceTarget("ZZDAP");
            Assert.Equal(new DateTime(2024, 6, 10), target.Date);
            Assert.Equal(new[] { 50.0, 41, 60, 30 }, new[] { target.MeanTargetPrice, target.MedianTargetPrice, target.HighTargetPrice, target.LowTargetPrice });
            Assert.True(AnalystPriceTargetDA.CheckAnalystPriceTargetModifiedOn("ZZDAP", DateTime.Now));
            Assert.False(AnalystPriceTargetDA.CheckAnalystPriceTargetModifiedOn("ZZDAP", DateTime.Now.AddDays(-1)));
        }

        [Fact]
        public void YieldCurveComesBackByDate()
        {
            DateTime date = new DateTime(1984, 3, 15);
            // This test keys rows by date rather than by symbol, so it clears the rows for that
            // date instead of calling Clear.
            TestDb.Market("delete from yieldcurve where date=@p0", date);
            Assert.True(YieldCurveDA.InsertOrUpdate(new YieldCurve { new YieldCurveData { Date = date, Mo1 = 1, Mo3 = 3, Mo6 = 6, Yr1 = 10, Yr2 = 20, Yr3 = 30, Yr5 = 50, Yr7 = 70, Yr10 = 100, Yr20 = 200, Yr30 = 300 } }));

            YieldCurveData data = YieldCurveDA.GetYieldCurve(date);
            Assert.Equal(new[] { 1.0, 3, 6, 10, 20, 30, 50, 70, 100, 200, 300 }, new[] { data.Mo1, data.Mo3, data.Mo6, data.Yr1, data.Yr2, data.Yr3, data.Yr5, data.Yr7, data.Yr10, data.Yr20, data.Yr30 });
            // No curve is stored three days later. The expected 3 is the Mo3 value of the stored
            // curve.
            Assert.Equal(3, YieldCurveDA.GetRiskFreeRate(date.AddDays(3)));

            // A curve with no one-month point.
            DateTime gapDate = new DateTime(1984, 3, 14);
            TestDb.Market("delete from yieldcurve where date=@p0", gapDate);
            // Only Mo1, Mo3 and Yr10 are set, and Mo1 is NaN. This checks that a curve with a
            // missing point is still stored and read back.
            Assert.True(YieldCurveDA.InsertOrUpdate(new YieldCurve { new YieldCurveData { Date = gapDate, Mo1 = double.NaN, Mo3 = 3, Yr10 = 100 } }));
            YieldCurveData gap = YieldCurveDA.GetYieldCurve(gapDate);
            Assert.NotNull(gap);
            Assert.True(double.IsNaN(gap.Mo1));
            Assert.Equal(new[] { 3.0, 100 }, new[] { gap.Mo3, gap.Yr10 });
            // The overload taking a count is expected to return exactly one curve, the one for
            // gapDate, with its Mo1 still NaN.
            YieldCurve window = YieldCurveDA.GetYieldCurve(gapDate, 1);
            Assert.NotNull(window);
            Assert.True(double.IsNaN(Assert.Single(window).Mo1));
        }

        [Fact]
        public void PricesWithMissingCloseOrVolumeComeBack()
        {
            Clear("prices", "ZZDAQ");
            DateTime date = new DateTime(2024, 6, 3);
            // A price with no close or adjusted close, and a stored row with no volume or adjusted close.
            Assert.True(PricingDA.InsertPrices(new Prices { new Price { Symbol = "ZZDAQ", Date = date, Open = 10, High = 12, Low = 9, Close = double.NaN, AdjClose = double.NaN } }));
            // A second row is written with raw SQL so that volume and adjclose are null in the
            // table, which InsertPrices is not asked to produce here.
            TestDb.Market("insert into prices (date,symbol,open,high,low,close,volume,adjclose) values (@p0,@p1,10,12,9,11,null,null)", date.AddDays(1), "ZZDAQ");

            // The later date is passed first. prices[0] is the raw-SQL row (close 11), so the
            // newest row comes first.
            Prices prices = PricingDA.GetPrices("ZZDAQ", date.AddDays(1), date);
            Assert.Equal(2, prices.Count);
            // Neither row carries a volume: the first was inserted without one and the second has
            // a null. Both are expected to read as 0.
            Assert.Equal(new long[] { 0, 0 }, prices.Select(p => p.Volume));
            Assert.Equal(11, prices[0].Close);
            Assert.True(double.IsNaN(prices[0].AdjClose));
            Assert.True(double.IsNaN(prices[1].Close));
            Assert.Equal(10, prices[1].Open);
        }

        [Fact]
        public void CurrencyConversionDateFoundOnOrBeforeALaterDay()
        {
            DateTime date = new DateTime(2024, 6, 3);
            TestDb.Market("delete from currencyconversion where source_currency=@p0", "ZZDAX");
            // The row is inserted directly, with 2 units per source and 0.5 source per unit.
            TestDb.Market("insert into currencyconversion (asof,source_currency,destination_currency,units_per_source,source_per_unit) values (@p0,@p1,@p2,2,0.5)", date, "ZZDAX", "ZZDAY");

            // Three days after the stored date, the lookup is expected to find the stored date. A
            // day before it finds nothing and gives null.
            Assert.Equal<DateTime?>(date, CurrencyConversionDA.GetMaxDateForCurrency("ZZDAX", "ZZDAY", date.AddDays(3)));
            Assert.Null(CurrencyConversionDA.GetMaxDateForCurrency("ZZDAX", "ZZDAY", date.AddDays(-1)));
        }

        [Fact]
        public void EconomicIndicatorsReplaceOnlyEachCountrysOwnYears()
        {
            TestDb.Market("delete from EconomicIndicators where country_code in (@p0,@p1)", "ZZDE1", "ZZDE2");
            // An existing 2021 row for ZZDE1 is planted before the insert.
            TestDb.Market("insert into EconomicIndicators (country_code,indicator_code,indicator_value,year) values (@p0,'ZZGDP',1,2021)", "ZZDE1");
            EconomicIndicators indicators = new EconomicIndicators
            {
                new EconomicIndicator { CountryCode = "ZZDE1", CountryName = "ZZ One", IndicatorCode = "ZZGDP", IndicatorName = "GDP", IndicatorValue = 2, Year = 2020, Source = "ZZ" },
                new EconomicIndicator { CountryCode = "ZZDE2", CountryName = "ZZ Two", IndicatorCode = "ZZGDP", IndicatorName = "GDP", IndicatorValue = 3, Year = 2021, Source = "ZZ" }
            };
            // The batch holds ZZDE1 for 2020 and ZZDE2 for 2021. The ZZDE2 2021 row must not
            // remove ZZDE1's own 2021 row.
            Assert.True(EconomicIndicatorDA.InsertUpdateEconomicIndicators(indicators));

            EconomicIndicators stored = EconomicIndicatorDA.GetEconomicIndicators();
            // ZZDE1 is expected to keep its planted 2021 row and gain 2020. The sort makes the
            // check independent of read order.
            Assert.Equal(new[] { 2020, 2021 }, stored.Where(e => e.CountryCode == "ZZDE1").Select(e => e.Year).OrderBy(year => year));
            Assert.Equal(new[] { 2021 }, stored.Where(e => e.CountryCode == "ZZDE2").Select(e => e.Year));
        }

        [Fact]
        public void FirstCashTransactionOfANewAccountStartsTheBalance()
        {
            // Cash rows live in the portfolio database, so this uses TestDb.Portfolio.
            TestDb.Portfolio("delete from cash where account=@p0", "ZZDACASH");
            Assert.True(CashDA.AddTransaction(new CashTransaction { Account = "ZZDACASH", TransactionDate = new DateTime(2024, 6, 3), Description = "deposit", Credit = 100 }));
            Assert.Equal(100, CashDA.GetBalance("ZZDACASH"));
            // The total counts each account's latest balance once: a second row of 15 adds 15, not 115.
            double total = CashDA.GetBalance();
            Assert.True(CashDA.AddTransaction(new CashTransaction { Account = "ZZDACASH", TransactionDate = new DateTime(2024, 6, 4), Description = "deposit", Credit = 15 }));
            // The third argument compares to 6 decimal places, which absorbs floating-point
            // rounding in the sum.
            Assert.Equal(total + 15, CashDA.GetBalance(), 6);
        }

        [Fact]
        public void UpdatingThePartOfSpeechOfAWordKeepsItsOtherParts()
        {
            TestDb.Market("delete from dictionary where word=@p0", "zzrun");
            // The word is stored twice, once as a verb and once as a noun.
            Assert.True(DictionaryDA.InsertDictionaryCollection(new DictionaryCollection { new DictionaryElement("zzrun", "verb"), new DictionaryElement("zzrun", "noun") }));
            // The update names only the word and the new part of speech.
            Assert.True(DictionaryDA.UpdateDictionaryElement(new DictionaryElement("zzrun", "adjective")));

            List<string> partsOfSpeech = DictionaryDA.GetWord("zzrun").Select(e => e.PartOfSpeech).ToList();
            // The test expects two distinct parts of speech, including adjective. So the update is
            // expected to change one stored part and keep the other, not rewrite both rows.
            Assert.Equal(2, partsOfSpeech.Distinct().Count());
            Assert.Contains("adjective", partsOfSpeech);
        }

        [Fact]
        public void ZacksRankOfASymbolMissingFromSecurityMasterComesBack()
        {
            // Removing the security master row makes sure no company name can be joined for this
            // symbol.
            TestDb.Market("delete from securitymaster where symbol=@p0", "ZZDAZ");
            Clear("analystratings", "ZZDAZ");
            Clear("zacksrank", "ZZDAZ");
            // A rank row of type Upgrades with rank Buy is inserted directly.
            TestDb.Market("insert into zacksrank (symbol,date,zacks_rank,type) values (@p0,@p1,'Buy','Upgrades')", "ZZDAZ", new DateTime(2024, 6, 3));

            AnalystRatings ratings = AnalystRatingsDA.GetAnalystRatings("ZZDAZ");
            Assert.NotNull(ratings);
            AnalystRating rating = Assert.Single(ratings);
            // With no security master row, CompanyName is expected to be null while the rating
            // itself still comes back.
            Assert.Null(rating.CompanyName);
            // BrokerageFirm is expected to be a fixed value. Type is expected to come from the
            // type column, and RatingsChange from the zacks_rank column.
            Assert.Equal(new[] { "Zacks", "Upgrades", "Buy" }, new[] { rating.BrokerageFirm, rating.Type, rating.RatingsChange });

            // A rank for the same day that the table can't hold is refused, and the day keeps its stored rank.
            TestDb.Market("update zacksrank set zacks_rank='3-Hold' where symbol=@p0", "ZZDAZ");
            Assert.False(ZacksRankDA.InsertZacksRank(new ZacksRank { Symbol = "ZZDAZ", Date = new DateTime(2024, 6, 3), Rank = "2-Buy (upgraded from 3-Hold on estimate revisions)" }));
            Assert.Equal("3-Hold", ZacksRankDA.GetZacksRank("ZZDAZ").Rank);
        }

        [Fact]
        public void RecentThirteenDFilingMarksSEC13()
        {
            foreach (string symbol in new[] { "ZZDAS", "ZZDAO" })
                Clear("secfilings", symbol);
            SECFilings filings = new SECFilings();
            // A 13D filed ten days ago is stored for ZZDAS, and a 13G filed 200 days ago for
            // ZZDAO.
            filings.Add(new SECFiling { Symbol = "ZZDAS", SECAccessionNumber = "0000000001-24-000001", Sequence = 1, Form = "SC 13D", FormText = "text", Description = "13D", FilingDate = DateTime.Now.Date.AddDays(-10), SecFilingUrl = "url" });
            filings.Add(new SECFiling { Symbol = "ZZDAO", SECAccessionNumber = "0000000001-24-000002", Sequence = 1, Form = "SC 13G", FormText = "text", Description = "13G", FilingDate = DateTime.Now.Date.AddDays(-200), SecFilingUrl = "url" });
            Assert.True(SECFilingDA.InsertSECFilings(filings));

            SEC13Info info = SECFilingDA.GetSEC13Info("ZZDAS");
            // ZZDAS is expected to be flagged, with its most recent filing date equal to the 13D's
            // date.
            Assert.True(info.SEC13);
            Assert.Equal(DateTime.Now.Date.AddDays(-10), info.MostRecentFilingDate);
            // FormText is checked separately to confirm that the long text column is stored and
            // read back.
            Assert.Equal("text", SECFilingDA.GetSECFilings("ZZDAS")[0].FormText);
            // ZZDAO, with only the older 13G, is expected not to be flagged.
            Assert.False(SECFilingDA.GetSEC13Info("ZZDAO").SEC13);
        }

        [Fact]
        public void CompanyProfileComesBackWithSecurityMasterFields()
        {
            TestDb.Market("delete from securitymaster where symbol=@p0", "ZZDAC");
            Clear("companyprofile", "ZZDAC");
            // The security master row supplies the company name, which the profile read is
            // expected to carry.
            TestDb.Market("insert into securitymaster (symbol,company,security_type) values (@p0,'ZZ Profile Co','EQUITY')", "ZZDAC");
            Assert.True(CompanyProfileDA.UpdateCompanyProfile(new CompanyProfile { Symbol = "ZZDAC", Sector = "Energy", Industry = "Oil", Description = "Drills" }));
            // The second update sets only Description. Sector and Industry are expected to keep
            // the values from the first update.
            Assert.True(CompanyProfileDA.UpdateCompanyProfile(new CompanyProfile { Symbol = "ZZDAC", Description = "Drills wells" }));

            CompanyProfile profile = CompanyProfileDA.GetCompanyProfile("ZZDAC");
            Assert.Equal(new[] { "Energy", "Oil", "Drills wells", "ZZ Profile Co" }, new[] { profile.Sector, profile.Industry, profile.Description, profile.CompanyName });
        }
    }
}
