/*
 * Reads and writes income statement rows in the incomestatement table of the market_data source,
 * using one static method per query. Each public read method opens its own connection, builds the
 * SQL text, binds the symbol as @symbol, maps the rows into IncomeStatement objects or
 * TimeSeriesElement collections, and closes everything in a finally block. The period is stored as
 * a number: Annual is written and matched as 0 and any other period as 1, and 0 is read back as
 * Annual and anything else as Quarterly. Writes go through InsertIncomeStatements, which deletes
 * matching rows and inserts the new ones inside a single transaction. Read failures are logged at
 * DEBUG and come back as false, null, an empty list or a default date rather than as exceptions.
 */
using HtmlAgilityPack;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Stateless data-access class. Every method is static and opens and closes its own connection,
    /// except the private delete helpers, which run on the caller's connection and transaction.
    /// </summary>
    public class IncomeStatementDA
    {
        /// <summary>
        /// Returns true when at least one row for this symbol and period carries a modified value
        /// equal to the given one. Both sides are formatted with
        /// Utility.DateTimeToStringYYYYHMMHDD, which is the same formatter InsertIncomeStatements
        /// uses when it stamps modified, so a caller can test whether a symbol was already stored
        /// at a given time. Any failure is logged and reported as false, which looks the same as
        /// "no such row".
        /// </summary>
        public static bool CheckIncomeStatementModifiedOn(string symbol, DateTime modified, IncomeStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            DateTime nulldt = System.DateTime.Parse("01-01-0001");

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select count(*) from incomestatement");

                // Only the symbol is sent as a parameter. The period number and the modified date
                // are written straight into the SQL text.
                sbQuery.Append(" where symbol=@symbol").Append(" ");
                // Annual maps to 0 and every other period type maps to 1, which matches how the
                // insert and delete statements encode the period.
                sbQuery.Append(" and period=").Append((IncomeStatement.PeriodType.Annual.Equals(periodType) ? 0 : 1)).Append("").Append(" ");
                // The date is quoted as a literal, so it must render in exactly the form the
                // stored modified column was written in, or the count will be zero.
                sbQuery.Append("and modified='").Append(Utility.DateTimeToStringYYYYHMMHDD(modified)).Append("'");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The parameter name has to match the @symbol placeholder in the query text, or
                // the command fails and the catch returns false.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                // A count(*) with no GROUP BY always yields exactly one row, so the result of Read
                // is not checked here.
                sqlReader.Read();

                int iCount = sqlReader.GetInt32(0);

                // Any nonzero count means true. With two matching rows, iCount is 2 and the result
                // is true; with none it is false.
                return (iCount == 0 ? false : true);
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // Connection, query and read errors all land here and are reported as false, so
                // callers cannot tell a failure apart from a missing row.
                return false;
            }
            finally
            {
                // The finally block runs on every path, including the early return and the catch,
                // so the connection is closed whether or not the query succeeded.
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Lists every asof date stored for the symbol and period, oldest first. On any failure the
        /// list gathered so far is returned, which may be empty or partly filled.
        /// </summary>
        public static List<DateTime> GetIncomeStatementDates(string symbol, IncomeStatement.PeriodType periodType)
        {
            List<DateTime> dates = new List<DateTime>();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select asof from incomestatement where symbol=@symbol ");

                // Here the period number is quoted as a string, while the other queries append it
                // as a bare number.
                sbQuery.Append("and period='").Append(periodType.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append("'");
                // "order by 1" sorts on the first selected column, asof, so the list comes back in
                // ascending date order.
                sbQuery.Append(" order by 1 asc;");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlReader = sqlCommand.ExecuteReader();

                // Each row adds one date. If the symbol has no rows for this period, the list
                // stays empty and is returned as is.
                while (sqlReader.Read())
                {
                    DateTime dt = sqlReader.GetDateTime(0);
                    dates.Add(dt);
                }

                return dates;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // The same list is returned on error, so callers see the rows read before the
                // failure and nothing more.
                return dates;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Finds the newest asof for the symbol and period. It returns null when no rows match, and
        /// the first overload of GetIncomeStatement relies on that null to stop early.
        /// </summary>
        public static DateTime? GetLatestIncomeStatementDate(string symbol, IncomeStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            // This starting value is what comes back if an exception is thrown before the reader
            // sets dt. In that case GetIncomeStatement receives a value, not null, and goes on to
            // run its second query.
            DateTime? dt = System.DateTime.Parse("01-01-0001");

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select max(asof) from incomestatement");

                sbQuery.Append(" where symbol=@symbol ");
                // The period is appended as a bare 0 or 1 number, which is the same encoding the
                // other statements use.
                sbQuery.Append(" and period=").Append(periodType.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1);

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                // An aggregate without GROUP BY returns one row even when nothing matches, so Read
                // normally succeeds and the NULL check below does the real work.
                if (sqlReader.Read())
                {
                    // max(asof) over zero matching rows is NULL, and that NULL is turned into a
                    // null return to mean that no statement is stored.
                    if (!sqlReader.IsDBNull(0)) { dt = sqlReader.GetDateTime(0); } else { dt = null; }
                }

                return dt;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // On error, dt is either the initial value or whatever the reader had already
                // assigned to it.
                return dt;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }


        /// <summary>
        /// Returns the full statement with the newest asof for the symbol and period, or null when
        /// there is none or an error occurs. It runs two round trips: it calls
        /// GetLatestIncomeStatementDate, then opens its own connection for the row itself.
        /// </summary>
        public static IncomeStatement GetIncomeStatement(string symbol, IncomeStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                // This is a two-step lookup: it first finds the newest asof date, then fetches the
                // row for that date.
                DateTime? latestAsOf = GetLatestIncomeStatementDate(symbol, periodType);
                // A null from the date lookup means the table holds no row for this symbol and
                // period, so no connection is opened at all.
                if (!latestAsOf.HasValue) { return null; }

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue,cost_of_revenue,income_tax_expense,gross_profit,net_income,sga,net_income_applicable_to_common_shares,ebit,operating_expenses,research_and_development,interest_expense,period,modified from incomestatement where symbol=");
                sbQuery.Append("@symbol").Append(" ");
                sbQuery.Append("and period=")
                    .Append(periodType.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1)
                    .Append(" ");
                // The row is matched on the formatted date text. This only finds it if the
                // formatter reproduces the stored asof exactly.
                sbQuery.Append("and asof=")
                    .Append("'")
                    .Append(Utility.DateTimeToStringYYYYHMMHDD(latestAsOf.Value)).
                    Append("'").Append(";");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                // No row for the exact latest date, which can happen if rows change between the
                // two queries or the date text does not match, gives null.
                if (!sqlReader.Read()) { return null; }

                IncomeStatement incomeStatement = new IncomeStatement();

                // Symbol and asof are read without a NULL check, so a NULL in either column throws
                // and the catch returns null.
                incomeStatement.Symbol = sqlReader.GetString(0);
                incomeStatement.AsOf = sqlReader.GetDateTime(1);
                // Columns that are NULL are skipped, so the matching properties keep whatever
                // default IncomeStatement gives them. InsertIncomeStatements writes NaN values as
                // NULL, so NULL is how a missing figure is stored.
                if (!sqlReader.IsDBNull(2)) { incomeStatement.TotalRevenue = sqlReader.GetDouble(2); }
                if (!sqlReader.IsDBNull(3)) { incomeStatement.CostOfRevenue = sqlReader.GetDouble(3); }
                if (!sqlReader.IsDBNull(4)) { incomeStatement.IncomeTaxExpense = sqlReader.GetDouble(4); }
                if (!sqlReader.IsDBNull(5)) { incomeStatement.GrossProfit = sqlReader.GetDouble(5); }
                if (!sqlReader.IsDBNull(6)) { incomeStatement.NetIncome = sqlReader.GetDouble(6); }
                if (!sqlReader.IsDBNull(7)) { incomeStatement.SGA = sqlReader.GetDouble(7); }
                if (!sqlReader.IsDBNull(8)) { incomeStatement.NetIncomeApplicableToCommonShares = sqlReader.GetDouble(8); }
                if (!sqlReader.IsDBNull(9)) { incomeStatement.EBIT = sqlReader.GetDouble(9); }
                if (!sqlReader.IsDBNull(10)) { incomeStatement.OperatingExpenses = sqlReader.GetDouble(10); }
                if (!sqlReader.IsDBNull(11)) { incomeStatement.ResearchAndDevelopment = sqlReader.GetDouble(11); }
                if (!sqlReader.IsDBNull(12)) { incomeStatement.InterestExpense = sqlReader.GetDouble(12); }
                // A stored 0 becomes Annual and any other value becomes Quarterly, which reverses
                // the 0/1 encoding used when writing.
                if (!sqlReader.IsDBNull(13)) { incomeStatement.Period = (sqlReader.GetInt32(13) == 0 ? IncomeStatement.PeriodType.Annual : IncomeStatement.PeriodType.Quarterly); }
                if (!sqlReader.IsDBNull(14)) { incomeStatement.Modified = sqlReader.GetDateTime(14); }

                return incomeStatement;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Builds a time series of total revenue for the symbol, newest first. Rows with NULL
        /// revenue are left out, and on error the result is null rather than an empty collection.
        /// </summary>
        public static TimeSeriesCollection GetRevenue(string symbol, IncomeStatement.PeriodType period)
        {
            TimeSeriesCollection collection = new TimeSeriesCollection();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue from incomestatement where symbol=@symbol").Append(" ");
                // Sorting by asof descending puts the most recent period first in the collection.
                sbQuery.Append(" and period=").Append(period.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append(" order by asof desc;");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                while (sqlReader.Read())
                {
                    TimeSeriesElement element = new TimeSeriesElement();

                    element.Symbol = sqlReader.GetString(0);
                    element.AsOf = sqlReader.GetDateTime(1);
                    // Quarterly picks the quarterly revenue element type, and any other period
                    // picks the annual one.
                    element.Type = period.Equals(IncomeStatement.PeriodType.Quarterly) ? TimeSeriesElement.ElementType.QuarterlyIncomeStatementRevenue : TimeSeriesElement.ElementType.AnnualIncomeStatementRevenue;

                    // A NULL revenue skips the row before it is added, so the collection can hold
                    // fewer elements than there are stored rows.
                    if (!sqlReader.IsDBNull(2)) { element.Value = sqlReader.GetDouble(2); } else { continue; }

                    collection.Add(element);
                }

                return collection;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // Unlike GetIncomeStatementDates, which returns its list on error, this returns
                // null, so callers have to check for null as well as for an empty collection.
                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Builds a series of gross profit as a percentage of total revenue for each stored period,
        /// newest first, defaulting to annual statements. Rows missing either figure, or with zero
        /// gross profit, are not included.
        /// </summary>
        public static TimeSeriesCollection GetProfitMargin(string symbol, IncomeStatement.PeriodType period = IncomeStatement.PeriodType.Annual)
        {
            TimeSeriesCollection collection = new TimeSeriesCollection();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue,gross_profit from incomestatement where symbol=@symbol").Append(" ");
                // The same filter and descending order as GetRevenue, so the two series line up
                // date for date wherever both figures exist.
                sbQuery.Append(" and period=").Append(period.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append(" order by asof desc;");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                while (sqlReader.Read())
                {
                    TimeSeriesElement element = new TimeSeriesElement();

                    element.Symbol = sqlReader.GetString(0);
                    element.AsOf = sqlReader.GetDateTime(1);
                    // The element type is chosen by the same rule as in GetRevenue: Quarterly
                    // gives the quarterly type and everything else gives the annual type.
                    element.Type = period.Equals(IncomeStatement.PeriodType.Quarterly) ? TimeSeriesElement.ElementType.QuarterlyIncomeStatementRevenue : TimeSeriesElement.ElementType.AnnualIncomeStatementRevenue;

                    // Revenue is checked for NULL before it is read, because GetDouble on a NULL
                    // column would throw and end the whole loop through the catch.
                    if (sqlReader.IsDBNull(2)) { continue; }
                    double revenue = sqlReader.GetDouble(2);

                    if (sqlReader.IsDBNull(3)) { continue; }
                    double gp = sqlReader.GetDouble(3);
                    // A zero gross profit is skipped, so a 0% margin never shows up in the series.
                    if (0 == gp) { continue; }

                    // The margin is gross profit divided by revenue, scaled to a percent. For
                    // example, revenue 200 and gross profit 50 give (50 / 200) * 100 = 25.
                    element.Value = ((gp / revenue) * 100);

                    collection.Add(element);
                }

                return collection;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // Any failure, including one partway through reading, discards the rows already
                // built and returns null.
                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Works like GetProfitMargin, but only uses statements whose asof falls on or before
        /// maxDate. This lets a caller get the margins that were known as of a past date.
        /// </summary>
        public static TimeSeriesCollection GetProfitMarginMaxAsOf(string symbol, DateTime maxDate, IncomeStatement.PeriodType period = IncomeStatement.PeriodType.Annual)
        {
            TimeSeriesCollection collection = new TimeSeriesCollection();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue,gross_profit from incomestatement where symbol=@symbol").Append(" ");
                // The cutoff is inclusive, so a statement dated exactly on maxDate is included.
                // The date text comes from SqlUtils.SqlDate, not from the Utility formatter used
                // elsewhere in this class.
                sbQuery.Append(" and asof<='").Append(SqlUtils.SqlDate(maxDate, false)).Append("' ");
                sbQuery.Append(" and period=").Append(period.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append(" order by asof desc;");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                while (sqlReader.Read())
                {
                    TimeSeriesElement element = new TimeSeriesElement();

                    element.Symbol = sqlReader.GetString(0);
                    element.AsOf = sqlReader.GetDateTime(1);
                    element.Type = period.Equals(IncomeStatement.PeriodType.Quarterly) ? TimeSeriesElement.ElementType.QuarterlyIncomeStatementRevenue : TimeSeriesElement.ElementType.AnnualIncomeStatementRevenue;

                    if (sqlReader.IsDBNull(2)) { continue; }
                    double revenue = sqlReader.GetDouble(2);

                    if (sqlReader.IsDBNull(3)) { continue; }
                    double gp = sqlReader.GetDouble(3);
                    // The same skip rules as GetProfitMargin apply: rows with NULL revenue, NULL
                    // gross profit or zero gross profit are left out.
                    if (0 == gp) { continue; }

                    // For example, revenue 400 and gross profit 100 give a stored value of 25.
                    element.Value = ((gp / revenue) * 100);

                    collection.Add(element);
                }

                return collection;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Get IncomeStatement for the specified asof date.
        /// </summary>
        public static IncomeStatement GetIncomeStatement(string symbol, DateTime asof, IncomeStatement.PeriodType periodType)
        {
            // Fetches the statement stored for exactly this asof, symbol and period. Unlike the
            // overload without a date, it makes a single query and does not look up the latest
            // date first. It returns null when there is no match or when an error occurs.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue,cost_of_revenue,income_tax_expense,gross_profit,net_income,sga,net_income_applicable_to_common_shares,ebit,operating_expenses,research_and_development,interest_expense,period,modified from incomestatement where symbol=");
                sbQuery.Append("@symbol").Append(" ");
                sbQuery.Append("and period=").Append(periodType.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append(" ");
                // An exact equality match on the formatted date. A DateTime with a time part still
                // matches only if the formatter leaves that part out and the stored date is the
                // same.
                sbQuery.Append("and asof=")
                    .Append("'")
                    .Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).
                    Append("'").Append(";");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                // The first row is taken. The delete-then-insert in InsertIncomeStatements keeps
                // one row per symbol, asof and period as long as all writes go through it.
                if (!sqlReader.Read()) { return null; }

                IncomeStatement incomeStatement = new IncomeStatement();

                // Symbol and asof are required. A NULL in either throws, and the catch turns that
                // into null.
                incomeStatement.Symbol = sqlReader.GetString(0);
                incomeStatement.AsOf = sqlReader.GetDateTime(1);

                // The same NULL-skipping mapping as the other overload. Any column change has to
                // be made in the select list and in all three mapping blocks.
                if (!sqlReader.IsDBNull(2)) { incomeStatement.TotalRevenue = sqlReader.GetDouble(2); }
                if (!sqlReader.IsDBNull(3)) { incomeStatement.CostOfRevenue = sqlReader.GetDouble(3); }
                if (!sqlReader.IsDBNull(4)) { incomeStatement.IncomeTaxExpense = sqlReader.GetDouble(4); }
                if (!sqlReader.IsDBNull(5)) { incomeStatement.GrossProfit = sqlReader.GetDouble(5); }
                if (!sqlReader.IsDBNull(6)) { incomeStatement.NetIncome = sqlReader.GetDouble(6); }
                if (!sqlReader.IsDBNull(7)) { incomeStatement.SGA = sqlReader.GetDouble(7); }
                if (!sqlReader.IsDBNull(8)) { incomeStatement.NetIncomeApplicableToCommonShares = sqlReader.GetDouble(8); }
                if (!sqlReader.IsDBNull(9)) { incomeStatement.EBIT = sqlReader.GetDouble(9); }
                if (!sqlReader.IsDBNull(10)) { incomeStatement.OperatingExpenses = sqlReader.GetDouble(10); }
                if (!sqlReader.IsDBNull(11)) { incomeStatement.ResearchAndDevelopment = sqlReader.GetDouble(11); }
                if (!sqlReader.IsDBNull(12)) { incomeStatement.InterestExpense = sqlReader.GetDouble(12); }
                // A stored 0 is read as Annual and any other value as Quarterly.
                if (!sqlReader.IsDBNull(13)) { incomeStatement.Period = (sqlReader.GetInt32(13) == 0 ? IncomeStatement.PeriodType.Annual : IncomeStatement.PeriodType.Quarterly); }
                if (!sqlReader.IsDBNull(14)) { incomeStatement.Modified = sqlReader.GetDateTime(14); }

                return incomeStatement;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Get the latest IncomeStatement on or before the specified asof date.
        /// </summary>
        public static IncomeStatement GetIncomeStatementMaxAsOf(string symbol, DateTime asof, IncomeStatement.PeriodType periodType)
        {
            // Returns the newest statement dated on or before asof, or null when every stored
            // statement is later or an error occurs. For example, with statements for years A < B
            // < C and an asof between B and C, it returns B.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                StringBuilder sbQuery = new StringBuilder();

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                //
                // Build SQL Query
                //
                sbQuery.Append("select symbol,asof,total_revenue,cost_of_revenue,income_tax_expense,gross_profit,net_income,sga,net_income_applicable_to_common_shares,ebit,operating_expenses,research_and_development,interest_expense,period,modified from incomestatement where symbol=");
                sbQuery.Append("@symbol").Append(" ");
                sbQuery.Append("and period=").Append(periodType.Equals(IncomeStatement.PeriodType.Annual) ? 0 : 1).Append(" ");
                // An inclusive upper bound, so a statement dated exactly on asof is chosen over
                // any earlier one.
                sbQuery.Append("and asof<=")
                    .Append("'")
                    .Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).
                    Append("'");

                // Descending order with limit 1 keeps only the latest qualifying row, and that is
                // what makes this an "on or before" lookup rather than a list.
                sbQuery.Append(" order by asof desc limit 1;");

                sqlQuery = sbQuery.ToString();

                //
                // Create SQL Command
                //
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();

                // No qualifying row means nothing is dated on or before asof, so null is returned.
                if (!sqlReader.Read()) { return null; }

                IncomeStatement incomeStatement = new IncomeStatement();

                // From here on the mapping is the same as in both GetIncomeStatement overloads.
                incomeStatement.Symbol = sqlReader.GetString(0);
                incomeStatement.AsOf = sqlReader.GetDateTime(1);

                if (!sqlReader.IsDBNull(2)) { incomeStatement.TotalRevenue = sqlReader.GetDouble(2); }
                if (!sqlReader.IsDBNull(3)) { incomeStatement.CostOfRevenue = sqlReader.GetDouble(3); }
                if (!sqlReader.IsDBNull(4)) { incomeStatement.IncomeTaxExpense = sqlReader.GetDouble(4); }
                if (!sqlReader.IsDBNull(5)) { incomeStatement.GrossProfit = sqlReader.GetDouble(5); }
                if (!sqlReader.IsDBNull(6)) { incomeStatement.NetIncome = sqlReader.GetDouble(6); }
                if (!sqlReader.IsDBNull(7)) { incomeStatement.SGA = sqlReader.GetDouble(7); }
                if (!sqlReader.IsDBNull(8)) { incomeStatement.NetIncomeApplicableToCommonShares = sqlReader.GetDouble(8); }
                if (!sqlReader.IsDBNull(9)) { incomeStatement.EBIT = sqlReader.GetDouble(9); }
                if (!sqlReader.IsDBNull(10)) { incomeStatement.OperatingExpenses = sqlReader.GetDouble(10); }
                if (!sqlReader.IsDBNull(11)) { incomeStatement.ResearchAndDevelopment = sqlReader.GetDouble(11); }
                if (!sqlReader.IsDBNull(12)) { incomeStatement.InterestExpense = sqlReader.GetDouble(12); }
                if (!sqlReader.IsDBNull(13)) { incomeStatement.Period = (sqlReader.GetInt32(13) == 0 ? IncomeStatement.PeriodType.Annual : IncomeStatement.PeriodType.Quarterly); }
                if (!sqlReader.IsDBNull(14)) { incomeStatement.Modified = sqlReader.GetDateTime(14); }

                return incomeStatement;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return null;
            }
            finally
            {
                if (sqlCommand != null) { sqlCommand.Dispose(); }
                if (sqlReader != null) { sqlReader.Close(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Replaces the given statements in the table. For each one it first deletes any row with
        /// the same symbol, asof and period, then inserts the new values, all inside one
        /// transaction that is committed only once every insert has succeeded. It returns true
        /// after the commit and false after logging any error.
        /// </summary>
        public static bool InsertIncomeStatements(List<IncomeStatement> incomeStatements)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            string sqlQuery = null;

            try
            {
                // The time is captured once before the loop, so every row in this batch gets the
                // same modified stamp. CheckIncomeStatementModifiedOn can then match on that
                // stamp.
                DateTime modified = System.DateTime.Now;

                //
                // Create SQL Connection to Data Source
                //
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The deletes and inserts share this transaction, so readers on other connections
                // do not see the mix of deleted and newly inserted rows until the commit.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                // All deletes run before any insert. Two statements in the list with the same
                // symbol, asof and period would therefore both be inserted, because the delete
                // pass happens once before either insert.
                DeleteIncomeStatements(incomeStatements, sqlConnection, sqlTransaction);

                //
                // Process Market Data 
                //
                for (int i = 0; i < incomeStatements.Count; i++)
                {
                    IncomeStatement incomeStatement = incomeStatements[i];
                    StringBuilder sbQuery = new StringBuilder();

                    // The column order here must match the order of the values appended below, one
                    // entry for each of the fifteen columns.
                    sbQuery.Append("insert into incomestatement (symbol,asof,total_revenue,cost_of_revenue,income_tax_expense,gross_profit,net_income,sga,net_income_applicable_to_common_shares,ebit,operating_expenses,research_and_development,interest_expense,period,modified) ");
                    sbQuery.Append("values(");
                    sbQuery.Append("@symbol").Append(",");
                    // The asof date uses the same formatter as the reads and the delete, so the
                    // exact-date lookups can find the row again.
                    sbQuery.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(incomeStatement.AsOf)).Append("'").Append(",");

                    // NaN marks a missing figure and is written as SQL null. Other values use the
                    // invariant culture so the decimal separator is always a period: 1234.5 is
                    // written as 1234.5 even where the current culture would produce 1234,5.
                    if (!Double.IsNaN(incomeStatement.TotalRevenue)) { sbQuery.Append(incomeStatement.TotalRevenue.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.CostOfRevenue)) { sbQuery.Append(incomeStatement.CostOfRevenue.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.IncomeTaxExpense)) { sbQuery.Append(incomeStatement.IncomeTaxExpense.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.GrossProfit)) { sbQuery.Append(incomeStatement.GrossProfit.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.NetIncome)) { sbQuery.Append(incomeStatement.NetIncome.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.SGA)) { sbQuery.Append(incomeStatement.SGA.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.NetIncomeApplicableToCommonShares)) { sbQuery.Append(incomeStatement.NetIncomeApplicableToCommonShares.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.EBIT)) { sbQuery.Append(incomeStatement.EBIT.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.OperatingExpenses)) { sbQuery.Append(incomeStatement.OperatingExpenses.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.ResearchAndDevelopment)) { sbQuery.Append(incomeStatement.ResearchAndDevelopment.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }
                    if (!Double.IsNaN(incomeStatement.InterestExpense)) { sbQuery.Append(incomeStatement.InterestExpense.ToString(CultureInfo.InvariantCulture)).Append(","); } else { sbQuery.Append("null").Append(","); }

                    // The period is encoded the same way as in the other statements: Annual
                    // becomes 0 and any other period becomes 1.
                    sbQuery.Append((IncomeStatement.PeriodType.Annual.Equals(incomeStatement.Period) ? 0 : 1)).Append(",");
                    // Modified is written with the same formatter that
                    // CheckIncomeStatementModifiedOn uses when it compares.
                    sbQuery.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(modified)).Append("'");

                    sbQuery.Append(")");

                    sqlQuery = sbQuery.ToString();

                    // Each insert is enlisted in the transaction. Without that argument the
                    // command would not take part in the pending delete-and-insert batch.
                    MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    // Only the symbol is sent as a parameter. The numbers and dates were already
                    // written into the text above.
                    sqlCommand.Parameters.AddWithValue("@symbol", incomeStatement.Symbol);

                    // Commands are created and disposed once per statement. If one throws, the
                    // loop stops, Commit is never reached, and control passes to the catch.
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }

                //
                // Commit all the data 
                //
                sqlTransaction.Commit();

                // True is returned only after the commit has completed.
                return true;
            }
            catch (Exception ex)
            {
                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // sqlQuery holds the last statement built before the failure, so the log shows the
                // insert that was being run when it failed.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");

                //
                // Return
                //
                return false;
            }
            finally
            {
                // The transaction is disposed on every path. On the failure path no commit
                // happened, so the batch is not made permanent.
                if (sqlTransaction != null) { sqlTransaction.Dispose(); }
                if (sqlConnection != null) { sqlConnection.Close(); }
            }
        }

        /// <summary>
        /// Runs DeleteIncomeStatement for each statement in list order on the caller's connection
        /// and transaction. It returns true in every case, whatever the individual deletes
        /// returned.
        /// </summary>
        private static bool DeleteIncomeStatements(List<IncomeStatement> incomeStatements, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // An empty list runs no deletes, and InsertIncomeStatements then inserts nothing and
            // commits an empty transaction.
            for (int i = 0; i < incomeStatements.Count; i++)
            {
                DeleteIncomeStatement(incomeStatements[i], sqlConnection, sqlTransaction);
            }

            return true;
        }

        /// <summary>
        /// Helper method to delete Income Statements from DB
        /// </summary>
        private static bool DeleteIncomeStatement(IncomeStatement incomeStatement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            //
            // Create 'delete' SQL statement
            //
            StringBuilder sbDelete = new StringBuilder();

            // Removes the rows that share the statement's symbol, asof and period so the following
            // insert replaces them. It runs inside the caller's transaction and does not commit.
            string sqlQuery = null;

            try
            {

                //
                // Delete any existing records
                //
                sbDelete.Append("delete from incomestatement where ");
                // The symbol is bound as a parameter, and the date and period are written directly
                // into the text.
                sbDelete.Append("symbol=@symbol");
                sbDelete.Append(" and ");
                // The same date formatter as the insert, so the delete targets exactly the rows a
                // previous insert of this statement would have written.
                sbDelete.Append("asof='")
                    .Append(Utility.DateTimeToStringYYYYHMMHDD(incomeStatement.AsOf))
                    .Append("'");
                // Only rows for the same period type are removed, so annual and quarterly
                // statements with the same asof can sit side by side.
                sbDelete.Append(" and period=").Append(IncomeStatement.PeriodType.Annual.Equals(incomeStatement.Period) ? 0 : 1);

                sqlQuery = sbDelete.ToString();

                //
                // Delete from DB
                //
                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", incomeStatement.Symbol);

                // Deleting zero rows is not an error. A statement that has never been stored
                // simply deletes nothing.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                //
                // Rollback and return
                //
                sqlTransaction.Rollback();

                //
                // Log
                //
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // The query text is logged only if it had been built before the failure.
                if (sqlQuery != null) { MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + sqlQuery); }

                // Returns false after rolling back the shared transaction. InsertIncomeStatements
                // receives the rolled-back transaction from DeleteIncomeStatements, which returns
                // true in every case.
                return false;
            }
            finally
            {
            }
        }
    }
}
