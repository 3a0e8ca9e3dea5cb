using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketDataServer.Authorization;
using MarketDataServer.Handlers;
using Newtonsoft.Json;
using Xunit;

namespace MarketData.Tests
{
    public class ServerTests
    {
        // GET through Web API as Program sets it up (route, CORS handler, authorization on), in process.
        private static T Get<T>(string pathAndQuery)
        {
            Authorizations.GetInstance().IsEnabled = true;
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
            config.MessageHandlers.Add(new CustomHeaderHandler());
            using (HttpServer server = new HttpServer(config))
            using (HttpClient client = new HttpClient(server))
            {
                HttpResponseMessage response = client.GetAsync("http://localhost:8000/api/" + pathAndQuery).Result;
                Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        // "oaj`" is the user jdoe XOR-ed with 5, as AuthorizationController expects it.
        private static string Token()
        {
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
            Assert.Null(Get<string>("authorization/gettoken?user=jdoe"));
            Assert.Null(Get<string>("authorization/gettoken?user=nobody"));
        }

        [Fact]
        public void RequestWithoutValidTokenGetsNothing()
        {
            StoreWatchList();
            Assert.NotEmpty(Get<List<string>>("watchlist/getwatchlist?watchList=ZZSV%20List&token=" + Token()));
            Assert.Null(Get<List<string>>("watchlist/getwatchlist?watchList=ZZSV%20List&token=" + Guid.NewGuid()));
            Assert.Null(Get<List<string>>("headlines/getheadlinedates?token=bogus"));
            Assert.Null(Get<List<string>>("premarket/getavailablemarkets?token=bogus"));
            Assert.Null(Get<List<string>>("priceindex/getdistinctpriceindices?token=bogus"));
            Assert.Null(Get<List<Price>>("price/getprices?symbol=ZZSVP&days=5&token=bogus"));
            Assert.Equal(DateTime.MinValue, Get<DateTime>("price/getlatestpricingdate?token=bogus"));
        }

        [Fact]
        public void HeadlinesLatestDatesAndByDate()
        {
            DateTime day = new DateTime(2098, 3, 4);
            TestDb.Market("delete from headlines where symbol like 'ZZSV%'");
            TestDb.Market("delete from securitymaster where symbol in ('ZZSVA','ZZSVB')");
            TestDb.Market("insert into securitymaster (symbol,company) values ('ZZSVA','Zz Server A'),('ZZSVB','Zz Server B')");
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVA", day, "ZZSV first", day.AddHours(9));
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVB", day, "ZZSV second", day.AddHours(10));
            TestDb.Market("insert into headlines (symbol,asof,headline,source,modified) values (@p0,@p1,@p2,'Test',@p3)", "ZZSVA", day.AddDays(-1), "ZZSV older", day.AddHours(-12));
            try
            {
                string token = Token();
                List<Headline> latest = Get<List<Headline>>("headlines/getlatestheadlines?token=" + token);
                Assert.Equal(new[] { "ZZSV second", "ZZSV first" }, latest.Select(x => x.Entry));
                Assert.Equal("Zz Server B", latest[0].CompanyName);

                List<string> dates = Get<List<string>>("headlines/getheadlinedates?token=" + token);
                Assert.Equal(new[] { day.ToShortDateString(), day.AddDays(-1).ToShortDateString() }, dates.Take(2));

                List<Headline> older = Get<List<Headline>>("headlines/getheadlines?headlineDate=2098-03-03&token=" + token);
                Assert.Equal("ZZSV older", older.Single().Entry);
            }
            finally
            {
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
            Assert.Equal(new[] { new DateTime(2098, 3, 4), new DateTime(2098, 3, 3) },
                Get<List<DateTime>>("premarket/getavailablemarketdates?market=ZZSV%20Market&token=" + token));
            // The 5 PM row lies after the 16:30 close and is left out; the rest come oldest first.
            List<PremarketElement> data = Get<List<PremarketElement>>("premarket/getlatestpremarketdata?market=ZZSV%20Market&marketDate=2098-03-04&token=" + token);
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
            Assert.Equal(new[] { 301.25, 300.5 }, series.Select(x => x.Value));
            Assert.Equal(new DateTime(2098, 2, 1), series[0].AsOf);
        }

        private static void StoreWatchList()
        {
            TestDb.Portfolio("delete wl from watchlist wl join watchlists wls on wl.watch_list_id=wls.watch_list_id where wls.watch_list_name like 'ZZSV%'");
            TestDb.Portfolio("delete from watchlists where watch_list_name like 'ZZSV%'");
            TestDb.Portfolio("insert into watchlists (watch_list_name) values ('ZZSV List'),('ZZSV Other')");
            TestDb.Portfolio("insert into watchlist (watch_list_id,symbol) select watch_list_id,@p0 from watchlists where watch_list_name=@p1", "ZZSVB", "ZZSV List");
            TestDb.Portfolio("insert into watchlist (watch_list_id,symbol) select watch_list_id,@p0 from watchlists where watch_list_name=@p1", "ZZSVA", "ZZSV List");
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
            Assert.Equal("ZZ SERVER PRICES", Get<string>("price/getcompanynameforsymbol?symbol=ZZSVP&token=" + Token()));
        }

        [Fact]
        public void BollingerBandsOverTwentyCloses()
        {
            StorePrices();
            try
            {
                List<BollingerBandElement> bands = Get<List<BollingerBandElement>>("price/getbollingerbands?symbol=ZZSVP&dayCount=21&token=" + Token());
                // Only the two newest days have 20 closes behind them; closes 2..21 give mean 11.5, sample deviation sqrt(35).
                Assert.Equal(2, bands.Count);
                Assert.Equal(new DateTime(2098, 1, 21), bands[0].Date);
                Assert.Equal(11.5, bands[0].SMAN, 4);
                Assert.Equal(Math.Sqrt(35), bands[0].StDevN, 4);
                Assert.Equal(11.5 + 2 * Math.Sqrt(35), bands[0].K, 4);
                Assert.Equal(11.5 - 2 * Math.Sqrt(35), bands[0].L, 4);
                Assert.Equal(11.5 + Math.Sqrt(35), bands[0].KL1, 4);
                Assert.Equal(11.5 - Math.Sqrt(35), bands[0].LP1, 4);
                Assert.Equal(10.5, bands[1].SMAN, 4);
            }
            finally
            {
                TestDb.Market("delete from prices where symbol='ZZSVP'");
            }
        }
    }
}
