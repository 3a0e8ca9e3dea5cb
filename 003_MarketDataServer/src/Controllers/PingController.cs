/*
 * Answers a request to the ping action with true and a log line, without asking for a token.
 */
using MarketData.DataAccess;
using System;
using System.Net.Http;
using System.Web.Http;

namespace MarketDataServer.Controllers
{
    public class PingController : ApiController
    {
        public bool GetPing()
        {
            Console.WriteLine($"[{DateTime.Now:G}][PingController::GetPing]");
            return true;
        }
    }
}
