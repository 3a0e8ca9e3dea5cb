/*
 * Serves headline data to token holders. Each action first asks the shared Authorizations instance
 * whether the token is accepted and returns null if not; otherwise it passes the request straight
 * to HeadlinesDA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using MarketData.MarketDataModel;
using MarketData.DataAccess;



namespace MarketDataServer.Controllers
{
    public class HeadlinesController : ApiController
    {
        public IEnumerable<Headline> GetLatestHeadlines(string token)
        {
            Console.WriteLine($"[{DateTime.Now:G}][HeadlinesController::GetLatestHeadlines]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return HeadlinesDA.GetLatestHeadlines();
        }

        public IEnumerable<string> GetHeadlineDates(string token)
        {
            Console.WriteLine($"[{DateTime.Now:G}][HeadlinesController::GetHeadlineDates]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            var dates = HeadlinesDA.GetHeadlineDates();
            // Keeps at most the first 252 dates, in the order HeadlinesDA returns them; an empty
            // list is returned unchanged.
            if (dates.Count > 0) dates = dates.Take(252).ToList();
            return dates;
        }

        /// <summary>
        /// headlineDate is bound from the request and handed to HeadlinesDA without further checks.
        /// </summary>
        public IEnumerable<Headline> GetHeadlines(string token, DateTime headlineDate)
        {
            Console.WriteLine($"[{DateTime.Now:G}][HeadlinesController::GetHeadliness(DateTime headlineDate)]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return HeadlinesDA.GetHeadlines(headlineDate);
        }
    }
}
