/*
 * Holds a list of portfolio trades and derives views from it: sub-lists filtered by date, account,
 * symbol or status, per-symbol positions, exposure sums, a dividend yield weighted by exposure and
 * a gain/loss at a given price. Most filters build a new PortfolioTrades and leave this list
 * unchanged, so calls can be chained, for example FilterAccount followed by GetOpenTradesOn.
 * GetOpenTradesOn, GetClosedTradesOn and the private price helpers treat a SellDate equal to
 * Utility.Epoch as unsold. Other methods read the trade's IsOpen, IsClosed or Status values
 * instead. GetOpenTradeDates ignores this list and loads its own trades and pricing dates through
 * PortfolioDA and PricingDA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.DataAccess;
using MarketData.Generator;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Inherits List&lt;PortfolioTrade&gt;, so callers can also Add, Remove and index directly;
    /// none of the methods below reorder the underlying list.
    /// </summary>
    public class PortfolioTrades : List<PortfolioTrade>
    {
        public PortfolioTrades() { }
        /// <summary>
        /// Copies the given trades one by one in order; a null argument leaves the collection empty
        /// instead of throwing.
        /// </summary>
        public PortfolioTrades(List<PortfolioTrade> trades) 
        {
            if (trades == null)
                return;

            for (int i = 0; i < trades.Count; i++)
                Add(trades[i]);
        }

        public double GetWeightAdjustedDividendYield() 
        {
            // Keeps only trades whose IsOpen is true, so closed trades add neither yield nor
            // weight.
            PortfolioTrades openTrades = new PortfolioTrades(
                (List<PortfolioTrade>)this.Cast<PortfolioTrade>().Where(portfolioTrade => portfolioTrade.IsOpen).ToList());
            // Total exposure covers every open trade, including ones later skipped for lacking a
            // yield, so the weights are not renormalized. With open exposures 300 and 100 and
            // yields 0.02 and 0.04, the result is 0.02*0.75 + 0.04*0.25 = 0.025.
            double totalExposure = openTrades.Sum(x => x.Exposure());
            // Stays NaN, and is returned as NaN, when there are no open trades or none of them has
            // a yield.
            double digValue = double.NaN;

            foreach (PortfolioTrade portfolioTrade in openTrades)
            {
                // The price passed to GetDividendYield carries the trade's own Price as Close and
                // the current time as Date.
                Price price = new Price();
                price.Close = portfolioTrade.Price;
                price.Date = DateTime.Now;
                double dividendYield = DividendHistoryGenerator.GetDividendYield(portfolioTrade.Symbol, price);
                if (double.IsNaN(dividendYield))
                    continue;

                // The first trade with a yield switches the accumulator from NaN to zero before
                // adding.
                if(double.IsNaN(digValue))
                    digValue = 0.0;

                digValue += (dividendYield * (portfolioTrade.Exposure() / totalExposure));
            }

            return digValue;
        }
        /// <summary>
        /// Distinct symbols, matched case-sensitively and sorted with the default string comparer;
        /// a new list is built on every read.
        /// </summary>
        public List<String> Symbols
        {
            get 
            { 
                List<String> symbols = new List<String>();
                foreach (PortfolioTrade trade in this)
                    symbols.Add(trade.Symbol);

                symbols = symbols.Distinct().ToList();
                symbols.Sort();
                return symbols;
            }
        }

        /// <summary>
        /// Returns one entry per symbol, in Symbols order; an entry is null for any symbol with no
        /// trade held on asOf, because GetPosition returns null then.
        /// </summary>
        public List<Position> GetPositions(DateTime asOf) 
        {
            List<Position> positions = new List<Position>();
            List<String> symbols = Symbols;
            foreach (String symbol in symbols)
                positions.Add(GetPosition(symbol, asOf));
            return positions;
        }
        /// <summary>
        /// Counts a trade as held on asof if it was bought by then and is open or closed after
        /// asof. The symbol match is case-sensitive.
        /// </summary>
        public Position GetPosition(String symbol, DateTime asof) 
        {
            List<PortfolioTrade> openTrades = new List<PortfolioTrade>();
            for (int i = 0; i < Count; i++) 
            {
                PortfolioTrade portfolioTrade = this[i];
                if (!portfolioTrade.Symbol.Equals(symbol))
                    continue;
                if (portfolioTrade.IsOpen && portfolioTrade.TradeDate<=asof)
                {
                    openTrades.Add(portfolioTrade);
                    continue;
                }

                // A closed trade still counts while asof is on or after its TradeDate and before
                // its SellDate.
                if (portfolioTrade.IsClosed && portfolioTrade.TradeDate<=asof && portfolioTrade.SellDate>asof)
                    openTrades.Add(portfolioTrade);
            }

            if (openTrades.Count == 0) 
                return null;

            Position position = new Position();
            position.Symbol = symbol;
            // Exposure is the cost basis, Shares times Price, summed over the matched trades: 10
            // shares at 20 plus 5 at 30 give 15 shares and an exposure of 350.
            position.Shares = openTrades.Sum(x => x.Shares);
            position.Exposure = openTrades.Sum(x => x.Shares * x.Price);
            return position;
        }

        /// <summary>
        /// Sums the Exposure of every trade, open or closed.
        /// </summary>
        public double Exposure() { return this.Sum(x => x.Exposure()); }
        /// <summary>
        /// Distinct account names, matched with exact case through the dictionary keys and then
        /// sorted; a null Account throws when used as a key.
        /// </summary>
        public List<String> Accounts
        {
            get 
            {
                Dictionary<String, String> values = new Dictionary<string, string>();
                List<String> accounts = new List<string>();
                foreach (PortfolioTrade trade in this)
                {
                    if (!values.ContainsKey(trade.Account))
                        values.Add(trade.Account, trade.Account);
                }
                accounts = new List<string>(values.Values); 
                accounts.Sort();      
                return accounts;
            }
        }
        /// <summary>
        /// Enumerable.Min throws InvalidOperationException on an empty collection.
        /// </summary>
        public DateTime GetMinTradeDate() { return this.Min(x => x.TradeDate); }

        /// <summary>
        /// Uppercases the argument before matching, so only trades whose Symbol is stored in upper
        /// case are found; when nothing matches, Min throws InvalidOperationException.
        /// </summary>
        public DateTime GetMinTradeDate(String symbol) 
        {
            DateTime dt = Utility.Epoch;
            symbol = symbol.ToUpper();
            dt = this.Where(portfolioTrade => portfolioTrade.Symbol.Equals(symbol)).Select(portfolioTrade => portfolioTrade.TradeDate).Min();
            return dt;
        }

        /// <summary>
        /// Keeps trades whose TradeDate is on or before date, whether or not they have since been
        /// sold.
        /// </summary>
        public PortfolioTrades GetTradesOnOrBefore(DateTime date) 
        {
            PortfolioTrades trades = new PortfolioTrades();
            foreach (PortfolioTrade trade in this)
            {
                if (date>= trade.TradeDate)
                    trades.Add(trade);
            }
            return trades;
        }

        /// <summary>
        /// Drops trades whose Status is exactly CLOSED and whose SellDate falls on the same
        /// calendar day as closingDate, comparing dates without times.
        /// </summary>
        public PortfolioTrades RemoveClosedTradesWhereClosedOn(DateTime closingDate) 
        {
            List<PortfolioTrade> list = (List<PortfolioTrade>)this.Cast<PortfolioTrade>().Where(portfolioTrade => portfolioTrade.Status.Equals("CLOSED") && portfolioTrade.SellDate.Date.Equals(closingDate.Date)).ToList();
            // When nothing matches, this same instance is returned rather than a copy, so changes
            // to the result also change this list.
            if (list == null || list.Count == 0)
                return this;

            // Except uses default equality and yields distinct elements, so a trade object listed
            // twice appears only once in the result.
            PortfolioTrades trades = new PortfolioTrades(this.Except(list).ToList());
            return trades;
        }

        /// <summary>
        /// A trade is open from its TradeDate, inclusive, up to its SellDate, exclusive: one bought
        /// on day D and sold on day D+3 is open on D, D+1 and D+2 but not on D+3. An Epoch SellDate
        /// means unsold, so such a trade stays open for every date from its TradeDate on.
        /// </summary>
        public PortfolioTrades GetOpenTradesOn(DateTime date) { 
            PortfolioTrades trades = new PortfolioTrades();
            foreach (PortfolioTrade trade in this)
            {
                if (Utility.Epoch.Equals(trade.SellDate)) 
                {
                    if (date>=trade.TradeDate)
                        trades.Add(trade);
                    continue;
                }

                if (date >= trade.TradeDate && date < trade.SellDate)
                    trades.Add(trade);
            }

            return trades;
        }

        /// <summary>
        /// Matches SellDate to date with full DateTime equality, so a time part on either side
        /// prevents a match; unsold trades with an Epoch SellDate are skipped first.
        /// </summary>
        public PortfolioTrades GetClosedTradesOn(DateTime date)
        {
            PortfolioTrades trades = new PortfolioTrades();
            foreach (PortfolioTrade trade in this) 
            {
                if(Utility.Epoch.Equals(trade.SellDate))
                    continue;
                if (trade.SellDate.Equals(date))
                {
                    trades.Add(trade);
                }
            }

            return trades;
        }
        
        /// <summary>
        /// Loads all trades, walks every pricing date from the earliest trade date and keeps the
        /// dates on which at least one trade is open. Any exception is logged at DEBUG and the
        /// dates gathered so far are returned, so an empty or partial list can also mean failure.
        /// </summary>
        public static List<DateTime> GetOpenTradeDates() 
        {
            List<DateTime> openingDates = new List<DateTime>();
            try
            {
                PortfolioTrades portfolioTrades = PortfolioDA.GetTrades(null);
                DateGenerator dateGenerator = new DateGenerator();
                DateTime startDate = PortfolioDA.GetMinTradeDate();
                DateTime latestDate = PricingDA.GetLatestDate();
                List<DateTime> tradingDates = PricingDA.GetPricingDates(startDate);
                foreach (DateTime pricingDate in tradingDates) 
                {
                    PortfolioTrades openTradesOn = portfolioTrades.GetOpenTradesOn(pricingDate);
                    if (openTradesOn == null || openTradesOn.Count == 0)
                        continue;
                    openingDates.Add(pricingDate);
                }

                return openingDates;
            }
            catch (Exception ex) 
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return openingDates;
            }
        }
        /// <summary>
        /// Tests only the IsOpen flag and ignores dates; HasOpenPositionsOn applies the date window
        /// of GetOpenTradesOn instead.
        /// </summary>
        public bool HasOpenPositions(String symbol) 
        {
            int count = this.Cast<PortfolioTrade>().Where(portfolioTrade => portfolioTrade.Symbol.Equals(symbol) && portfolioTrade.IsOpen).Count();
            return (count > 0);
        }

        public bool HasOpenPositionsOn(String symbol, DateTime dateTime) 
        {
            PortfolioTrades openTrades = GetOpenTradesOn(dateTime);
            int count = openTrades.Cast<PortfolioTrade>().Where(portfolioTrade => portfolioTrade.Symbol.Equals(symbol)).Count();
            return (count>0);
        }

        /// <summary>
        /// Groups trades by TradeId and keeps only ids that occur exactly once, so a TradeId that
        /// appears in two entries drops out entirely.
        /// </summary>
        public PortfolioTrades GetOpenTrades()
        {
            if (Count == 0) 
                return new PortfolioTrades();
            PortfolioTrades trades = new PortfolioTrades(
                this.Cast<PortfolioTrade>().Select(trade => trade).GroupBy(x => x.TradeId).Where(grouping => grouping.Count() == 1).Select(grouping => grouping.FirstOrDefault()).ToList());
            return trades;
        }

        /// <summary>
        /// Exact, case-sensitive account match; a trade with a null Account throws
        /// NullReferenceException.
        /// </summary>
        public PortfolioTrades FilterAccount(String account) 
        {
            PortfolioTrades accountTrades = new PortfolioTrades();
            foreach (PortfolioTrade trade in this)
            {
                if (trade.Account.Equals(account))
                    accountTrades.Add(trade);
            }
            return accountTrades;
        }

        /// <summary>
        /// Keeps trades whose Account equals any entry in accounts; an empty accounts list gives an
        /// empty result.
        /// </summary>
        public PortfolioTrades FilterAccount(List<string> accounts) 
        {
            PortfolioTrades accountTrades = new PortfolioTrades();
            foreach (var portfolioTrade in this)
            {
                if (accounts.Any(x => x.Equals(portfolioTrade.Account)))
                    accountTrades.Add(portfolioTrade);
            }

            return accountTrades;
        }

        /// <summary>
        /// Case-sensitive match, unlike GetMinTradeDate(symbol), which uppercases its argument.
        /// </summary>
        public PortfolioTrades FilterSymbol(string symbol)
        {
            PortfolioTrades symbolTrades = new PortfolioTrades();
            foreach (PortfolioTrade trade in this)
            {
                if (trade.Symbol.Equals(symbol))
                    symbolTrades.Add(trade);
            }

            return symbolTrades;
        }
        /// <summary>
        /// Asks PricingDA whether prices exist on date for the sorted, distinct Symbols.
        /// </summary>
        public bool CheckPricingOn(DateTime date) { return PricingDA.CheckPricingOn(Symbols, date); }
        /// <summary>
        /// Sums market value minus cost at the given price over every trade, and returns null
        /// unless all trades share a single symbol. For 10 shares bought at 50 and a close of 55,
        /// the trade adds 550 - 500 = 50. If a trade's helpers return null, the running total
        /// becomes null, and the next trade then starts a new total in the first branch.
        /// </summary>
        public double? GetGainLoss(Price price)
        {
            double? digValue = null;
            List<String> symbols = this.Cast<PortfolioTrade>().Select(portfolioTrade => portfolioTrade.Symbol).Distinct().ToList();
            PortfolioTrades openTrades = GetOpenTradesOn(DateTime.Now);
            if (1 != symbols.Count)
                return null;
            
            foreach (PortfolioTrade portfolioTrade in this) 
            {
                double? marketValue = null;
                if(!digValue.HasValue)
                {
                    marketValue = GetMarketValue(price, portfolioTrade);
                    double? exposure = GetExposure(price, portfolioTrade);
                    digValue = marketValue - exposure;
                    continue;
                }
                
                double? tmpdigValue = digValue;
                marketValue = GetMarketValue(price, portfolioTrade);
                double? exposuare = GetExposure(price, portfolioTrade);
                marketValue = marketValue - exposuare;
                digValue = tmpdigValue + marketValue;
            }           

            return digValue;
        }

        /// <summary>
        /// Returns null when price is missing, dated before the trade, or dated after the SellDate
        /// of a sold trade; a price dated on the sell date itself still counts. Otherwise returns
        /// Shares times Close.
        /// </summary>
        private static double? GetMarketValue(Price price, PortfolioTrade portfolioTrade) 
        {
            if (price == null)
                return null;
            if (price.Date < portfolioTrade.TradeDate)
                return null;
            if(!portfolioTrade.SellDate.Equals(Utility.Epoch) && price.Date>portfolioTrade.SellDate)
                return null;
            return portfolioTrade.Shares * price.Close;
        }

        /// <summary>
        /// Uses the same date window as GetMarketValue but values the shares at the trade's own
        /// Price, which gives the cost basis.
        /// </summary>
        private static double? GetExposure(Price price, PortfolioTrade portfolioTrade) 
        {
            if (price == null)
                return null;
            if (price.Date < portfolioTrade.TradeDate)
                return null;
            if (!portfolioTrade.SellDate.Equals(Utility.Epoch) && price.Date > portfolioTrade.SellDate)
                return null;
            return portfolioTrade.Shares * portfolioTrade.Price; 
        }

        /// <summary>
        /// Converts each trade with its own ToNVPCollection, in list order; FromNVPCollections
        /// reverses this through PortfolioTrade.FromNVPCollection.
        /// </summary>
        public NVPCollections ToNVPCollections() 
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (PortfolioTrade portfolioTrade in this) 
            {
                nvpCollections.Add(portfolioTrade.ToNVPCollection());
            }
            return nvpCollections;
        }
        public static PortfolioTrades FromNVPCollections(NVPCollections nvpCollections)
        {
            PortfolioTrades trades = new PortfolioTrades();
            foreach (NVPCollection nvpCollection in nvpCollections) 
            {
                trades.Add(PortfolioTrade.FromNVPCollection(nvpCollection));
            }

            return trades;
        }
    }
}
