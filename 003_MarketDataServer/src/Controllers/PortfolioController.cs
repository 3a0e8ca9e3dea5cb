/*
 * Builds portfolio views for token holders, and every action returns null when the Authorizations
 * singleton rejects the token. Open positions are enriched with company name and description.
 * Per-symbol open trades are merged into lots and paired with a parity price computed from the
 * symbol's latest stored price.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

using MarketData.MarketDataModel;
using MarketData.DataAccess;


namespace MarketDataServer.Controllers
{
        public class PortfolioController : ApiController
        {
            /// <summary>
            /// Positions are derived from the currently open trades as of the present moment, and
            /// each position costs one company profile lookup.
            /// </summary>
            public IEnumerable<PositionWithDescription> GetOpenPositionsWithDescription(String token)
            {
                Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetOpenPositionsWithDescriptionAsOf]");
                if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;

                var positionsWithDescriptions = new List<PositionWithDescription>();

                var portfolioTrades = PortfolioDA.GetOpenTrades();
                var positions = portfolioTrades.GetPositions(DateTime.Now);

                foreach (var position in positions)
                {
                    CompanyProfile cp = CompanyProfileDA.GetCompanyProfile(position.Symbol);
                    // A null description is replaced with placeholder text so that every returned
                    // entry carries a description string.
                    if (null == cp.Description) cp.Description = "Description unvailable";
                    positionsWithDescriptions.Add(new PositionWithDescription(position, cp.CompanyName, cp.Description));
                }
                return positionsWithDescriptions;
            }

            public IEnumerable<string> GetAccounts(String token)
            {
                Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetAccounts]");
                if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
                return PortfolioDA.GetAccounts();
            }

            public IEnumerable<string> GetAccountsWithOpenTrades(string token)
            {
                Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetAccountsWithOpenTrades]");
                if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
                return PortfolioDA.GetAccountsWithOpenTrades();
            }

            public StopLimit GetStopLimit(String token, String symbol)
            {
                Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetStopLimit]");
                if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
                StopLimit stopLimit = PortfolioDA.GetStopLimit(symbol);
                return stopLimit;
            }

            public PortfolioTradesWithParityPrice GetPortfolioTradesWithParityPrice(String token, String symbol)
            {
                Console.WriteLine($"[{DateTime.Now:G}][PortfolioController::GetPortfolioTradesWithParityPrice]");
                if (!Authorization.Authorizations.GetInstance().IsAuthorized(token)) return null;
                Price parityPrice = null;
                // The price used is the one stored for this symbol's own latest date, not the
                // overall latest pricing date.
                var latestDate = PricingDA.GetLatestDate(symbol); 
                var price = PricingDA.GetPrice(symbol, latestDate);
                var portfolioTrades = PortfolioDA.GetTradesSymbol(symbol);
                // Null from either the symbol lookup or the open-trade filter ends the call with
                // null, before any lot combining or parity calculation.
                if (null == portfolioTrades) return null;
                portfolioTrades = portfolioTrades.GetOpenTrades();
                if (null == portfolioTrades) return null;
                var portfolioTradesCombined = LotAggregator.CombineLots(portfolioTrades);
                // The parity price is computed from the individual open trades, while the returned
                // trade list is the lot-combined version produced by CombineLots.
                parityPrice = MarketData.Generator.ParityGenerator.GenerateGainLossValue(portfolioTrades, price);
                PortfolioTradesWithParityPrice portfolioTradesWithParityPrice = 
                    new PortfolioTradesWithParityPrice(portfolioTradesCombined, parityPrice);
                return portfolioTradesWithParityPrice;
            }
        }
}
