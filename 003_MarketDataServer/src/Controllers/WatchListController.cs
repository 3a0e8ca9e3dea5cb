/*
 * Returns the string entries of a named watch list from WatchListDA, or null when the
 * Authorizations singleton does not accept the token.
 */
using MarketData.DataAccess;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace MarketDataServer.Controllers
{
    public class WatchListController : ApiController
    {
        public IEnumerable<String> GetWatchList(string token, string watchList)
        {
            Console.WriteLine($"[{DateTime.Now:G}][WatchListController::GetWatchList]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            // watchList is passed to WatchListDA as given.
            return WatchListDA.GetWatchList(watchList);
        }
    }
}
