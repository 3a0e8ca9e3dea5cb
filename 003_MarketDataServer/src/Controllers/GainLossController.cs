/*
 * Serves portfolio gain and loss figures as Web API actions, each returning null when the token
 * fails authorization. The summary actions keep the trades made on or before the selected date,
 * optionally only one account's, and build one row per position from them. The detail actions then
 * enrich each row with lot count, shares, exposure, dividend figures, break-even parity and a
 * one-day price change. Both kinds put an "Account Summary" row first that totals the rows below
 * it. The compound action pairs the active and total gain/loss series over all trades and can trim
 * the result to the most recent entries. The only instance state is the gain/loss generator reused
 * by the detail actions.
 */
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.Generator.GainLoss;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.Utils;
using MarketDataServer.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace MarketDataServer.Controllers
{
    public class GainLossController : ApiController
    {
        /// <summary>
        /// Shared by both detail actions, which rebuild it if it is ever null; Web API by default
        /// creates a controller per request, so it is not kept between requests.
        /// </summary>
        ActiveGainLossGenerator gainLossGenerator = new ActiveGainLossGenerator();
        /// <summary>
        /// Gets the portfolio trades with gain loss.
        /// </summary>
        /// <returns>The portoflio trades with gain loss.</returns>

        public IEnumerable<GainLossSummaryItem> GetGainLoss(String token, DateTime selectedDate)
        {
            // Writes a timestamped trace line to the console before any other work, so each call
            // is logged even when authorization then fails.
            Console.WriteLine(String.Format("[{0:G}][GainLossController::GetGainLoss]" +
                "(String token, DateTime selectedDate)", DateTime.Now));

            // An unauthorized caller gets the default of a reference type, which is null, not an
            // empty list; the braced block that follows is only a scope and runs whenever the
            // token passes.
            if (!Authorizations.GetInstance().IsAuthorized(token))
                return default(IEnumerable<GainLossSummaryItem>);
            {

                // Refreshes the local price cache before the collection is built, so the gain/loss
                // values below use the latest cached prices.
                LocalPriceCache.GetInstance().Refresh();
                PortfolioTrades trades = PortfolioDA.GetTrades();
                // Only trades dated on or before selectedDate take part, so a past date gives the
                // portfolio as it stood then.
                PortfolioTrades portfolioTrade = trades.GetTradesOnOrBefore(selectedDate);
                var result =
                      new GainLossSummaryItemCollection(portfolioTrade, selectedDate);
                var accountSummary = new GainLossSummaryItem();
                accountSummary.Symbol = "";
                accountSummary.CompanyName = "Account Summary";
                // The totals are taken before the summary row is inserted, so that row is never
                // counted in its own sums.
                if (result != null && result.Count > 0)
                {
                    accountSummary.Date = result.Min(x => x.Date);
                    accountSummary.Change = result.Sum(x => x.Change);
                    accountSummary.CurrentGainLoss = result.Sum(x => x.CurrentGainLoss);

                    accountSummary.PreviousGainLoss = result.Sum(x => x.PreviousGainLoss);
                    // Example: CurrentGainLoss 1200 and PreviousGainLoss 1000 give (1200 - 1000) /
                    // 1000 * 100 = 20. Dividing by the absolute value keeps the sign of the change
                    // when the previous total is negative: -500 against -1000 gives +50. When
                    // PreviousGainLoss sums to zero, the double division yields infinity or NaN
                    // rather than throwing.
                    accountSummary.ChangePercent = (accountSummary.CurrentGainLoss - accountSummary.PreviousGainLoss)
                        / Math.Abs(accountSummary.PreviousGainLoss) * 100;
                }
                else
                {
                    // With no positions, the summary row is dated on the selected date and every
                    // amount is zero, so callers still receive a one-row list.
                    accountSummary.Date = selectedDate;
                    accountSummary.Change = 0.0;
                    accountSummary.CurrentGainLoss = 0.0;

                    accountSummary.PreviousGainLoss = 0.0;

                    accountSummary.ChangePercent = 0.0;
                }
                // Clients get the aggregate at index zero, followed by the per-position rows in
                // the collection's own order.
                result.Insert(0, accountSummary);
                return result;
            }
        }
        public IEnumerable<GainLossSummaryItem> GetGainLoss(String token, DateTime selectedDate, String account)
        {
            Console.WriteLine(String.Format("[{0:G}][GainLossController::GetGainLoss]" +
               "(String token, DateTime selectedDate,String account)", DateTime.Now));
            // Unlike the other actions, this one refreshes the cache before the token check, so
            // the refresh also happens for unauthorized calls.
            LocalPriceCache.GetInstance().Refresh();
            if (!Authorizations.GetInstance().IsAuthorized(token))
                return default(IEnumerable<GainLossSummaryItem>);
            PortfolioTrades trades = PortfolioDA.GetTrades();
            // Keeps only trades whose Account is an exact, case-sensitive match for the account
            // argument; the date filter is applied after this.
            trades = new PortfolioTrades(trades.Where(x => x.Account.Equals(account)).ToList());
            PortfolioTrades portfolioTrade = trades.GetTradesOnOrBefore(selectedDate);
            var result =
                  new GainLossSummaryItemCollection(portfolioTrade, selectedDate);
            var accountSummary = new GainLossSummaryItem();
            accountSummary.Symbol = "";
            accountSummary.CompanyName = "Account Summary";
            if (result != null && result.Count > 0)
            {
                // The aggregation below matches the unfiltered overload, but totals only the
                // chosen account's rows.
                accountSummary.Date = result.Min(x => x.Date);
                accountSummary.Change = result.Sum(x => x.Change);
                accountSummary.CurrentGainLoss = result.Sum(x => x.CurrentGainLoss);

                accountSummary.PreviousGainLoss = result.Sum(x => x.PreviousGainLoss);
                accountSummary.ChangePercent = (accountSummary.CurrentGainLoss - accountSummary.PreviousGainLoss)
                    / Math.Abs(accountSummary.PreviousGainLoss) * 100;
            }
            else
            {
                accountSummary.Date = selectedDate;
                accountSummary.Change = 0.0;
                accountSummary.CurrentGainLoss = 0.0;

                accountSummary.PreviousGainLoss = 0.0;

                accountSummary.ChangePercent = 0.0;
            }
            result.Insert(0, accountSummary);
            return result;
        }

        /// <summary>
        /// Gets the portfolio trades with gain loss detail.
        /// </summary>
        /// <returns>The portoflio trades with gain loss detail.</returns>
        public IEnumerable<GainLossSummaryItemDetail> GetGainLossWithDetail(String token,DateTime selectedDate)
        {
            Console.WriteLine(String.Format("[{0:G}][GainLossController::GetGainLossWithDetail]" +
                "(String token, DateTime selectedDate)", DateTime.Now));
            if (!Authorizations.GetInstance().IsAuthorized(token))
                return default(IEnumerable<GainLossSummaryItemDetail>);
            {
                LocalPriceCache.GetInstance().Refresh();
                PortfolioTrades trades = PortfolioDA.GetTrades();
                // The summary rows come from the date-filtered trades, but the lot data added
                // below comes from each symbol's currently open trades, whatever the selected
                // date.
                PortfolioTrades portfolioTrade = trades.GetTradesOnOrBefore(selectedDate);
                var result =
                      new GainLossSummaryItemCollection(portfolioTrade, selectedDate);
                var details = new List<GainLossSummaryItemDetail>();
                foreach (var item in result)
                {
                    var detail = new MarketData.MarketDataModel.GainLossSummaryItemDetail(item);
                    // The double assignment also rebinds trades to this symbol's open lots, so the
                    // weighted dividend yield on the next line comes from those lots alone.
                    var openTrades = trades = PortfolioDA.GetOpenTradesSymbol(item.Symbol);
                    var adjustedDividendYield = trades.GetWeightAdjustedDividendYield();
                    var latestDate = MarketData.DataAccess.PricingDA.GetLatestDate(item.Symbol);
                    // Positions with no open lots are skipped, so the detail list can be shorter
                    // than the summary collection and leaves out closed positions.
                    if (openTrades is null || 0 == openTrades.Count)
                        continue;
                    var shares = openTrades.Cast<PortfolioTrade>().Select(trade => trade.Shares).Sum();
                    var exposure = openTrades.Sum(x => x.Exposure());
                    if (null == gainLossGenerator)
                       gainLossGenerator = new ActiveGainLossGenerator();
                    var allGainLoss = gainLossGenerator.GenerateGainLoss(openTrades);
                    // Picks the lot-level entry with the highest GainLossPercent as the all-time
                    // best; descending order puts it first.
                    var allTimeGainLoss = allGainLoss.OrderByDescending(x => x.GainLossPercent).FirstOrDefault();

                    detail.Lots = openTrades.Count;
                    detail.Shares = shares;
                    detail.Exposure = exposure;
                    // A NaN yield leaves DividendYield and AnnualDividend at their defaults.
                    // Otherwise, for example, an exposure of 10000 at a yield of 0.03 gives an
                    // AnnualDividend of 300.
                    if (!Double.IsNaN(adjustedDividendYield))
                    {
                        detail.DividendYield = adjustedDividendYield;
                        detail.AnnualDividend = exposure * adjustedDividendYield;
                    }
                    var parity = ParityGenerator.GenerateBreakEven(item.Symbol);
                    detail.ParityElement = parity;
                    // The all-time fields are filled only when a break-even parity could be
                    // generated for the symbol.
                    if (null != parity)
                    {
                        detail.AllTimeGainLossPercent = allTimeGainLoss.GainLossPercent;
                        // GainLossPercent is divided by 100 before subtracting, so 25 becomes 0.25
                        // and is compared with ParityOffsetPercent as a fraction.
                        detail.PercentDistanceFromAllTimeGainLossPercent = parity.ParityOffsetPercent - allTimeGainLoss.GainLossPercent / 100;

                    }
                    var dateGen = new DateGenerator();
                    // The comparison price is taken from the business day before the symbol's
                    // latest priced date, not from the selected date.
                    var previousPriceDate = dateGen.FindPrevBusinessDay(latestDate);
                    var latestPrice = PricingDA.GetPrice(item.Symbol, latestDate);
                    var previousPrice = PricingDA.GetPrice(item.Symbol, previousPriceDate);
                    // If no price exists for that previous day while the latest price does, the
                    // search steps back one more business day, and only once.
                    if ((null == previousPrice) && (null != latestPrice))
                    {
                        previousPriceDate = dateGen.FindPrevBusinessDay(previousPriceDate);
                        previousPrice = PricingDA.GetPrice(item.Symbol, previousPriceDate);
                    }
                    if ((null != latestPrice) && (null != previousPrice))
                    {
                        // The change is a fraction, not a percentage: closes of 105 and 100 give
                        // (105 - 100) / 100 = 0.05. If either price is still missing, LatestPrice
                        // and PriceChange keep their defaults.
                        var priceChange = (latestPrice.Close - previousPrice.Close) / previousPrice.Close;
                        detail.LatestPrice = latestPrice;
                        detail.PriceChange = priceChange;
                    }
                    details.Add(detail);

                }
                // The detail summary totals only the rows that were kept, so symbols skipped for
                // having no open lots do not add to it.
                var accountSummary = new MarketData.MarketDataModel.GainLossSummaryItemDetail();
                accountSummary.Symbol = "";
                accountSummary.CompanyName = "Account Summary";
                if (details != null && details.Count > 0)
                {
                    accountSummary.Date = details.Min(x => x.Date);

                    accountSummary.Exposure = details.Sum(x => x.Exposure);
                    accountSummary.Change = details.Sum(x => x.Change);
                    accountSummary.CurrentGainLoss = details.Sum(x => x.CurrentGainLoss);

                    accountSummary.PreviousGainLoss = details.Sum(x => x.PreviousGainLoss);

                    accountSummary.ChangePercent = (accountSummary.CurrentGainLoss - accountSummary.PreviousGainLoss)
                        / Math.Abs(accountSummary.PreviousGainLoss) * 100;
                    // An empty Price and a zero PriceChange give the summary row price fields that
                    // are not null, because it stands for no single symbol.
                    accountSummary.LatestPrice = new Price();
                    accountSummary.PriceChange = 0;
                }
                else
                {
                    accountSummary.Date = selectedDate;

                    accountSummary.Change = 0.0;
                    accountSummary.CurrentGainLoss = 0.0;

                    accountSummary.PreviousGainLoss = 0.0;

                    accountSummary.ChangePercent = 0.0;
                    accountSummary.LatestPrice = new Price();
                    accountSummary.PriceChange = 0;
                }
                details.Insert(0, accountSummary);
                return details;
            }
        }

        public IEnumerable<GainLossSummaryItemDetail> GetGainLossWithDetail(String token, DateTime selectedDate, String account)
        {
            Console.WriteLine(String.Format("[{0:G}][GainLossController::GetGainLossWithDetail]" +
                "(String token, DateTime selectedDate,String account)", DateTime.Now));
            if (!Authorizations.GetInstance().IsAuthorized(token))
                return default(IEnumerable<GainLossSummaryItemDetail>);
            {
                LocalPriceCache.GetInstance().Refresh();
                PortfolioTrades trades = PortfolioDA.GetTrades();
                // Account filtering works as in the summary overload. The open lots below are
                // narrowed to the same account, so lot counts, shares and exposure cover only that
                // account.
                trades = new PortfolioTrades(trades.Where(x => x.Account.Equals(account)).ToList());
                PortfolioTrades portfolioTrade = trades.GetTradesOnOrBefore(selectedDate);
                
                var result =
                      new GainLossSummaryItemCollection(portfolioTrade, selectedDate);
                var details = new List<GainLossSummaryItemDetail>();
                foreach (var item in result)
                {
                    var detail = new MarketData.MarketDataModel.GainLossSummaryItemDetail(item);
                    // The open lots are looked up by symbol and then narrowed to the account
                    // passed in.
                    PortfolioTrades openTrades = new PortfolioTrades(PortfolioDA.GetOpenTradesSymbol(item.Symbol).Where(x => x.Account.Equals(account)).ToList());
                    // The weighted dividend yield comes from the account-filtered open lots, not
                    // from all open lots of the symbol.
                    var adjustedDividendYield = openTrades.GetWeightAdjustedDividendYield();
                    
                    var latestDate = MarketData.DataAccess.PricingDA.GetLatestDate(item.Symbol);
                    // The null test cannot succeed here, because openTrades was just constructed;
                    // only the empty case skips the symbol.
                    if (openTrades is null || 0 == openTrades.Count)
                        continue;
                    var shares = openTrades.Cast<PortfolioTrade>().Select(trade => trade.Shares).Sum();
                    var exposure = openTrades.Sum(x => x.Exposure());
                    if (null == gainLossGenerator)
                        gainLossGenerator = new ActiveGainLossGenerator();
                    var allGainLoss = gainLossGenerator.GenerateGainLoss(openTrades);
                    // As in the unfiltered overload, the best lot is the one with the highest
                    // GainLossPercent, now among this account's open lots only.
                    var allTimeGainLoss = allGainLoss.OrderByDescending(x => x.GainLossPercent).FirstOrDefault();
            
                    detail.Lots = openTrades.Count;
                    detail.Shares = shares;
                    detail.Exposure = exposure;
                    if (!Double.IsNaN(adjustedDividendYield))
                    {
                        detail.DividendYield = adjustedDividendYield;
                        detail.AnnualDividend = exposure * adjustedDividendYield;
                    }
                    var parity = ParityGenerator.GenerateBreakEven(item.Symbol);
                    detail.ParityElement = parity;
                    if (null != parity)
                    {
                        detail.AllTimeGainLossPercent = allTimeGainLoss.GainLossPercent;
                        detail.PercentDistanceFromAllTimeGainLossPercent = parity.ParityOffsetPercent - allTimeGainLoss.GainLossPercent / 100;

                    }
                    var dateGen = new DateGenerator();
                    var previousPriceDate = dateGen.FindPrevBusinessDay(latestDate);
                    var latestPrice = PricingDA.GetPrice(item.Symbol, latestDate);
                    var previousPrice = PricingDA.GetPrice(item.Symbol, previousPriceDate);
                    // The same single fallback step as the unfiltered detail action, used when the
                    // previous business day has no price.
                    if ((null == previousPrice) && (null != latestPrice))
                    {
                        previousPriceDate = dateGen.FindPrevBusinessDay(previousPriceDate);
                        previousPrice = PricingDA.GetPrice(item.Symbol, previousPriceDate);
                    }
                    if ((null != latestPrice) && (null != previousPrice))
                    {
                        var priceChange = (latestPrice.Close - previousPrice.Close) / previousPrice.Close;
                        detail.LatestPrice = latestPrice;
                        detail.PriceChange = priceChange;
                    }
                    details.Add(detail);

                }
                var accountSummary = new GainLossSummaryItemDetail();
                accountSummary.Symbol = "";
                accountSummary.CompanyName = "Account Summary";
                // Totals, including Exposure, cover only rows that kept at least one open lot in
                // this account.
                if (details != null && details.Count > 0)
                {
                    accountSummary.Date = details.Min(x => x.Date);

                    accountSummary.Exposure = details.Sum(x => x.Exposure);
                    accountSummary.Change = details.Sum(x => x.Change);
                    accountSummary.CurrentGainLoss = details.Sum(x => x.CurrentGainLoss);

                    accountSummary.PreviousGainLoss = details.Sum(x => x.PreviousGainLoss);

                    accountSummary.ChangePercent = (accountSummary.CurrentGainLoss - accountSummary.PreviousGainLoss)
                        / Math.Abs(accountSummary.PreviousGainLoss) * 100;
                    accountSummary.LatestPrice = new Price();
                    accountSummary.PriceChange = 0;
                }
                else
                {
                    accountSummary.Date = selectedDate;

                    accountSummary.Change = 0.0;
                    accountSummary.CurrentGainLoss = 0.0;

                    accountSummary.PreviousGainLoss = 0.0;

                    accountSummary.ChangePercent = 0.0;
                    accountSummary.LatestPrice = new Price();
                    accountSummary.PriceChange = 0;
                }
                // As in the other actions, the aggregate row is placed first, after the totals
                // have been computed.
                details.Insert(0, accountSummary);
                return details;
            }
        }

        public GainLossCompoundModelCollection GetCompoundGainLoss(string token, int selectedDays, bool includeDividends)
        {
            Console.WriteLine(String.Format("[{0:G}][GainLossController::GetCompundGainLoss]" +
                "(String token, int days)", DateTime.Now));
            if (!Authorizations.GetInstance().IsAuthorized(token))
                return default(GainLossCompoundModelCollection);
            LocalPriceCache.GetInstance().Refresh();
            // Dividends stay null unless includeDividends is true, and that null decides which
            // total gain/loss generator runs below.
            DividendPayments dividends = null;
            PortfolioTrades trades = PortfolioDA.GetTrades();
            var generator = new GainLossGenerator();
            if (includeDividends)
                dividends = DividendPaymentDA.GetDividendPayments();

            var activeGen = new MarketData.Generator.GainLoss.ActiveGainLossGenerator();
            // The active gain/loss is generated from all trades with no date or account filter.
            GainLossCollection gainLoss = activeGen.GenerateGainLoss(trades);
            TotalGainLossCollection totalGainLoss = null;
            // With dividends, the total series includes dividend payments; without them, it
            // reflects trade gains and losses alone.
            if (!(null == dividends))
                totalGainLoss = generator.GenerateTotalGainLossWithDividends(trades,dividends);
            else
                totalGainLoss = generator.GenerateTotalGainLoss(trades);
            GainLossCompoundModelCollection items = null;

            // The compound collection pairs the active series with the total series.
            items = new GainLossCompoundModelCollection(gainLoss, totalGainLoss);
            // A selectedDays of -1 returns the whole series untrimmed.
            if (-1 == selectedDays) return items;
            // Example: 300 entries and selectedDays 90 give skipCnt 210, so the last 90 entries
            // are kept. Any other negative value, such as -5, gives skipCnt 305, and Skip then
            // returns an empty collection.
            var skipCnt = items.Count - selectedDays;
            // When more days are requested than exist, the full series is returned instead of a
            // shorter slice.
            if (skipCnt < 0) return items;
            return new GainLossCompoundModelCollection(items.Skip(skipCnt).ToList());
        }
    }
}
