/*
 * Lists the available consumer price index codes and returns the series for one code from
 * ConsumerPriceIndexDA. It returns null whenever the Authorizations singleton rejects the token.
 */
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace MarketDataServer.Controllers
{
    public class PriceIndexController : ApiController
    {
        public IEnumerable<String> GetDistinctPriceIndices(string token)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PriceIndexController::GetDistinctPriceIndices]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return ConsumerPriceIndexDA.GetDistinctIndices();
        }

        public IEnumerable<PriceIndex> GetConsumerPriceIndex(string token, string indexCode)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PriceIndexController::GetOpenPositionsWithDescriptionAsOf]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;

            // The PriceIndices result is returned directly as the enumerable of PriceIndex, so its
            // contents and order are whatever ConsumerPriceIndexDA produced.
            PriceIndices priceIndices = ConsumerPriceIndexDA.GetConsumerPriceIndex(indexCode);
            return priceIndices;
        }
    }
}
