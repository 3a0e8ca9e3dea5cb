/*
 * Serves price series, Bollinger bands, the latest pricing date and company names from PricingDA
 * and the Bollinger generator, each only after the shared Authorizations instance accepts the
 * token.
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
    public class PriceController : ApiController
    {
        public IEnumerable<Price> GetPrices(string token, string symbol, int days)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PriceController::GetPrices]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            return PricingDA.GetPrices(symbol, days);
        }

        /// <summary>
        /// dayCount only limits how many prices PricingDA returns; the generator is called with the
        /// fixed value 20 regardless of dayCount.
        /// </summary>
        public BollingerBands GetBollingerBands(string token, string symbol, int dayCount)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PriceController::GetBollingerBands]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            Prices prices = PricingDA.GetPrices(symbol, dayCount);
            BollingerBands bollingerBands = MarketData.Generator.BollingerBandGenerator.GenerateBollingerBands(prices, 20);
            return bollingerBands;
        }

        /// <summary>
        /// DateTime cannot be null, so a rejected token yields DateTime.MinValue instead, and
        /// callers have to test for that value to detect the refusal.
        /// </summary>
        public DateTime  GetLatestPricingDate(string token)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PriceController::GetLatestPricingDate]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return DateTime.MinValue;
            // This overload takes no symbol, unlike the per-symbol GetLatestDate used in
            // PortfolioController.
            DateTime latestDate = PricingDA.GetLatestDate();
            return latestDate;
        }

        public String GetCompanyNameForSymbol(string token, string symbol)
        {
            Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetCompanyNameForSymbol]");
            if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
            String symbolName = PricingDA.GetNameForSymbol(symbol);
            return symbolName;
        }
    }
}
