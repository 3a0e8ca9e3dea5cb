/*
 * Builds small ZZGL portfolios in the portfolio and market databases and checks the results
 * against hand-worked figures: gain/loss generators, the per-symbol summary, break-even and lot
 * aggregation, historical VaR and dividend risk parity. StorePrices and StoreTrade write the rows
 * that the generators then read back through PortfolioDA, DividendPaymentDA and the pricing layer.
 * OpenAndClosedLots is the shared fixture of one open and one closed lot. Dispose clears the ZZGL
 * trades, dividends and stop limits after every test, while each StorePrices call replaces the
 * price rows for its symbol.
 */
using System;
using System.Linq;
using MarketData.DataAccess;
using MarketData.DividendRiskParity;
using MarketData.Generator;
using MarketData.Generator.GainLoss;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.ValueAtRisk;
using Xunit;

namespace MarketData.Tests
{
    // Tests that read the whole trades table (the portfolio and gain/loss controllers) share this
    // collection, so they never run while these rows are in it; the rows go again after each test.
    [Collection("portfolio_data")]
    public class GainLossTests : IDisposable
    {
        /// <summary>
        /// A Monday, so StorePrices puts the first four closes on Mon–Thu and Mon.AddDays(n) lines
        /// up with the nth close for n up to 4.
        /// </summary>
        private static readonly DateTime Mon = new DateTime(2019, 3, 4);

        public void Dispose()
        {
            // xUnit makes a new instance per test, so this runs after every test, and the like
            // pattern matches every ZZGL-prefixed symbol at once.
            foreach (string table in new[] { "trades", "dividends", "stoplimits" })
                TestDb.Portfolio("delete from " + table + " where symbol like 'ZZGL%'");
        }

        // Closes on the weekdays from Mon on.
        private static void StorePrices(string symbol, params double[] closes)
        {
            TestDb.Market("delete from prices where symbol=@p0", symbol);
            DateTime date = Mon;
            foreach (double close in closes)
            {
                TestDb.Market("insert into prices (date,symbol,open,high,low,close,volume,adjclose) values (@p0,@p1,@p2,@p2,@p2,@p2,100,@p2)", date, symbol, close);
                // Friday jumps three days to Monday, so for example 21 closes from 4 March 2019
                // end on Monday 1 April.
                date = date.AddDays(date.DayOfWeek == DayOfWeek.Friday ? 3 : 1);
            }
        }

        private static void StoreTrade(string symbol, DateTime tradeDate, double shares, double price, DateTime? sold = null, double? sellPrice = null)
        {
            // A row is stored as CLOSED exactly when a sale date is given, and the missing sale
            // fields become DBNull. Every row is a buy in account ZZGL with zero commission.
            TestDb.Portfolio("insert into trades (symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price) values (@p0,@p1,@p2,@p3,'B','ZZGL',@p4,0,@p5,@p6)",
                symbol, tradeDate, shares, price, sold == null ? "OPEN" : "CLOSED", (object)sold ?? DBNull.Value, (object)sellPrice ?? DBNull.Value);
        }

        // Lot A: 10 bought Mon at 10, open. Lot B: 10 bought Tue at 20, sold Wed at 25. Closes Mon-Thu 11, 12, 13, 14.
        private static PortfolioTrades OpenAndClosedLots()
        {
            StorePrices("ZZGLA", 11, 12, 13, 14);
            // Trades are cleared here as well as in Dispose, so rows left by an interrupted run
            // cannot add lots.
            TestDb.Portfolio("delete from trades where symbol=@p0", "ZZGLA");
            StoreTrade("ZZGLA", Mon, 10, 10);
            StoreTrade("ZZGLA", Mon.AddDays(1), 10, 20, Mon.AddDays(2), 25);
            return PortfolioDA.GetTrades("ZZGLA");
        }

        [Fact]
        public void ActiveGainLossValuesTheLotsHeldEachDay()
        {
            // Mon: lot A 10 × (11 − 10) = 10. Tue: A's 20 plus B's 10 × (12 − 20) = −80, giving
            // −60. Wed and Thu: lot A alone, 30 and 40.
            GainLossCollection gainLoss = new ActiveGainLossGenerator().GenerateGainLoss(OpenAndClosedLots(), Mon.AddDays(3));
            // Lot B counts from its trade day up to, not including, its sale day.
            Assert.Equal(new double[] { 10, -60, 30, 40 }, gainLoss.Select(x => x.GainLoss));
            // Tuesday's −60 over the 300 cost of both lots held is −20 percent.
            Assert.Equal(-20, gainLoss[1].GainLossPercent, 6);
        }

        [Fact]
        public void TotalGainLossKeepsRealizedGainsAfterTheSale()
        {
            TotalGainLossCollection total = new GainLossGenerator().GenerateTotalGainLoss(OpenAndClosedLots(), Mon.AddDays(3));
            // Wednesday adds lot B's realized 10 × (25 − 20) = 50 to lot A's 30, giving 80;
            // Thursday is 40 + 50 = 90.
            Assert.Equal(new double[] { 10, -60, 80, 90 }, total.Select(x => x.TotalGainLoss));
            // 390 is lot A's 10 × 14 plus the 250 received for lot B, and 90 over the 300 invested
            // gives 30 percent.
            Assert.Equal(390, total[3].TotalMarketValue, 6);
            Assert.Equal(30, total[3].TotalGainLossPercent, 6);
        }

        [Fact]
        public void TotalGainLossWithDividendsAddsThePaymentsToDate()
        {
            PortfolioTrades trades = OpenAndClosedLots();
            TestDb.Portfolio("delete from dividends where symbol=@p0", "ZZGLA");
            // The single payment of 5 is dated Wednesday, so it counts from that day on and lifts
            // both the totals and the market value by 5.
            TestDb.Portfolio("insert into dividends (symbol,payment_date,account,amount) values (@p0,@p1,'ZZGL',5)", "ZZGLA", Mon.AddDays(2));
            DividendPayments dividends = DividendPaymentDA.GetDividendPaymentsForSymbol("ZZGLA");

            TotalGainLossCollection total = new GainLossGenerator().GenerateTotalGainLossWithDividends(trades, dividends, Mon.AddDays(3));
            Assert.Equal(new double[] { 10, -60, 85, 95 }, total.Select(x => x.TotalGainLoss));
            Assert.Equal(new double[] { 0, 0, 5, 5 }, total.Select(x => x.TotalDividends));
            Assert.Equal(395, total[3].TotalMarketValue, 6);
        }

        [Fact]
        public void CumulativeGainLossChainsDailyChangesIncludingTheSale()
        {
            // Chaining each day's change reaches the same figures as the direct totals, realized
            // 50 included.
            TotalGainLossCollection total = new GainLossGeneratorCum().GenerateTotalGainLoss(OpenAndClosedLots(), Mon.AddDays(3));
            Assert.Equal(new double[] { 10, -60, 80, 90 }, total.Select(x => x.TotalGainLoss));
        }

        [Fact]
        public void SummaryComparesEachHeldSymbolWithItsPreviousPricingDay()
        {
            PortfolioTrades trades = OpenAndClosedLots();
            TestDb.Portfolio("delete from stoplimits where symbol=@p0", "ZZGLA");
            // An active stop row for the symbol is what the HasStopLimit check below expects to
            // find.
            TestDb.Portfolio("insert into stoplimits (symbol,stop_limit,shares,stop_type,active) values (@p0,9,10,'STOP',1)", "ZZGLA");

            // Wednesday: lot B's realized 50 plus lot A's 30, against Tuesday's -80 and 20.
            GainLossSummaryItem wednesday = new GainLossSummaryItemCollection(trades, Mon.AddDays(2)).Single();
            Assert.Equal(80, wednesday.CurrentGainLoss, 6);
            Assert.Equal(-60, wednesday.PreviousGainLoss, 6);
            // The 140 rise is taken against the size of Tuesday's −60, so the percent is positive:
            // 140 / 60 × 100 ≈ 233.3.
            Assert.Equal(140 / 60.0 * 100, wednesday.ChangePercent, 6);
            Assert.True(wednesday.HasStopLimit);

            // Thursday: the sold lot drops out of both days. A Saturday falls back to the latest close, Thursday.s.
            GainLossSummaryItem thursday = new GainLossSummaryItemCollection(trades, Mon.AddDays(5)).Single();
            Assert.Equal(Mon.AddDays(3), thursday.Date);
            // Lot A alone: 40 on Thursday against 30 on Wednesday.
            Assert.Equal(10, thursday.Change, 6);
        }

        [Fact]
        public void BreakEvenIsTheCloseWhereOpenLotsGainNothing()
        {
            StorePrices("ZZGLP", 11, 12);
            TestDb.Portfolio("delete from trades where symbol=@p0", "ZZGLP");
            // Open lots of 10 at 10 and 30 at 14 cost 520 for 40 shares, a break-even of 13; the
            // lot bought at 50 and sold at 60 is closed and left out.
            StoreTrade("ZZGLP", Mon, 10, 10);
            StoreTrade("ZZGLP", Mon.AddDays(1), 30, 14);
            StoreTrade("ZZGLP", Mon, 10, 50, Mon.AddDays(1), 60);

            ParityElement parity = ParityGenerator.GenerateBreakEven("ZZGLP");
            Assert.Equal(13, parity.ParityOffsetPrice, 6);
            // The latest stored close, 12 on Tuesday, sets the pricing day, and the offset (13 −
            // 12) / 12 is kept as a fraction rather than a percent.
            Assert.Equal(Mon.AddDays(1), parity.PricingDate);
            Assert.Equal(1 / 12.0, parity.ParityOffsetPercent, 6);

            PortfolioTrades twoSymbols = new PortfolioTrades { new PortfolioTrade { Symbol = "ZZGLP", TradeDate = Mon, Shares = 1, Price = 1, Status = "OPEN" }, new PortfolioTrade { Symbol = "ZZGLQ", TradeDate = Mon, Shares = 1, Price = 1, Status = "OPEN" } };
            // Trades spanning two symbols give no value at all.
            Assert.Null(ParityGenerator.GenerateGainLossValue(twoSymbols, new Price { Symbol = "ZZGLP", Date = Mon, Close = 5 }));
        }

        [Fact]
        public void LotsOfOneDayAndAccountCombineAtTheirAveragePrice()
        {
            PortfolioTrades lots = new PortfolioTrades
            {
                new PortfolioTrade { Symbol = "ZZGLL", Account = "A", TradeDate = Mon, Shares = 10, Price = 10, Commission = 1, Status = "OPEN" },
                new PortfolioTrade { Symbol = "ZZGLL", Account = "A", TradeDate = Mon, Shares = 30, Price = 14, Commission = 2, Status = "OPEN" },
                new PortfolioTrade { Symbol = "ZZGLL", Account = "B", TradeDate = Mon, Shares = 5, Price = 20, Status = "OPEN" },
                new PortfolioTrade { Symbol = "ZZGLL", Account = "A", TradeDate = Mon.AddDays(1), Shares = 5, Price = 20, Status = "OPEN" },
            };
            // Monday's two account-A lots merge into 40 shares at (10 × 10 + 30 × 14) / 40 = 13,
            // with commissions 1 + 2 summed. The account-B lot and Tuesday's lot stay separate.
            PortfolioTrades combined = LotAggregator.CombineLots(lots);
            Assert.Equal(new double[] { 40, 5, 5 }, combined.Select(x => x.Shares));
            Assert.Equal(13, combined[0].Price, 6);
            Assert.Equal(3, combined[0].Commission, 6);
        }

        [Fact]
        public void HistoricalVaRAt95PercentIsTheBinOfTheSecondWorstOfTwentyReturns()
        {
            // Twenty returns, all 1 percent except −10 and −5 percent, are compounded from 100
            // into 21 closes, so the stored prices reproduce exactly these returns.
            double[] returns = Enumerable.Repeat(0.01, 20).ToArray();
            returns[5] = -0.10;
            returns[12] = -0.05;
            double[] closes = new double[21];
            closes[0] = 100;
            for (int i = 0; i < 20; i++) closes[i + 1] = closes[i] * (1 + returns[i]);
            StorePrices("ZZGLV", closes);
            TestDb.Portfolio("delete from trades where symbol=@p0", "ZZGLV");
            StoreTrade("ZZGLV", Mon, 10, 100);

            // The holding is valued on 1 April 2019, the day of the 21st close.
            PortfolioHoldings holdings = PortfolioHoldings.GetPortfolioHoldings(PortfolioDA.GetTrades("ZZGLV"), 20, new DateTime(2019, 4, 1));
            VaRResult var = HistoricalVaR.GetVaR(holdings, 95);
            Assert.True(var.Success);
            // 100 bins from -0.10 to 0.01; one sample is the 5% tail, so the walk stops in the bin of -0.05.
            Assert.Equal(-0.0494, var.VaRPercent, 3);
            // The loss scales the percent by the position's value at the newest close, 10 shares ×
            // closes[20].
            Assert.Equal(10 * closes[20] * var.VaRPercent, var.VaRExpectedLoss, 6);

            // A second holding with only the 10 newest of the first one's 21 prices.
            holdings.Add(new PortfolioHolding { Symbol = "ZZGLW", Shares = 1, Prices = new Prices(holdings[0].Prices.Take(10).ToList()), MarketValue = 100 });
            VaRResult shortHistory = HistoricalVaR.GetVaR(holdings, 95);
            Assert.False(shortHistory.Success);
            // The message ends with the short symbol and its price count against the first
            // holding's 21.
            Assert.EndsWith("ZZGLW.  10/21", shortHistory.Message);
        }

        [Fact]
        public void DividendRiskParityFindsTheBreakEvenAndYearsOfDividendsToReachIt()
        {
            TestDb.Portfolio("delete from trades where symbol=@p0", "ZZGLD");
            StoreTrade("ZZGLD", Mon, 10, 20);
            // Taken from the clock, so the single payment falls in the calendar year before the
            // run whenever the test runs.
            int priorYear = DateTime.Now.Year - 1;
            TestDb.Market("delete from dividendhistory where symbol=@p0", "ZZGLD");
            TestDb.Market("insert into dividendhistory (symbol,dividend_type,cash_amount,div_ex_date) values (@p0,'Cash',1,@p1)", "ZZGLD", new DateTime(priorYear, 6, 14));

            DividendRiskParityPositionCollection positions = new DividendRiskParityPositionCollection(PortfolioDA.GetTrades("ZZGLD"));
            DividendRiskParityResult result = DividendRiskParityGenerator.GenerateDividendRiskParity(new Price { Symbol = "ZZGLD", Date = DateTime.Today, Close = 16 }, 1000, positions);
            // Last year's single payment of 1 yields 5% on the cost of 20: 10 a year against a loss of 40.
            Assert.Equal(20, result.ParityPrice.Close, 3);
            // (16 − 20) / 20 is −20 percent below the cost basis of 20.
            Assert.Equal(-20, result.ParityPercent, 2);
            Assert.Equal(10, result.AnnualDividend, 6);
            Assert.Equal(4, result.DividendYearsToParity, 6);
            // The payment of 1 against today's close of 16 is 1 / 16 = 6.25 percent.
            Assert.Equal(6.25, result.CurrentDividendPercent, 6);
        }
    }
}
