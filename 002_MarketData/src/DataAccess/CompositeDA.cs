/*
 * Reads summary and per-symbol analytics from the MySQL market data store through static methods.
 * Each method opens its own connection to the "market_data" data source and builds SQL text in a
 * StringBuilder. It runs that text with a single MySqlCommand, maps the reader's rows into model
 * objects and returns them. Any exception is logged at DEBUG and turned into a null return, so
 * callers must treat null as failure and an empty collection as "no rows". Nothing is shared
 * between calls, and every method releases its command, reader and connection in a finally block.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Text;

namespace MarketData.DataAccess
{
	public class CompositeDA
	{
		/// <summary>
		/// The private constructor stops instances from being created, so every member is reached
		/// statically.
		/// </summary>
		private CompositeDA()
		{
		}

		/// <summary>
		/// Returns Feed statistics for each data feed.
		/// </summary>
		/// <param name="feedStatisticType"></param>
		/// <returns></returns>
		public static FeedStatistics GetFeedStatistics(FeedStatistic.FeedStatisticType feedStatisticType)
		{
			MySqlConnection cn = null;
			MySqlDataReader reader = null;
			MySqlCommand cmd = null;
			// The collection is created before the try block, and on success it is returned even
			// when the query matched no rows.
			FeedStatistics statistics = new FeedStatistics();
			try
			{
				string sqlCmd;
				StringBuilder sql = new StringBuilder();
				cn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// Every case runs two statements in one batch. The first switches the session to
				// READ UNCOMMITTED, so the counts can include rows from transactions still in
				// progress. The second produces three columns: a literal feed label, a row count,
				// and the date the rows are grouped on. "group by 3" refers to the third select
				// column by position. For example, 500 prices rows dated on one day and 480 on the
				// next give two rows, ('Prices', 500, day1) and ('Prices', 480, day2), newest
				// first.
				switch (feedStatisticType)
				{
					case FeedStatistic.FeedStatisticType.ZACKS_RANK:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Zacks Rank' description,count(*) records,date from zacksrank group by 3 order by date desc");
						break;
					case FeedStatistic.FeedStatisticType.VALUATIONS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Valuations' description, count(*), valuation_date from valuations group by 3 order by valuation_date desc");
						break;
					case FeedStatistic.FeedStatisticType.YIELD_CURVE:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Yield Curve' description,count(*), date from yieldcurve group by 3 order by date desc");
						break;
					case FeedStatistic.FeedStatisticType.SPLITS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Splits' description,count(*), modified from splits group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.SECURITY_MASTER:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						// Wrapping create_date in date() truncates timestamps, so the count is per
						// calendar day rather than per distinct timestamp.
						sql.Append("select 'Security Master' description,count(*), date(create_date) from securitymaster group by 3 order by 3 desc");
						break;
					case FeedStatistic.FeedStatisticType.SEC_FILINGS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'SEC Filings' description,count(*), filing_date from secfilings group by 3 order by filing_date desc");
						break;
					case FeedStatistic.FeedStatisticType.PRICES:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Prices' description,count(*), date from prices group by 3 order by date desc");
						break;
					case FeedStatistic.FeedStatisticType.OPTIONS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						// Rows whose modified is null are excluded, so no group carries a NULL
						// date into GetDateTime below.
						sql.Append("select 'Options' description,count(*), modified from options where modified is not null group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.INSIDER_TRANSACTIONS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Insider Transactions' description,count(*), filing_date from insidertransaction group by 3 order by filing_date desc");
						break;
					case FeedStatistic.FeedStatisticType.FUNDAMENTALS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Fundamentals' description,count(*), asof from fundamentals group by 3 order by asof desc");
						break;
					case FeedStatistic.FeedStatisticType.INCOME_STATEMENT:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Income Statement' description,count(*), modified from incomestatement group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.CASHFLOW_STATEMENT:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Cashflow Statement' description,count(*), modified from cashflowstatement group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.BALANCE_SHEET:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Balance Sheet' description,count(*), modified from balancesheet group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.HISTORICAL:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Historical' description,count(*), asof from historical group by 3 order by asof desc");
						break;
					case FeedStatistic.FeedStatisticType.HEADLINES:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						// The HAVING clause keeps only dates with more than 10 headlines; days
						// with 10 or fewer are not reported at all.
						sql.Append("select 'Headlines' description,count(*), asof from headlines group by 3 having count(*) > 10 order by asof desc");
						break;
					case FeedStatistic.FeedStatisticType.ETF_HOLDINGS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'ETF Holdings' description,count(*), modified from etfholdings group by 3 order by modified desc");
						break;
					case FeedStatistic.FeedStatisticType.ECONOMIC_INDICATORS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Economic Indicators' description,count(*), Date(modified) from economicindicators group by 3 order by Date(modified) desc");
						break;
					case FeedStatistic.FeedStatisticType.EARNINGS_ANNOUNCEMENTS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Earnings Announcements' description,count(*), period_ending from earningsannouncements group by 3 order by period_ending desc");
						break;
					case FeedStatistic.FeedStatisticType.DIVIDEND_HISTORY:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						// The CAST to DATE groups by day, the same way the date() calls above do.
						sql.Append("select 'Dividend History' description,count(*),  CAST(modified AS DATE) modified from dividendhistory group by 3 order by CAST(modified AS DATE) desc");
						break;
					case FeedStatistic.FeedStatisticType.CURRENCY_CONVERSION:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Currency Conversion' description,count(*), asof from currencyconversion group by 3 order by asof desc");
						break;
					case FeedStatistic.FeedStatisticType.ANALYST_RATINGS:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Analyst Ratings' description,count(*), date from analystratings group by 3 order by date desc");
						break;
					case FeedStatistic.FeedStatisticType.ANALYST_PRICE_TARGET:
						sql.Append("SET SESSION TRANSACTION ISOLATION LEVEL READ UNCOMMITTED ;");
						sql.Append("select 'Analyst Price Target' description,count(*), date from analystpricetarget group by 3 order by date desc");
						break;
					// An unrecognised type returns null before any command is built, and the
					// finally block still releases the connection opened above.
					default:
						return null;
				}
				sqlCmd = sql.ToString();

				cmd = new MySqlCommand(sqlCmd, cn);
				cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				reader = cmd.ExecuteReader();

				// Columns are read by position, so each query above must keep label, count and
				// date in that order.
				while (reader.Read())
				{
					FeedStatistic statistic = new FeedStatistic();
					statistic.Feed = reader.GetString(0);
					statistic.Records = reader.GetInt32(1);
					statistic.Date = reader.GetDateTime(2);
					statistics.Add(statistic);
				}
				return statistics;
			}
			catch (Exception e)
			{
				// Any failure, including a NULL in one of the read columns, discards the partly
				// filled collection and yields null.
				MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
				return null;
			}
			finally
			{
				// The null checks let cleanup run even when the failure happened before the
				// command, reader or connection was created.
				if (cmd != null) cmd.Dispose();
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
				if (cn != null)
				{
					cn.Close();
					cn.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns Debt To Equity for each of N years for a single company.
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns>TimeSeriesCollection</returns>
		public static TimeSeriesCollection GetDebtToEquity(string symbol)
		{
			TimeSeriesCollection timeSeriesList = new TimeSeriesCollection();
			MySqlConnection cn = null;
			MySqlDataReader reader = null;
			MySqlCommand cmd = null;
			string sqlCmd = null;

			// These hold the debt and equity values of the last element added. Years with a
			// missing value fall back to them.
			double NumeratorPrev = double.NaN;
			double DenominatorPrev = double.NaN;
			int rows = 0;

			try
			{
				StringBuilder sql = new StringBuilder();
				cn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				sql.Append("set @symbol=@symbolParam;");
				// Subquery A averages total_debt per calendar year from fundamentals. Subquery B
				// averages total_stockholder_equity per year from balancesheet rows with period=0.
				// The left join keeps every year that has fundamentals; years with no matching
				// balance sheet come back with NULL equity and a NULL ratio. Rows are ordered by
				// ascending year so the carry-forward in the loop moves forward in time.
				sql.Append("select A.symbol,A.year,A.total_debt,B.total_stockholder_equity,A.total_debt/B.total_stockholder_equity debt_to_equity from  ");
				sql.Append("( ");
				sql.Append("select MIN(f.symbol) symbol,MIN(YEAR(f.asof))year,AVG(f.total_debt)total_debt from fundamentals f where symbol=")
					.Append("@symbolParam")
					.Append(" group by YEAR(f.asof) order by 2 asc ");
				sql.Append(")A ");
				sql.Append("left join ");
				sql.Append("( ");
				sql.Append("select MIN(bs.symbol)symbol,MIN(YEAR(bs.asof)) year,AVG(bs.total_stockholder_equity) total_stockholder_equity from balancesheet bs where symbol=")
					.Append("@symbolParam")
					.Append(" and period=0 ");
				sql.Append("group by YEAR(bs.asof) order by 2 asc ");
				sql.Append(")B ");
				sql.Append("on A.symbol=B.symbol and A.year=B.year order by 2 asc");

				sqlCmd = sql.ToString();

				cmd = new MySqlCommand(sqlCmd, cn);
				// Binding the symbol as a parameter keeps it out of the SQL text; both subqueries
				// filter on the same bound value.
				cmd.Parameters.AddWithValue("@symbolParam", symbol);
				cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				reader = cmd.ExecuteReader();

				while (reader.Read())
				{
					double Numerator = double.NaN;
					double Denominator = double.NaN;
					double debtToEquity = double.NaN;

					// The method parameter is overwritten with the symbol returned by the row, and
					// that value goes onto each element.
					symbol = reader.GetString(0);
					int year = reader.GetInt32(1);
					if (!reader.IsDBNull(2)) Numerator = reader.GetDouble(2);
					if (!reader.IsDBNull(3)) Denominator = reader.GetDouble(3);
					if (!reader.IsDBNull(4)) debtToEquity = reader.GetDouble(4);

					// rows counts only elements actually added. Leading years missing either debt
					// or equity are skipped until the first complete year, because there is no
					// previous value to fill from yet.
					if (rows == 0)
					{
						if (double.IsNaN(Numerator) || double.IsNaN(Denominator)) continue;
					}

					// Once one element exists, a missing side is filled with the previous
					// element's value. Example: 2018 has debt only and is dropped. 2019 has debt
					// 50 and equity 100, giving 0.5. 2020 has debt 60 and no equity, so it reuses
					// 100 and gives 0.6.
					if (double.IsNaN(Denominator)) Denominator = DenominatorPrev;
					if (double.IsNaN(Numerator)) Numerator = NumeratorPrev;

					TimeSeriesElement element = new TimeSeriesElement();
					element.Symbol = symbol;
					// Each yearly value is stamped as of January 1 of its year.
					element.AsOf = new DateTime(year, 1, 1);
					element.Type = TimeSeriesElement.ElementType.OTHER;
					element.OtherType = "DebtToEquity";
					// This is double division, so zero equity produces infinity or NaN instead of
					// throwing.
					element.Value = Numerator / Denominator;
					timeSeriesList.Add(element);
					rows++;

					// The previous values are updated after filling, so one known value can carry
					// across several consecutive gap years.
					DenominatorPrev = Denominator;
					NumeratorPrev = Numerator;

				}
				return timeSeriesList;

			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				return null;
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
				if (reader != null) reader.Close();
				if (cn != null) cn.Close();
			}

		}

		/// <summary>
		/// Returns one element per year that has both EPS history and dividend payments, newest
		/// year first. The dividend load is that year's total cash dividends as a percentage of
		/// that year's EPS.
		/// </summary>
		public static DividendLoadCollection GetDividendLoad(string symbol)
		{
			DividendLoadCollection dividendLoadList = new DividendLoadCollection();
			MySqlConnection cn = null;
			MySqlDataReader reader = null;
			MySqlCommand cmd = null;
			string sqlCmd = null;
			try
			{
				StringBuilder sql = new StringBuilder();
				cn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// The bound parameter is copied into the session variable @symbol, and the query
				// text below filters on @symbol.
				sql.Append("SET @symbol=@symbolParam;");
				sql.Append("select A.symbol,A.year,A.eps,B.cash_amount,B.records,(B.cash_amount/A.eps)*100.00 as dividend_load_pct from ");
				// Subquery A takes the smallest 'eps' value recorded in historical for each year.
				// Subquery B sums cash_amount and counts payments per payment year; "group by 4"
				// is the year column. Example: EPS 2.00 and four payments of 0.25 give cash_amount
				// 1.00, records 4 and a load of (1.00/2.00)*100 = 50.
				sql.Append(" (select MIN(h.symbol) symbol,MIN(YEAR(h.asof)) year,min(h.value) eps from historical h ");
				sql.Append(" where h.symbol=@symbol and h.type='eps' ");
				sql.Append(" group by YEAR(h.asof))A ");
				// The inner join drops years that appear on only one side, such as a year with EPS
				// but no dividends.
				sql.Append(" inner join ( ");
				sql.Append(" select MIN(symbol) symbol,sum(dh.cash_amount) cash_amount,count(*) records,YEAR(dh.payment_date) year from dividendhistory dh ");
				sql.Append(" where dh.symbol=@symbol group by 4 ");
				sql.Append(" )B ");
				sql.Append(" on A.symbol=B.symbol and A.year=B.year ");
				sql.Append(" order by 2 desc");
				sqlCmd = sql.ToString();
				cmd = new MySqlCommand(sqlCmd, cn);
				cmd.Parameters.AddWithValue("@symbolParam", symbol);
				cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					DividendLoadElement element = new DividendLoadElement();
					// Each column is checked separately, and a NULL leaves that property at its
					// default. An EPS of zero makes MySQL return NULL for the percentage rather
					// than failing.
					if (!reader.IsDBNull(0)) element.Symbol = reader.GetString(0);
					if (!reader.IsDBNull(1)) element.Year = reader.GetInt32(1);
					if (!reader.IsDBNull(2)) element.EPS = reader.GetDouble(2);
					if (!reader.IsDBNull(3)) element.CashAmount = reader.GetDouble(3);
					if (!reader.IsDBNull(4)) element.Payments = reader.GetInt32(4);
					if (!reader.IsDBNull(5)) element.DividendLoadPcnt = reader.GetDouble(5);
					dividendLoadList.Add(element);
				}
				return dividendLoadList;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				return null;
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
				if (reader != null) reader.Close();
				if (cn != null) cn.Close();
			}
		}

		/// <summary>
		/// Get the Sector, Industry, Security Type, Company, CompanyProfile 
		/// for all the securities in the watch list
		/// </summary>
		/// <param name="watchListName"></param>
		/// <returns></returns>
		public static CompanyProfiles GetCompanyProfiles(string watchListName)
		{
			CompanyProfiles companyProfiles = new CompanyProfiles();
			MySqlConnection cn = null;
			MySqlDataReader reader = null;
			MySqlCommand cmd = null;
			string sqlCmd = null;
			try
			{
				StringBuilder sql = new StringBuilder();
				cn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// Watch list entries are joined to the watch list header by id and filtered by
				// name. The inner join to securitymaster drops symbols with no master record. The
				// left outer join keeps symbols that have no company profile, leaving their
				// description NULL. Table names carry their schema, so the query also reaches
				// portfolio_data over the market_data connection.
				sql.Append("select wl.symbol,sm.sector,sm.industry,sm.security_type,sm.company,cp.description ");
				sql.Append("from portfolio_data.watchlist wl ");
				sql.Append("join portfolio_data.watchlists wls on wls.watch_list_id=wl.watch_list_id ");
				sql.Append("join market_data.securitymaster sm on sm.symbol=wl.symbol  ");
				sql.Append("left outer join market_data.companyprofile cp on cp.symbol=wl.symbol  ");
				sql.Append("where wls.watch_list_name=@watchListName");
				sqlCmd = sql.ToString();
				cmd = new MySqlCommand(sqlCmd, cn);
				cmd.Parameters.AddWithValue("@watchListName", watchListName);
				cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					CompanyProfile element = new CompanyProfile();
					// Symbol is read without a null check; the inner join on sm.symbol=wl.symbol
					// means a matched row cannot carry a NULL symbol.
					element.Symbol = reader.GetString(0);
					if (!reader.IsDBNull(1)) element.Sector = reader.GetString(1);
					if (!reader.IsDBNull(2)) element.Industry = reader.GetString(2);
					if (!reader.IsDBNull(3)) element.SecurityType = reader.GetString(3);
					// Company names are upper-cased.
					if (!reader.IsDBNull(4)) element.CompanyName = reader.GetString(4).ToUpper();
					if (!reader.IsDBNull(5)) element.Description = reader.GetString(5);

					companyProfiles.Add(element);
				}
				// An unknown watch list name matches nothing and yields an empty collection, not
				// null.
				return companyProfiles;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				return null;
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
				if (reader != null) reader.Close();
				if (cn != null) cn.Close();
			}
		}

		/// <summary>
		/// Returns Earnings Announcement details for each symbol.
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static EarningsAnnouncementModel GetEarningsAnnouncement(string symbol)
		{
			MySqlConnection cn = null;
			MySqlDataReader reader = null;
			MySqlCommand cmd = null;
			EarningsAnnouncementModel earningObj = null;
			string sqlCmd = null;
			try
			{
				StringBuilder sql = new StringBuilder();
				cn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// Anticipated growth is (pe/peg)/100; for example, pe 20 and peg 2 give 10/100 =
				// 0.1. The CASE labels peg below 1 as undervalued and above 1 as overvalued. Both
				// exactly 1 and NULL fall to the ELSE branch.
				sql.Append("select f.symbol,f.asof as last_updated,p.date as pricing_date,p.close,p.open,f.pe,f.peg,(f.pe/f.peg)/100.00 as anticipated_earnings_growth,");
				sql.Append("case when f.peg<1 then 'UNDERVALUED' when f.peg>1 then 'OVERVALUED' else 'EQUILIBRIUM' end as peg_valuation,f.next_earnings_date,");
				// datediff is negative when the next earnings date is already past. Upside and
				// downside percentages are fractions of the last close; for example, a high target
				// of 110 against a close of 100 gives 0.10.
				sql.Append("datediff(f.next_earnings_date,curdate())as daysfromtoday,s.company,a.high_target as upside,(a.high_target-p.close)/p.close as upside_pcnt,");
				sql.Append("a.low_target as downside,(a.low_target-p.close)/p.close as downside_pcnt,a.date as price_target_asof ");
				sql.Append(" from fundamentals f ");
				sql.Append(" left outer join securitymaster s on s.symbol=f.symbol ");
				sql.Append(" left outer join analystpricetarget a on a.symbol=s.symbol");
				sql.Append(" left outer join prices p on a.symbol=p.symbol ");
				// Each table is pinned to its latest row for the symbol: newest fundamentals,
				// newest analyst target and newest price. Because the filters on a and p sit in
				// WHERE, a symbol missing from any of the three tables returns no row, even though
				// the joins are outer.
				sql.Append(" where f.symbol=@symbol and f.asof=(select max(asof) from fundamentals where symbol=@symbol)");
				sql.Append(" and a.symbol=@symbol and a.date=(select max(date) from analystpricetarget where symbol=@symbol)");
				sql.Append(" and p.symbol=@symbol and p.date=(select max(date) from prices where symbol=@symbol)");

				sqlCmd = sql.ToString();
				cmd = new MySqlCommand(sqlCmd, cn);
				cmd.Parameters.AddWithValue("@symbol", symbol);
				cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				reader = cmd.ExecuteReader();

				// Only the first row is used, and no row at all yields null.
				if (!reader.Read())
					return null;

				earningObj = new EarningsAnnouncementModel();
				if (!reader.IsDBNull(0)) earningObj.Symbol = reader.GetString(0).ToUpper();
				if (!reader.IsDBNull(1)) earningObj.FundamentalDate = reader.GetDateTime(1);
				if (!reader.IsDBNull(2)) earningObj.PricingDate = reader.GetDateTime(2);
				if (!reader.IsDBNull(3)) earningObj.LastPrice = reader.GetDouble(3);
				if (!reader.IsDBNull(5)) earningObj.PE = reader.GetDouble(5);
				if (!reader.IsDBNull(6)) earningObj.PEG = reader.GetDouble(6);
				if (!reader.IsDBNull(7)) earningObj.AnticipatedEarningsGrowth = reader.GetDouble(7);
				if (!reader.IsDBNull(8)) earningObj.PEGValuation = reader.GetString(8);
				if (!reader.IsDBNull(9)) earningObj.NextEarningsDate = reader.GetDateTime(9);
				if (!reader.IsDBNull(10)) earningObj.DaysFromToday = reader.GetInt32(10);
				if (!reader.IsDBNull(11)) earningObj.CompanyName = reader.GetString(11).ToUpper();
				if (!reader.IsDBNull(12)) earningObj.Upside = reader.GetDouble(12);
				if (!reader.IsDBNull(13)) earningObj.UpsidePcnt = reader.GetDouble(13);
				if (!reader.IsDBNull(14)) earningObj.Downside = reader.GetDouble(14);
				if (!reader.IsDBNull(15)) earningObj.DownsidePcnt = reader.GetDouble(15);
				if (!reader.IsDBNull(16)) earningObj.PriceTargetDate = reader.GetDateTime(16);

				// A next earnings date for which Utility.IsEpoch returns true is treated as no
				// announcement, and the method returns null instead of the populated object.
				if (Utility.IsEpoch(earningObj.NextEarningsDate))
					return null;

				return earningObj;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				return null;
			}
			finally
			{
				if (cmd != null) cmd.Dispose();
				if (reader != null) reader.Close();
				if (cn != null) cn.Close();
			}
		}

	}
}
