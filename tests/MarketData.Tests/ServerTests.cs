/*
 * Runs the market-data Web API in process and checks what its controllers return for rows the
 * tests write directly into the market and portfolio databases. Every call goes through one
 * helper. That helper sets up routing and the CORS header handler, turns authorization on, asserts
 * the CORS header, and deserializes the JSON body. Most endpoints need a token from the
 * authorization controller, and tests show that a wrong token yields null or a default value. Test
 * rows use the ZZSV prefix and are deleted afterwards. The portfolio tests share an xUnit
 * collection with the other tests that write trades, because those controllers read the whole
 * trades table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketDataServer.Authorization;
using MarketDataServer.Handlers;
using Newtonsoft.Json;
using Xunit;

namespace MarketData.Tests
{
    public class ServerTests
    {
        // GET through Web API as Program sets it up (route, CORS handler, authorization on), in process.
        internal static T Get<T>(string pathAndQuery)
        {
            // Authorizations is a shared instance, so every request checks its token once this is
            // set.
            Authorizations.GetInstance().IsEnabled = true;
            HttpConfiguration config = new HttpConfiguration();
            // The route template maps a path such as headlines/getheadlines to the controller and
            // action, the same way the server does.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            config.MessageHandlers.Add(new CustomHeaderHandler());
            using (HttpServer server = new HttpServer(config))
            using (HttpClient client = new HttpClient(server))
            {
                // The request is handled in memory by HttpServer; the host name in the URL only
                // has to form a valid address.
                HttpResponseMessage response = client.GetAsync("http://localhost:8000/api/" + pathAndQuery).Result;
                // Each response must carry the wildcard origin header, so every call also checks
                // the CORS handler.
                Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                // A body of JSON null deserializes to null for reference types and to the type's
                // default otherwise, which is what the token tests rely on.
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        // "oaj`" is the user jdoe XOR-ed with 5, as AuthorizationController expects it.
        internal static string Token()
        {
            // The backtick is sent URL-encoded as %60.
            return Get<string>("authorization/gettoken?user=oaj%60");
        }

        [Fact]
        public void PingAnswersTrue()
        {
            Assert.True(Get<bool>("ping/getping"));
        }

        [Fact]
        public void TokenIsGivenOnlyToAValidXoredUser()
        {
            Assert.True(Guid.TryParse(Token(), out Guid token));
            // A name that is not XOR-encoded gets no token, just like an unknown user.
            Assert.Null(Get<string>("authorization/gettoken?user=jdoe"));
            Assert.Null(Get<string>("authorization/gettoken?user=nobody"));
        }

        [Fact]
        public void RequestWithoutValidTokenGetsNothing()
        {
            StoreWatchList();
            Assert.NotEmpty(Get<List<string>>("watchlist/getwatchlist?watchList=ZZSV%20List&token=" + Token()));
            // A well-formed GUID that was never issued is refused just as a malformed token is.
            Assert.Null(Get<List<string>>("watchlist/getwatchlist?watchList=ZZSV%20List&token=" + Guid.NewGuid()));
            Assert.Null(Get<List<string>>("headlines/getheadlinedates?token=bogus"));
            Assert.Null(Get<List<string>>("premarket/getavailablemarkets?token=bogus"));
            Assert.Null(Get<List<string>>("priceindex/getdistinctpriceindices?token=bogus"));
            Assert.Null(Get<List<Price>>("price/getprices?symbol=ZZSVP&days=5&token=bogus"));
            // Value-type results cannot be null, so a refused request shows up as
            // DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, Get<DateTime>("price/getlatestpricingdate?token=bogus"));
        }

        [Fact]
        public void HeadlinesLatestDatesAndByDate()
        {
            DateTime day = new DateTime(2098, 3, 4);
            TestDb.Market("delete from headlines where symbol like 'ZZSV%'");
            TestDb.Market("delete from securitymaster where symbol in ('ZZSVA','ZZSVB','ZZSVN')");
            TestDb.Market("insert into securitymaster (symbol,company) values ('ZZSVA','Zz Server A'),('ZZSVB','Zz Server B')");
            // A and B share the same as-of day but have different modified times; this ordering is
            // what the latest-headlines assertion below checks.
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVA", day, "ZZSV first", day.AddHours(9));
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVB", day, "ZZSV second", day.AddHours(10));
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVA", day.AddDays(-1), "ZZSV older", day.AddHours(-12));
            // ZZSVN has no securitymaster row.
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVN", day, "ZZSV no company", day.AddHours(8));
            try
            {
                string token = Token();
                List<Headline> latest = Get<List<Headline>>("headlines/getlatestheadlines?token=" + token);
                // The latest headlines come newest-modified first: B at +10h, A at +9h, then N at
                // +8h. A's older headline from the previous day is left out.
                Assert.Equal(new[] { "ZZSV second", "ZZSV first", "ZZSV no company" }, latest.Select(x => x.Entry));
                Assert.Equal("Zz Server B", latest[0].CompanyName);
                Assert.Equal("ZZSVN", latest[2].Symbol);
                // A headline whose symbol has no security master row still comes back, with a null
                // company name.
                Assert.Null(latest[2].CompanyName);

                List<Headline> byDate = Get<List<Headline>>("headlines/getheadlines?headlineDate=2098-03-04&token=" + token);
                // Other headlines may exist for the same day, so only the ZZSV ones are compared,
                // in the same modified order.
                Assert.Equal(new[] { "ZZSV second", "ZZSV first", "ZZSV no company" }, byDate.Where(x => x.Symbol.StartsWith("ZZSV")).Select(x => x.Entry));
                Assert.Null(byDate.Single(x => x.Symbol == "ZZSVN").CompanyName);

                List<string> dates = Get<List<string>>("headlines/getheadlinedates?token=" + token);
                // Dates are returned as strings in the current culture's short format, newest
                // first.
                Assert.Equal(new[] { day.ToShortDateString(), day.AddDays(-1).ToShortDateString() }, dates.Take(2));

                List<Headline> older = Get<List<Headline>>("headlines/getheadlines?headlineDate=2098-03-03&token=" + token);
                Assert.Equal("ZZSV older", older.Single().Entry);
            }
            finally
            {
                // The headline rows are removed even when an assertion fails. The security master
                // rows stay behind.
                TestDb.Market("delete from headlines where symbol like 'ZZSV%'");
            }
        }

        [Fact]
        public void PremarketMarketsDatesAndLatestDataInMarketHours()
        {
            TestDb.Market("delete from premarket where market='ZZSV Market'");
            // 2098-03-01 is a Saturday: its date is not offered.
            foreach (var row in new[] { new object[] { 1.5, "2098-03-04 09:15:00 AM" }, new object[] { 2.5, "2098-03-04 10:30:00 AM" },
                new object[] { 9.0, "2098-03-04 05:00:00 PM" }, new object[] { 0.5, "2098-03-03 09:00:00 AM" }, new object[] { 7.0, "2098-03-01 09:00:00 AM" } })
                TestDb.Market("insert into premarket (market,change_value,change_percent,timestamp) values ('ZZSV Market',@p0,@p0/10,@p1)", row);

            string token = Token();
            Assert.Contains("ZZSV Market", Get<List<string>>("premarket/getavailablemarkets?token=" + token));
            // Only weekday dates are offered, newest first, and each appears once although it has
            // several rows.
            Assert.Equal(new[] { new DateTime(2098, 3, 4), new DateTime(2098, 3, 3) },
                Get<List<DateTime>>("premarket/getavailablemarketdates?market=ZZSV%20Market&token=" + token));
            // The 5 PM row lies after the 16:30 close and is left out; the rest come oldest first.
            List<PremarketElement> data = Get<List<PremarketElement>>("premarket/getlatestpremarketdata?market=ZZSV%20Market&marketDate=2098-03-04&token=" + token);
            // Only the two in-hours rows of the chosen day remain. The 0.5 row belongs to the day
            // before.
            Assert.Equal(new[] { 1.5, 2.5 }, data.Select(x => x.ChangeValue));
            Assert.Equal(new DateTime(2098, 3, 4, 10, 30, 0), data[1].Timestamp);
        }

        [Fact]
        public void PriceIndicesAndOneIndexSeries()
        {
            TestDb.Market("delete from PriceIndex where index_code='ZZSVCPI'");
            TestDb.Market("insert into PriceIndex (index_code,index_name,index_value,as_of,source) values ('ZZSVCPI','Zz index',300.5,'2098-01-01','Test'),('ZZSVCPI','Zz index',301.25,'2098-02-01','Test')");

            string token = Token();
            Assert.Contains("ZZSVCPI", Get<List<string>>("priceindex/getdistinctpriceindices?token=" + token));
            List<PriceIndex> series = Get<List<PriceIndex>>("priceindex/getconsumerpriceindex?indexCode=ZZSVCPI&token=" + token);
            // Index values come back newest as-of first.
            Assert.Equal(new[] { 301.25, 300.5 }, series.Select(x => x.Value));
            Assert.Equal(new DateTime(2098, 2, 1), series[0].AsOf);
        }

        private static void StoreWatchList()
        {
            // Member rows are deleted through the join before their lists, so that no watchlist
            // row is left pointing at a removed list.
            TestDb.Portfolio("delete wl from watchlist wl join watchlists wls on wl.watch_list_id=wls.watch_list_id where wls.watch_list_name like 'ZZSV%'");
            TestDb.Portfolio("delete from watchlists where watch_list_name like 'ZZSV%'");
            TestDb.Portfolio("insert into watchlists (watch_list_name) values ('ZZSV List'),('ZZSV Other')");
            // B is inserted before A, so the sorted result in WatchListGivesItsSymbols does not
            // depend on insertion order.
            TestDb.Portfolio("insert into watchlist (watch_list_id,symbol) select watch_list_id,@p0 from watchlists where watch_list_name=@p1", "ZZSVB", "ZZSV List");
            TestDb.Portfolio("insert into watchlist (watch_list_id,symbol) select watch_list_id,@p0 from watchlists where watch_list_name=@p1", "ZZSVA", "ZZSV List");
            // This symbol belongs to a different list and must not appear in ZZSV List.
            TestDb.Portfolio("insert into watchlist (watch_list_id,symbol) select watch_list_id,@p0 from watchlists where watch_list_name=@p1", "ZZSVC", "ZZSV Other");
        }

        [Fact]
        public void WatchListGivesItsSymbols()
        {
            StoreWatchList();
            Assert.Equal(new[] { "ZZSVA", "ZZSVB" }, Get<List<string>>("watchlist/getwatchlist?watchList=ZZSV%20List&token=" + Token()));
        }

        // 21 daily closes 1..21 for ZZSVP ending 2098-01-21.
        private static void StorePrices()
        {
            TestDb.Market("delete from prices where symbol='ZZSVP'");
            Prices prices = new Prices();
            for (int day = 1; day <= 21; day++)
                prices.Add(new Price { Symbol = "ZZSVP", Date = new DateTime(2098, 1, day), Open = day, High = day + 1, Low = day - 1, Close = day, AdjClose = day, Volume = 1000 });
            Assert.True(PricingDA.InsertPrices(prices));
        }

        [Fact]
        public void PricesNewestFirst()
        {
            StorePrices();
            try
            {
                List<Price> prices = Get<List<Price>>("price/getprices?symbol=ZZSVP&days=5&token=" + Token());
                // The five newest closes come back in descending date order.
                Assert.Equal(new[] { 21.0, 20, 19, 18, 17 }, prices.Select(x => x.Close));
                Assert.Equal(new DateTime(2098, 1, 21), prices[0].Date);
            }
            finally
            {
                TestDb.Market("delete from prices where symbol='ZZSVP'");
            }
        }

        [Fact]
        public void LatestPricingDateIsTheNewestStored()
        {
            StorePrices();
            try
            {
                // This holds only while no stored price is newer than the last ZZSVP day.
                Assert.Equal(new DateTime(2098, 1, 21), Get<DateTime>("price/getlatestpricingdate?token=" + Token()));
            }
            finally
            {
                TestDb.Market("delete from prices where symbol='ZZSVP'");
            }
        }

        [Fact]
        public void CompanyNameComesUpperCase()
        {
            TestDb.Market("delete from securitymaster where symbol='ZZSVP'");
            TestDb.Market("insert into securitymaster (symbol,company) values ('ZZSVP','Zz Server Prices')");
            // The controller returns the security master name in upper case.
            Assert.Equal("ZZ SERVER PRICES", Get<string>("price/getcompanynameforsymbol?symbol=ZZSVP&token=" + Token()));
        }

        [Fact]
        public void BollingerBandsOverTwentyCloses()
        {
            StorePrices();
            try
            {
                // With 21 closes and a 20-close window, only the two newest days get a band.
                List<BollingerBandElement> bands = Get<List<BollingerBandElement>>("price/getbollingerbands?symbol=ZZSVP&dayCount=21&token=" + Token());
                // Only the two newest days have 20 closes behind them; closes 2..21 give mean 11.5, sample deviation sqrt(35).
                Assert.Equal(2, bands.Count);
                Assert.Equal(new DateTime(2098, 1, 21), bands[0].Date);
                Assert.Equal(11.5, bands[0].SMAN, 4);
                // Closes 2 to 21 are 20 consecutive integers, so the squared deviations sum to
                // 20*(20^2 - 1)/12 = 665, and 665/19 = 35.
                Assert.Equal(Math.Sqrt(35), bands[0].StDevN, 4);
                // K and L lie two deviations from the mean, and KL1 and LP1 lie one deviation from
                // it.
                Assert.Equal(11.5 + 2 * Math.Sqrt(35), bands[0].K, 4);
                Assert.Equal(11.5 - 2 * Math.Sqrt(35), bands[0].L, 4);
                Assert.Equal(11.5 + Math.Sqrt(35), bands[0].KL1, 4);
                Assert.Equal(11.5 - Math.Sqrt(35), bands[0].LP1, 4);
                // The second band covers closes 1 to 20, giving a mean of 10.5 with the same
                // deviation.
                Assert.Equal(10.5, bands[1].SMAN, 4);
            }
            finally
            {
                TestDb.Market("delete from prices where symbol='ZZSVP'");
            }
        }

        [Fact]
        public void EnterStopsTheServerAndThePriceCacheThatKeepsTheProcessUp()
        {
            LocalPriceCache cache = LocalPriceCache.GetInstance();
            // Console.In is swapped for a reader holding a single newline, so the entry point's
            // wait for Enter returns at once. The original reader is put back afterwards.
            TextReader input = Console.In;
            Console.SetIn(new StringReader(Environment.NewLine));
            // The server's entry point is found through the assembly that holds
            // CustomHeaderHandler and is invoked with no arguments.
            try { typeof(CustomHeaderHandler).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }); }
            finally { Console.SetIn(input); }

            // The cache was disposed: its monitor thread is gone and a new instance is made.
            LocalPriceCache next = LocalPriceCache.GetInstance();
            // A different instance shows the entry point disposed the cached singleton on the way
            // out. The new instance is disposed here so that it does not keep a thread running.
            Assert.NotSame(cache, next);
            next.Dispose();
        }
    }

    // The portfolio and gain/loss controllers read the whole trades table: they share the collection of the other tests that store trades.
    [Collection("portfolio_data")]
    public class ServerPortfolioTests : IDisposable
    {
        /// <summary>
        /// Mon is a Monday, so AddDays(1) through AddDays(3) are Tuesday through Thursday.
        /// </summary>
        private static readonly DateTime Mon = new DateTime(2019, 6, 3);

        // ZZSVG closes Mon-Thu 11, 12, 13, 14. Account ZZSV Acct holds 10 at 10 and 30 at 14 bought Mon; ZZSV Closed bought 10 at 20 Tue, sold Wed at 25.
        public ServerPortfolioTests()
        {
            // Rows left by an interrupted run are cleared before the fixture rows are inserted.
            Dispose();
            for (int day = 0; day < 4; day++)
                TestDb.Market("insert into prices (date,symbol,open,high,low,close,volume,adjclose) values (@p0,'ZZSVG',@p1,@p1,@p1,@p1,100,@p1)", Mon.AddDays(day), 11 + day);
            TestDb.Market("delete from securitymaster where symbol='ZZSVG'");
            TestDb.Market("insert into securitymaster (symbol,company) values ('ZZSVG','Zz Server Gains')");
            TestDb.Market("delete from companyprofile where symbol='ZZSVG'");
            TestDb.Market("insert into companyprofile (symbol,description) values ('ZZSVG','Test rows')");
            // The template always writes buys. The last two parameters stay null for open lots and
            // hold the sale day and price for the closed one.
            string trade = "insert into trades (symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price) values ('ZZSVG',@p0,@p1,@p2,'B',@p3,@p4,0,@p5,@p6)";
            TestDb.Portfolio(trade, Mon, 10, 10, "ZZSV Acct", "OPEN", DBNull.Value, DBNull.Value);
            TestDb.Portfolio(trade, Mon, 30, 14, "ZZSV Acct", "OPEN", DBNull.Value, DBNull.Value);
            TestDb.Portfolio(trade, Mon.AddDays(1), 10, 20, "ZZSV Closed", "CLOSED", Mon.AddDays(2), 25);
            // ZZSV Closed is a separate account from the one that holds the open lots.
            TestDb.Portfolio("insert into accounts (account) values ('ZZSV Acct'),('ZZSV Closed')");
            // This is the active stop that GetStopLimit and HasStopLimit read: 40 shares at 9.
            TestDb.Portfolio("insert into stoplimits (symbol,stop_limit,shares,stop_type,active) values ('ZZSVG',9,40,'STOP',1)");
            // The dividend of 5 is paid on Wednesday to the account with the open lots.
            TestDb.Portfolio("insert into dividends (symbol,payment_date,account,amount) values ('ZZSVG',@p0,'ZZSV Acct',5)", Mon.AddDays(2));
        }

        /// <summary>
        /// xUnit creates a new instance for each test and calls this afterwards, so every test
        /// starts from the constructor's rows.
        /// </summary>
        public void Dispose()
        {
            foreach (string table in new[] { "trades", "stoplimits", "dividends" })
                TestDb.Portfolio("delete from " + table + " where symbol like 'ZZSV%'");
            TestDb.Portfolio("delete from accounts where account like 'ZZSV%'");
            TestDb.Market("delete from prices where symbol='ZZSVG'");
        }

        private static T Get<T>(string pathAndQuery)
        {
            // Callers end the path with '?', so appending "&token=" still forms a valid query
            // string.
            return ServerTests.Get<T>(pathAndQuery + "&token=" + ServerTests.Token());
        }

        [Fact]
        public void OpenPositionsWithDescription()
        {
            PositionWithDescription position = Get<List<PositionWithDescription>>("portfolio/getopenpositionswithdescription?").Single(x => x.Symbol == "ZZSVG");
            Assert.Equal(40, position.Shares);
            // Exposure is 10*10 + 30*14 = 520 across the two open lots.
            Assert.Equal(520, position.Exposure);
            Assert.Equal("Zz Server Gains", position.CompanyName);
            Assert.Equal("Test rows", position.Description);
        }

        [Fact]
        public void AccountsAndAccountsWithOpenTrades()
        {
            Assert.Equal(new[] { "ZZSV Closed", "ZZSV Acct" }, Get<List<string>>("portfolio/getaccounts?").Where(x => x.StartsWith("ZZSV")));
            // The account whose only trade is closed is listed among accounts but not among
            // accounts with open trades.
            Assert.Equal(new[] { "ZZSV Acct" }, Get<List<string>>("portfolio/getaccountswithopentrades?").Where(x => x.StartsWith("ZZSV")));
        }

        [Fact]
        public void StopLimitOfASymbol()
        {
            StopLimit stopLimit = Get<StopLimit>("portfolio/getstoplimit?symbol=ZZSVG");
            Assert.Equal(9, stopLimit.StopPrice);
            Assert.Equal(40, stopLimit.Shares);
            Assert.Equal("STOP", stopLimit.StopType);

            // A stop with a null type must still come back, with StopType left null.
            TestDb.Portfolio("insert into stoplimits (symbol,stop_limit,shares,stop_type,active) values ('ZZSVT',7,15,null,1)");
            StopLimit untyped = Get<StopLimit>("portfolio/getstoplimit?symbol=ZZSVT");
            Assert.NotNull(untyped);
            Assert.Equal(7, untyped.StopPrice);
            Assert.Null(untyped.StopType);
        }

        [Fact]
        public void OpenLotsCombinedWithTheirParityPrice()
        {
            PortfolioTradesWithParityPrice result = Get<PortfolioTradesWithParityPrice>("portfolio/getportfoliotradeswithparityprice?symbol=ZZSVG");
            // The sold lot drops out; the two Monday lots of one account become 40 at 13, which the close of 14 turns into a gain of 40.
            PortfolioTrade lot = result.Trades.Single();
            Assert.Equal(40, lot.Shares);
            // The two Monday lots combine at a weighted price of 520 / 40 = 13.
            Assert.Equal(13, lot.Price, 6);
            Assert.Equal(13, result.ParityPrice.Close, 6);
            Assert.Equal(Mon.AddDays(3), result.ParityPrice.Date);
        }

        [Fact]
        public void GainLossOfTheDayAgainstThePreviousWithSummaryFirst()
        {
            List<GainLossSummaryItem> items = Get<List<GainLossSummaryItem>>("gainloss/getgainloss?selectedDate=2019-06-05");
            Assert.Equal("Account Summary", items[0].CompanyName);
            // The first item is the account summary, and its gain is the sum of the per-symbol
            // items after it.
            Assert.Equal(items.Skip(1).Sum(x => x.CurrentGainLoss), items[0].CurrentGainLoss, 6);
            // Wednesday: 30 - 30 on the open lots plus the 50 realized, against 20 - 60 - 80 on Tuesday.
            GainLossSummaryItem item = items.Single(x => x.Symbol == "ZZSVG");
            // Wednesday closes at 13: 10*(13 - 10) + 30*(13 - 14) = 0 on the open lots, plus (25 -
            // 20)*10 = 50 realized. Tuesday at 12: 20 - 60 on the open lots and 10*(12 - 20) = -80
            // on the lot still held.
            Assert.Equal(50, item.CurrentGainLoss, 6);
            Assert.Equal(-120, item.PreviousGainLoss, 6);
            // The change is (50 - (-120)) / |-120| * 100.
            Assert.Equal(170 / 120.0 * 100, item.ChangePercent, 6);
            Assert.Equal("ZZ SERVER GAINS", item.CompanyName);
            Assert.True(item.HasStopLimit);

            GainLossSummaryItem closed = Get<List<GainLossSummaryItem>>("gainloss/getgainloss?selectedDate=2019-06-05&account=ZZSV%20Closed").Single(x => x.Symbol == "ZZSVG");
            Assert.Equal(50, closed.CurrentGainLoss, 6);
            // Filtered to the closed account, only its lot counts: 50 on Wednesday and -80 on
            // Tuesday.
            Assert.Equal(-80, closed.PreviousGainLoss, 6);
        }

        [Fact]
        public void GainLossWithDetailOfTheOpenLots()
        {
            List<GainLossSummaryItemDetail> details = Get<List<GainLossSummaryItemDetail>>("gainloss/getgainlosswithdetail?selectedDate=2019-06-05");
            GainLossSummaryItemDetail detail = details.Single(x => x.Symbol == "ZZSVG");
            Assert.Equal(2, detail.Lots);
            Assert.Equal(40, detail.Shares);
            Assert.Equal(520, detail.Exposure);
            // The parity offset price is the same weighted cost of 13 as in the parity-price
            // endpoint.
            Assert.Equal(13, detail.ParityElement.ParityOffsetPrice, 6);
            // The best day of the open lots is Thursday: 560 against 520.
            Assert.Equal(40 / 520.0 * 100, detail.AllTimeGainLossPercent, 6);
            Assert.Equal(14, detail.LatestPrice.Close);
            // The latest close of 14 against the 13 before it gives a change of 1/13.
            Assert.Equal(1 / 13.0, detail.PriceChange, 6);
            // As in the summary, the first detail row's exposure is the sum over the rows after
            // it.
            Assert.Equal(details.Skip(1).Sum(x => x.Exposure), details[0].Exposure, 6);

            // Another account also holds an open lot of ZZSVG: 5 at 12.
            TestDb.Portfolio("insert into trades (symbol,trade_date,shares,price,buysell,account,status,commission) values ('ZZSVG',@p0,5,12,'B','ZZSV Other','OPEN',0)", Mon);
            GainLossSummaryItemDetail account = Get<List<GainLossSummaryItemDetail>>("gainloss/getgainlosswithdetail?selectedDate=2019-06-05&account=ZZSV%20Acct").Single(x => x.Symbol == "ZZSVG");
            // The account filter drops the other account's lot. On Wednesday the two remaining
            // lots net 30 - 30 = 0.
            Assert.Equal(0, account.CurrentGainLoss, 6);
            Assert.Equal(2, account.Lots);
            Assert.Equal(40, account.Shares);
            Assert.Equal(520, account.Exposure);
        }

        [Fact]
        public void CompoundGainLossOfTheLastDaysWithDividends()
        {
            List<GainLossCompoundModel> days = Get<List<GainLossCompoundModel>>("gainloss/getcompoundgainloss?selectedDays=2&includeDividends=true");
            // selectedDays=2 returns the last two priced days, oldest first.
            Assert.Equal(new[] { Mon.AddDays(2), Mon.AddDays(3) }, days.Select(x => x.Date));
            // Active: the open lots only. Total: the 50 realized and the dividend of 5 stay in.
            Assert.Equal(new double[] { 0, 40 }, days.Select(x => x.ActiveGainLoss));
            // Total adds the 50 realized and the dividend of 5 to the active figure: 0 + 55 and 40
            // + 55.
            Assert.Equal(new double[] { 55, 95 }, days.Select(x => x.TotalGainLoss));
            Assert.Equal(new double[] { 5, 5 }, days.Select(x => x.TotalDividends));
            // Without dividends, the totals drop by exactly the 5 paid.
            Assert.Equal(new double[] { 50, 90 }, Get<List<GainLossCompoundModel>>("gainloss/getcompoundgainloss?selectedDays=2&includeDividends=false").Select(x => x.TotalGainLoss));
        }
    }
}
