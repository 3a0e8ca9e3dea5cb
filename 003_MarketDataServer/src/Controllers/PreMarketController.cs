/*
 * Exposes premarket data to token holders: the available markets, the dates stored for one market,
 * and the latest entries for a market and date. Each is fetched from PremarketDA after the shared
 * Authorizations instance accepts the token, with null returned otherwise.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using MarketData.MarketDataModel;
using MarketData.DataAccess;

namespace MarketDataServer.Controllers
{
    public class PreMarketController : ApiController
    {
        public IEnumerable<DateTime> GetAvailableMarketDates(String token, String market)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PreMarketController::GetAvailableMarketDates]{market}");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return PremarketDA.GetAvailableMarketDates(market);
        }

        public IEnumerable<String> GetAvailableMarkets(String token)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PreMarketController::GetAvailableMarkets]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return PremarketDA.GetDistinctMarkets();
        }

        public IEnumerable<PremarketElement> GetLatestPremarketData(String token, String market, DateTime marketDate)
        {
            // The log line records the market and the date in short form even when the token is
            // later rejected.
            Console.WriteLine($"[{DateTime.Now:G}][PreMarketController::GetLatestPremarketData]{market},{marketDate.ToShortDateString()}");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            // The third argument is passed as true on every call from this controller.
            return PremarketDA.GetLatestPremarketData(market, marketDate, true);
        }
    }
}
