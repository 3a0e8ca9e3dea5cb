/*
 * Reads analyst ratings from the market_data source and writes them back, turning each result row
 * into an AnalystRating and collecting the rows in an AnalystRatings. Most readers merge two
 * tables with a UNION: broker rows from analystratings, and rows from zacksrank whose company
 * comes from a left join on securitymaster and whose firm is the constant 'Zacks'. Each method
 * opens its own connection, builds its SQL in a StringBuilder, and releases reader, command and
 * connection in finally. On an exception, readers log it and return null or Utility.Epoch.
 * InsertAnalystRatings deletes rows with a matching key and inserts the batch in one transaction,
 * so a stored rating is replaced rather than duplicated.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Holds only static methods, and the private constructor stops instances being made. Each call
    /// opens and closes its own connection, so no state is shared between calls.
    /// </summary>
    public class AnalystRatingsDA
    {
        //-------------------------------------------------------------------------------------------------
        private AnalystRatingsDA()
        {
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatings()
        {
            // Loads every rating from both sources, newest first. Returns an empty collection when
            // no rows exist and null when anything throws, so callers must handle both.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                // The market_data source is looked up by name on each call; no connection is kept
                // between calls.
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The derived table A wraps the union so that one order by sorts the merged rows
                // rather than one branch alone.
                sb.Append("select A.* from ");
                sb.Append(
                    "(select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings ");
                // Plain UNION, not UNION ALL, drops rows that are identical in all seven columns.
                // A rating present in both tables with the same values therefore comes back once.
                sb.Append(" union ");
                // Zacks rows are shaped to the first branch's seven columns: the firm is the
                // literal 'Zacks', zacks_rank fills ratings_change and price_target is NULL. As a
                // result these ratings never set PriceTarget.
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr ");
                // The left join keeps Zacks rows whose symbol has no securitymaster entry. Their
                // company is NULL, which is why the reader checks column 2 for DBNull.
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                // Zacks rows with a NULL type are excluded here, so column 4 is never NULL for
                // this branch when read with GetString.
                sb.Append(" where zr.type is not null ");
                sb.Append(" )A ");
                sb.Append(" order by date desc ");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                // Columns are read by position, not name. The first branch's upper(company) has no
                // alias, so positions 0 to 6 must stay in the order date, symbol, company, firm,
                // type, ratings change, price target.
                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    // A NULL target, as on every Zacks row, leaves PriceTarget unassigned.
                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                // Called once after the loop, so it runs over every row that was added.
                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                // Failures are logged at DEBUG level only and become a null result.
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                // Each object is null-checked because an exception can occur before it is
                // assigned, for example when opening the connection fails.
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatings(string symbol,
                                                       DateTime minDate,
                                                       DateTime maxDate)
        {
            // Loads one symbol's ratings from both sources whose date lies in the closed range
            // minDate to maxDate, oldest first. Returns null on failure.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // minDate and maxDate are not command parameters. They are formatted with
                // Utility.DateTimeToStringYYYYHMMHDD, quoted, and assigned to session variables by
                // SET statements that come before the select in the same command text.
                sb.Append("set @minDate='").Append(Utility.DateTimeToStringYYYYHMMHDD(minDate)).Append("';");
                sb.Append("set @maxDate='").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate)).Append("';");
                sb.Append(" select A.* from ");
                sb.Append(
                    " (select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings where symbol=@symbol ");
                sb.Append(" union ");
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr  ");
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                // The symbol filter sits inside each branch, before the union, so only this
                // symbol's rows are merged.
                sb.Append(" where zr.symbol=@symbol and zr.type is not null ");
                sb.Append(" )A ");
                // Both bounds are inclusive, so a rating dated exactly minDate or exactly maxDate
                // is kept. The filter applies to A, so it treats both sources alike.
                sb.Append(" where A.date>=@minDate and A.date<=@maxDate ");
                // Ascending here, unlike the unfiltered overloads, which sort newest first.
                sb.Append(" order by date ");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                // The one @symbol parameter fills both places it appears in the query text.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                // Cleanup order: the command is disposed, then the reader closed, then the
                // connection closed.
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static DateTime GetMaxDateNoZacks()
        {
            // Returns the latest date in analystratings among rows whose brokerage_firm is not
            // 'Zacks'. Returns Utility.Epoch when no row is read or the query throws.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Only analystratings is queried, so zacksrank dates are never considered. Under
                // SQL's comparison rules, rows with a NULL brokerage_firm fail the <> test and are
                // skipped as well.
                sb.Append("select max(date) from analystratings where brokerage_firm<>'Zacks'");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                // Utility.Epoch is the no-result value both here and in the catch, so callers see
                // the same value for either outcome.
                if(!sqlReader.Read())
                    return Utility.Epoch;

                return sqlReader.GetDateTime(0);
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return Utility.Epoch;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatingsMaxDateNoZacks(string symbol,
                                                                     DateTime maxDate)
        {
            // Loads one symbol's ratings dated on or before maxDate, oldest first, from
            // analystratings alone. No zacksrank rows are merged in, and no brokerage_firm filter
            // is applied.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append(
                    "select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings ");
                sb.Append(" where symbol=@symbol").Append(" and ");
                // maxDate is written into the text as a quoted literal, and the comparison is <=,
                // so a rating dated maxDate itself is returned.
                sb.Append(" date<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate)).Append("'")
                  .Append(" ");
                sb.Append("order by date");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                // Run once on the complete collection, as in the other readers.
                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatingsMaxDate(string symbol,
                                                              DateTime maxDate)
        {
            // Works like the range overload with only an upper bound: one symbol's ratings from
            // both sources dated on or before maxDate, oldest first.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // maxDate reaches the server through a SET session variable, not through
                // Parameters.
                sb.Append("set @maxDate='").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate)).Append("';");
                sb.Append(" select A.* from ");
                sb.Append(
                    " (select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings where symbol=@symbol ");
                sb.Append(" union ");
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr  ");
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                sb.Append(" where zr.symbol=@symbol and zr.type is not null ");
                sb.Append(" )A ");
                // The inclusive upper bound is applied to the merged set A, so it covers Zacks and
                // broker rows alike.
                sb.Append(" where A.date<=@maxDate ");
                sb.Append(" order by date");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatings(string symbol,
                                                       DateTime date)
        {
            // Loads one symbol's ratings from both sources on a single date. Several firms can
            // rate the same symbol on one day, so the result can hold more than one row.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("set @date='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("';");
                sb.Append(" select A.* from ");
                sb.Append(
                    " (select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings where symbol=@symbol ");
                sb.Append(" union ");
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr  ");
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                sb.Append(" where zr.symbol=@symbol and zr.type is not null ");
                sb.Append(" )A ");
                // An exact match on the date set above; no range is applied.
                sb.Append(" where A.date=@date ");
                // Every row here has the same symbol, so sorting by A.symbol leaves the order
                // among them up to the server.
                sb.Append(" order by A.symbol");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatings(DateTime date)
        {
            // Loads the ratings of all symbols from both sources on one date, sorted by symbol.
            // Returns null on failure.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append(" select A.* from ");
                sb.Append(
                    " (select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings ");
                sb.Append(" union ");
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr ");
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                sb.Append(" where zr.type is not null ");
                sb.Append(" )A ");
                // The date literal comes from SqlUtils.SqlDate instead of a SET variable. The
                // filter is on the merged rows, so both broker and Zacks ratings for that day are
                // kept.
                sb.Append(" where A.date=").Append(SqlUtils.SqlDate(date, true));
                sb.Append(" order by A.symbol; ");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static AnalystRatings GetAnalystRatings(string symbol)
        {
            // Loads one symbol's full history from both sources, newest first, with no date
            // bounds.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            AnalystRatings analystRatings = new AnalystRatings();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append(" select A.* from ");
                sb.Append(
                    " (select date,symbol,upper(company),brokerage_firm,type,ratings_change,price_target from analystratings where symbol=@symbol ");
                sb.Append(" union ");
                sb.Append(
                    " select zr.date,zr.symbol,upper(sm.company) as company,'Zacks' as brokerage_firm,zr.type,zr.zacks_rank as ratings_change,null as price_target from zacksrank zr  ");
                sb.Append(" left join securitymaster sm on sm.symbol=zr.symbol ");
                sb.Append(" where zr.symbol=@symbol and zr.type is not null ");
                sb.Append(" )A ");
                sb.Append(" order by date desc ");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                // The one parameter serves both branches of the union.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    AnalystRating analystRating = new AnalystRating();
                    analystRating.Date = sqlReader.GetDateTime(0);
                    analystRating.Symbol = sqlReader.GetString(1);
                    analystRating.CompanyName = sqlReader.IsDBNull(2) ? null : sqlReader.GetString(2);
                    analystRating.BrokerageFirm = sqlReader.GetString(3);
                    analystRating.Type = sqlReader.GetString(4);
                    analystRating.RatingsChange = sqlReader.GetString(5);

                    if(!sqlReader.IsDBNull(6))
                        analystRating.PriceTarget = sqlReader.GetDouble(6);

                    analystRatings.Add(analystRating);
                }

                analystRatings.CalculateUpdatePercentiles();

                return analystRatings;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static List<string> GetAnalystRatingsDates()
        {
            // Lists each distinct date in analystratings, newest first, as strings from
            // Utility.DateTimeToStringMMHDDHYYYY. Dates found only in zacksrank do not appear.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            List<string> dates = new List<string>();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // distinct collapses many ratings on one day into a single entry, so ten ratings
                // sharing a date yield one string.
                sb.Append("select distinct date from analystratings order by date desc");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while(sqlReader.Read())
                {
                    DateTime dt = sqlReader.GetDateTime(0);
                    dates.Add(Utility.DateTimeToStringMMHDDHYYYY(dt));
                }

                return dates;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                // null signals a failure, while an empty table gives an empty list.
                return null;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlReader != null)
                    sqlReader.Close();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static bool InsertAnalystRatings(AnalystRatings analystRatings)
        {
            // Saves a batch in one transaction. Existing rows with the same symbol, date and
            // brokerage firm are deleted first, then each rating in the batch is inserted, and
            // everything is committed together. Returns true on success or for a null or empty
            // batch, and false after logging any exception.
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                // A null or empty batch counts as success and opens no connection.
                if(analystRatings == null || analystRatings.Count == 0)
                    return true;

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // A ReadCommitted transaction. Each delete and insert below is bound to it, so
                // none of the changes is committed before Commit runs.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");
                // All deletes run before any insert. If the batch holds two ratings with the same
                // symbol, date and firm, both deletes target the same old rows, then both inserts
                // run, so two rows with that key remain.
                DeleteAnalystRatings(analystRatings, sqlConnection, sqlTransaction);

                for(int idx = 0; idx < analystRatings.Count; idx++)
                {
                    AnalystRating analystRating = analystRatings[idx];
                    StringBuilder sb = new StringBuilder();
                    sb.Append(
                        "insert into analystratings (date,symbol,company,brokerage_firm,type,ratings_change,price_target) ");
                    sb.Append("values(");
                    // The date goes in as a quoted literal, while the text fields go through
                    // parameters.
                    sb.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(analystRating.Date)).Append("'")
                      .Append(",");
                    sb.Append("@symbol").Append(",");
                    sb.Append("@companyName").Append(",");
                    sb.Append("@brokerageFirm").Append(",");
                    sb.Append("@type").Append(",");
                    sb.Append("@ratingsChange").Append(",");
                    // NaN marks a missing price target and is written as SQL null. Other values
                    // use the invariant culture, so the decimal separator is a dot: 12.5 is
                    // written 12.5, not the 12,5 a comma-decimal culture would produce.
                    if(!double.IsNaN(analystRating.PriceTarget))
                        sb.Append(analystRating.PriceTarget.ToString(CultureInfo.InvariantCulture));
                    else
                        sb.Append("null");
                    sb.Append(")");
                    query = sb.ToString();
                    sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@symbol", analystRating.Symbol);
                    sqlCommand.Parameters.AddWithValue("@companyName", analystRating.CompanyName);
                    sqlCommand.Parameters.AddWithValue("@brokerageFirm", analystRating.BrokerageFirm);
                    sqlCommand.Parameters.AddWithValue("@type", analystRating.Type);
                    sqlCommand.Parameters.AddWithValue("@ratingsChange", analystRating.RatingsChange);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                }

                // Commit is reached only after every insert has run. An exception from any insert
                // jumps to the catch and skips it, leaving the transaction uncommitted.
                sqlTransaction.Commit();

                return true;
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                // query holds the most recently built insert text, or null if the failure came
                // before the first insert was built.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
                return false;
            }

            finally
            {
                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlTransaction != null)
                    sqlTransaction.Dispose();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        public static bool ContainsAnalystRating(AnalystRating analystRating)
        {
            // Tells whether analystratings already has a row with the same symbol, date and
            // brokerage firm, the same key DeleteAnalystRatings matches on. Returns false both
            // when nothing matches and when the query throws.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                StringBuilder sb = new StringBuilder();
                sb.Append("select count(*) from analystratings where ");
                sb.Append("symbol=@symbol").Append(" and ");
                sb.Append("date='").Append(Utility.DateTimeToStringYYYYHMMHDD(analystRating.Date)).Append("'")
                  .Append(" and ");
                sb.Append("brokerage_firm=@brokerageFirm");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", analystRating.Symbol);
                sqlCommand.Parameters.AddWithValue("@brokerageFirm", analystRating.BrokerageFirm);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if(!sqlReader.Read())
                    return false;

                // count(*) returns one row even when nothing matches, holding 0, so any count
                // above 0 means a match exists.
                int count = sqlReader.GetInt32(0);
                return (count > 0 ? true : false);
            }

            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
                return false;
            }

            finally
            {
                // The reader is closed and disposed before its command is disposed and the
                // connection closed.
                if(sqlReader != null)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                }

                if(sqlCommand != null)
                    sqlCommand.Dispose();

                if(sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        //-------------------------------------------------------------------------------------------------
        private static bool DeleteAnalystRatings(AnalystRatings analystRatings,
                                                 MySqlConnection sqlConnection,
                                                 MySqlTransaction sqlTransaction)
        {
            // Deletes every analystratings row whose symbol, date and brokerage firm match a
            // rating in the batch, using the caller's connection and transaction. zacksrank rows
            // are never touched. It neither opens nor closes the connection.
            try
            {
                foreach(AnalystRating analystRating in analystRatings)
                {
                    StringBuilder sb = new StringBuilder();
                    string query = null;

                    sb.Append("delete from analystratings where ");
                    sb.Append("symbol=@symbol");
                    sb.Append(" and ");
                    // As in the insert, the date is a quoted literal, while symbol and firm are
                    // parameters.
                    sb.Append("date='").Append(Utility.DateTimeToStringYYYYHMMHDD(analystRating.Date)).Append("'")
                      .Append(" ");
                    sb.Append("and brokerage_firm=@brokerageFirm");
                    query = sb.ToString();
                    MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@symbol", analystRating.Symbol);
                    sqlCommand.Parameters.AddWithValue("@brokerageFirm", analystRating.BrokerageFirm);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    // One delete per rating. A rating with no stored match deletes nothing, and
                    // that is not an error.
                    sqlCommand.ExecuteNonQuery();
                    // Each command is disposed inside the loop because this method does no cleanup
                    // in finally.
                    sqlCommand.Dispose();
                }

                return true;
            }

            catch(Exception exception)
            {
                // On failure, the caller's transaction is rolled back here and false is returned.
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return false;
            }

            finally
            {
            }
        }
    }
}
