/*
 * Starts the self-hosted Web API on port 8000 of localhost with authorization enabled and routes
 * api/{controller}/{action}/{id} to the controllers. It adds the header handler and serves until
 * ENTER is pressed. It then closes the server and disposes the local price cache.
 */
using System;
using System.Web.Http;
using System.Web.Http.SelfHost;
using MarketData.Cache;
using MarketDataServer.Handlers;

namespace MarketDataServer
{
    class Program
    {
        static readonly Uri _baseAddress = new Uri("http://localhost:8000/");

        static void Main(string[] args)
        {
            Authorization.Authorizations.GetInstance().IsEnabled = true;
            var config = new HttpSelfHostConfiguration(_baseAddress);

            // Because the action is part of the route, a URL names the method directly, for
            // example api/Price/GetPrices with token, symbol and days supplied as query values.
            config.Routes.MapHttpRoute(
                "DefaultApi", "api/{controller}/{action}/{id}",
                new { id = RouteParameter.Optional });

            config.MessageHandlers.Add(new CustomHeaderHandler());

            var server = new HttpSelfHostServer(config);
            server.OpenAsync().Wait();

            Console.WriteLine("Web API Self hosted on " + _baseAddress + " Hit ENTER to exit...");
            Console.ReadLine();
            server.CloseAsync().Wait();
            LocalPriceCache.GetInstance().Dispose();
        }
    }
}
