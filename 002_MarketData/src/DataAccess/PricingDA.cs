/*
 * Reads and writes the market_data MySQL database: the securitymaster table of symbols and the
 * daily prices table, through static methods on a class that cannot be instantiated. Most public
 * methods open their own connection via SqlUtils.CreateMySqlConnection and MainDataSource, build
 * one SQL statement with a StringBuilder, run it with SqlUtils.COMMAND_TIMEOUT and release reader,
 * command and connection in a finally block. Failures are logged through MDTrace at DEBUG level
 * together with the SQL text, and become a plain return value (false, 0, null, an empty or partly
 * filled collection, or a default date) instead of an exception. The write path InsertPrice,
 * InsertPrices, DeletePrices and the private DeletePrice shares one connection and one
 * transaction, so the deletes and inserts for a batch commit or roll back together.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System.Text;
using System.Globalization;

namespace MarketData.DataAccess
{
    #region Header
    //
    // PROGRAM AND CLASSNAME
    // =====================
    // PricingDA.cs of MarketDataLib.DLL
    //
    // GENERAL COMMENTS
    // ================
    // Handles all the querying operations
    //
    // 12/15/2019
    //  Many of the queries were using old int_soft_date which was wrapped up in a function to convert to datetime. This was a performance
    //  and readibility problem a lot of the queries and were very old leftovers from in-house approach. Switched all functionality to now use 
    //  DATE for querying.
    //
    #endregion Header

    public class PricingDA
    {
        /// <summary>
        /// The only constructor is private and every member is static, so callers use the methods
        /// through the class name and no instance is ever created.
        /// </summary>
        private PricingDA() { }

        /// <summary>
        /// Adds a security to the security master
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="companyName"></param>
        /// <returns>true or false</returns>
        public static bool AddSecurity(string symbol, string companyName)
        {
            // Connection, transaction, command and query text are declared before the try so that
            // the finally block can release whichever of them got created, and the catch can log
            // the exact SQL that was being run when the failure happened.
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            try
            {
                // A null symbol is refused before Trim would throw on it. The trimmed symbol keeps
                // the caller's casing, so it is stored exactly as given apart from surrounding
                // white space.
                if (symbol == null)
                    return false;

                // Trim white spaces
                symbol = symbol.Trim();
                // SecurityExists runs on its own connection, outside the transaction opened below,
                // so the existence check and the insert are two separate steps. SecurityExists
                // also answers false when its query fails, in which case this method goes on to
                // the insert and any error there ends in the catch with false.
                if (SecurityExists(symbol))
                    return false;

                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                /// Start the transaction
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // Every row added through this method gets security_type EQUITY, so such symbols
                // are never returned by GetSymbolsETF, which only selects ETF and ETN rows. Other
                // columns of securitymaster, such as sector, industry and cik, are not set here.
                sqlQueryBld.Append("insert into securitymaster (symbol,company,security_type)");
                sqlQueryBld.Append("values(");
                sqlQueryBld.Append("@symbol").Append(",");
                sqlQueryBld.Append("@company").Append(",");
                sqlQueryBld.Append("'EQUITY'");
                sqlQueryBld.Append(")");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                // Symbol and company name are passed as command parameters, so quotes or other
                // characters in a company name do not change the SQL text.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.Parameters.AddWithValue("@company", companyName);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                /// Close all
                sqlTransaction.Commit();
                // True is returned only after Commit has run; a null symbol, an existing symbol
                // and any exception all produce the same false, so callers cannot tell those cases
                // apart from the result.
                return true;
            }
            catch (System.Exception ex)
            {
                // The exception is only logged, never rethrown. Because the transaction was not
                // committed, disposing it in the finally block leaves securitymaster unchanged.
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                // Release order is command, then transaction, then connection. Disposing an
                // ADO.NET transaction that was never committed rolls it back, which is what undoes
                // a half-finished insert when an exception skipped Commit.
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Check if the symbol exists in the table
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static bool SecurityExists(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            try
            {
                // Stays 0 when the reader yields no row or a NULL, and the final test maps 0 to
                // false.
                int count = 0;
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The comparison of symbol values is done by the database, so whether case matters
                // follows the column's collation and not C# string rules.
                sqlQueryBld.Append("select count(*) from securitymaster where symbol=@symbol ");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // A count(*) without GROUP BY always returns exactly one row, so this Read
                // normally succeeds; the IsDBNull guard only protects against an unexpected NULL.
                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        count = sqlReader.GetInt32(0);
                }
                // The command is disposed here on the success path and again in the finally block;
                // the reader and connection are only released in the finally block.
                sqlCommand.Dispose();
                // Any count above zero means the symbol exists, so duplicate rows for one symbol
                // still give true; for example a count of 2 returns true just as a count of 1
                // does.
                return count == 0 ? false : true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // A failed query returns false, the same value as a symbol that is not in
                // securitymaster, so a database error looks like a missing symbol to the caller.
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                // The reader is closed before the connection so the connection is no longer busy
                // with an open result set when it is closed.
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Only the symbols which are not in the security master
        /// </summary>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public static List<string> GetSymbolsNotIn(List<string> symbols)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Collects the symbols the database reports as already present in SecurityMaster, in
            // the order the rows come back.
            List<string> selectedSymbols = new List<string>();
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();

                // A null or empty input is handed straight back without a query, so a null
                // argument produces a null result rather than an empty list.
                if (symbols == null || symbols.Count == 0)
                    return symbols;

                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // SqlUtils.CreateInClause supplies the value list after IN; the symbols are
                // written into the SQL text by that helper rather than bound as command
                // parameters.
                sqlQueryBld.Append("select symbol from SecurityMaster where symbol in ").Append(SqlUtils.CreateInClause(symbols));

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    // Each symbol found is read as a string; the database may return several rows
                    // if securitymaster holds duplicates, and each one is added.
                    selectedSymbols.Add(sqlReader.GetString(0));
                }

                // The caller's own list is edited in place and that same list object is returned.
                // RemoveAll drops every entry equal to a found symbol, so duplicates go too: input
                // AAA, BBB, AAA with AAA already in the master leaves just BBB. String.Equals here
                // is an ordinal, case-sensitive comparison, so an input of aaa is only removed if
                // the database returns aaa exactly.
                for (int i = 0; i < selectedSymbols.Count; i++)
                {
                    symbols.RemoveAll(x => x.Equals(selectedSymbols[i]));
                }

                sqlCommand.Dispose();
                // The returned list holds only the input symbols that no securitymaster row
                // matched, keeping their original order.
                return symbols;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return selectedSymbols;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the count of prices on a single date.
        /// </summary>
        /// <param name="date"></param>
        /// <returns>the count</returns>
        public static int GetPriceCountOn(DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Stays 0 when no row or a NULL comes back, which matches the value returned on error.
            int result = 0;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Counts every price row on the date across all symbols. The date is written into
                // the SQL as a quoted literal produced by Utility.DateTimeToStringYYYYHMMHDD,
                // which must yield a form the date column compares against.
                sqlQueryBld.Append("select count(*) from prices where date='").Append(MarketData.Utils.Utility.DateTimeToStringYYYYHMMHDD(date)).Append("' ");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetInt32(0);
                }
                // The count is per row, so a symbol with two rows on the same date would be
                // counted twice.
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // Errors return 0, the same as a date for which no prices are stored.
                return 0;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Checks whether there is pricing for the symbol on a single date.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns>true or false</returns>
        public static bool CheckPricingOn(string symbol, DateTime date)
        {
            // Wraps the single symbol in a one-element list so both overloads run the same query.
            // A null symbol becomes a list holding null, which is not caught by the empty-list
            // check of the other overload.
            List<string> symbols = new List<string>();
            symbols.Add(symbol);
            return CheckPricingOn(symbols, date);
        }

        /// <summary>
        /// Checks whether there is pricing for any of the symbols on a single date.
        /// </summary>
        /// <param name="symbols"></param>
        /// <param name="date"></param>
        /// <returns>true or false</returns>
        public static bool CheckPricingOn(List<string> symbols, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            int count = 0;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // A null or empty symbol list answers false before any connection is opened.
                if (symbols == null || symbols.Count == 0)
                    return false;
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The date is a literal from Utility.DateTimeToStringYYYYHMMHDD and the symbol
                // list comes from SqlUtils.CreateInClause, so the whole condition is plain SQL
                // text with no parameters.
                sqlQueryBld.Append("select count(*) from prices where date='").Append(MarketData.Utils.Utility.DateTimeToStringYYYYHMMHDD(date)).Append("' ");
                // Because count(*) covers all matching rows, true means at least one listed symbol
                // has a price on that date, not all of them: with AAA and BBB listed and only AAA
                // priced, the count is 1 and the result is true.
                sqlQueryBld.Append("and symbol in ").Append(SqlUtils.CreateInClause(symbols));
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        count = sqlReader.GetInt32(0);
                }
                // Any count above zero gives true; errors give false, the same as no pricing.
                return count == 0 ? false : true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the earliest diary date from the prices table.
        /// </summary>
        /// <returns>datetime</returns>
        public static DateTime GetEarliestDate()
        {
            /// Creates a connection and builds the query.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            // DateTime.Parse turns this string into the first day of year 1, the
            // DateTime.MinValue. It remains the result when the table is empty or the query fails,
            // so callers receive a date rather than an exception in both cases.
            DateTime result = DateTime.Parse("01-01-0001");

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // min over the whole table ignores symbol and gives the earliest date on which any
                // price was stored.
                sqlQueryBld.Append("select min(date) from prices");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    // An aggregate without GROUP BY returns one row even on an empty table,
                    // holding NULL, so it is this IsDBNull check, not Read, that keeps the default
                    // date in that case.
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // On error the default from the declaration is returned, the same value as for an
                // empty table.
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the latest diary date for a particular symbol from the prices table.
        /// </summary>
        /// <returns>datetime</returns>
        public static DateTime GetLatestDate(string symbol)
        {
            /// Creates a connection and builds the query.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            // Returned unchanged when the symbol has no price rows or when the query fails.
            DateTime result = DateTime.Parse("01-01-0001");

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // max(date) for one symbol gives its most recent price date. GetPrice(string)
                // calls this overload first and then loads the row for the date it returns.
                sqlQueryBld.Append("select max(date) from prices");
                sqlQueryBld.Append(" where symbol=@symbol");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                // The symbol is bound as a parameter and is not trimmed or upper-cased here, so it
                // must match the stored value as the database compares it.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    // A symbol with no rows makes max return NULL, which leaves the default date
                    // in place.
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// List of symbols, we get the latest date
        /// CTE is used here to reduce the inner join cost of the querying.
        /// </summary>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public static DateTime GetLatestDate(List<string> symbols)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Stays the default when none of the listed symbols has any price row, or when the
            // query fails.
            DateTime result = DateTime.Parse("01-01-0001");

            try
            {
                /// Build the query: CTE query used for efficiency
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The CTE keeps one row per symbol holding that symbol's last price date, and the
                // outer min picks the earliest of them. With AAA last priced on day 10 and BBB on
                // day 7 the result is day 7, the latest date up to which every listed symbol that
                // has prices has been priced. A listed symbol with no price rows at all produces
                // no CTE row, so it does not pull the result down to the default.
                sqlQueryBld.Append(" WITH CTE AS ");
                sqlQueryBld.Append(" ( ");
                sqlQueryBld.Append(" select symbol, max(date) as date ");
                // The symbol list is built into the SQL text by SqlUtils.CreateInClause, the same
                // way as in GetSymbolsNotIn and CheckPricingOn.
                sqlQueryBld.Append(" from prices where symbol in").Append(SqlUtils.CreateInClause(symbols));
                sqlQueryBld.Append(" group by symbol ");
                sqlQueryBld.Append(" ) ");
                sqlQueryBld.Append(" select min(date) from CTE ");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    // The outer min over an empty CTE still returns one row holding NULL, which
                    // this check turns into the default date.
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the latest diary date from the prices table.
        /// </summary>
        /// <returns>datetime</returns>
        public static DateTime GetLatestDate()
        {
            /// Creates a connection and builds the query.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            // Remains the result when the prices table is empty or the query fails.
            DateTime result = DateTime.Parse("01-01-0001");

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // max over the whole table ignores symbol and gives the most recent date on which
                // any price was stored.
                sqlQueryBld.Append("select max(date) from prices");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the latest diary date for a symbol from the prices table on or before the date
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetLatestDateOnOrBefore(string symbol, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Returned unchanged when the symbol has no price on or before the date, or when the
            // query fails.
            DateTime result = DateTime.Parse("01-01-0001");
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The largest stored date that is not after the given date: with prices on days 3
                // and 8 and a date of day 5 the result is day 3, and with a date of day 8 it is
                // day 8 itself, because the bound is inclusive.
                sqlQueryBld.Append("select max(date) from prices");
                sqlQueryBld.Append(" where symbol=@symbol").Append(" ");
                // The upper bound is formatted by SqlUtils.SqlDate with false as its second
                // argument, a different helper from the Utility.DateTimeToStringYYYYHMMHDD used by
                // most other queries here, and is written into the SQL as a quoted literal.
                sqlQueryBld.Append(" and date<='").Append(SqlUtils.SqlDate(date, false)).Append("'");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the earliest diary date from the prices table for the particular symbol
        /// </summary>
        /// <returns>datetime</returns>
        public static DateTime GetEarliestDate(string symbol)
        {
            /// Creates a connection and builds the query.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            // Returned unchanged when the symbol has no price rows or when the query fails.
            DateTime result = DateTime.Parse("01-01-0001");

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // min(date) for one symbol gives the first date on which it was priced; a symbol
                // with no rows yields NULL and so keeps the default.
                sqlQueryBld.Append("select min(date) from prices");
                sqlQueryBld.Append(" where symbol=@symbol");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        result = sqlReader.GetDateTime(0);
                }
                return result;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get pricing dates for a symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static List<DateTime> GetPricingDatesForSymbol(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Returned empty for a null symbol, for a symbol without prices, or when the query
            // fails before any row was read.
            List<DateTime> priceDates = new List<DateTime>();

            try
            {
                if (symbol == null)
                    return priceDates;
                // The symbol is upper-cased before the lookup, so a caller passing lower-case
                // input still matches rows whose symbol is stored in upper case. Other lookups in
                // this class pass the symbol through unchanged.
                symbol = symbol.ToUpper();
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Oldest first, the opposite order of GetPricingDates and GetPricingDatesBetween,
                // which return newest first.
                sqlQueryBld.Append("select date from prices where symbol=@symbol order by date asc");
                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    // One entry per stored row, so duplicate rows for a date would give that date
                    // more than once.
                    priceDates.Add(sqlReader.GetDateTime(0));
                }
                return priceDates;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // If a row fails to read, the dates collected before it are returned.
                return priceDates;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get the pricing dates on or after the lower boundary
        /// </summary>
        /// <param name="lowerBoundary"></param>
        /// <returns></returns>
        public static List<DateTime> GetPricingDates(DateTime lowerBoundary)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            List<DateTime> priceDates = new List<DateTime>();

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Distinct dates across all symbols, newest first. The lower bound is inclusive
                // and is formatted by SqlUtils.ToSqlDateTime with false as its second argument.
                sqlQueryBld.Append("select distinct(date) from prices where date>='").Append(SqlUtils.ToSqlDateTime(lowerBoundary, false)).Append("' order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    priceDates.Add(sqlReader.GetDateTime(0));
                }
                // Each distinct date appears once however many symbols were priced on it.
                return priceDates;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return priceDates;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get the prices dates between the boundaries
        /// </summary>
        /// <param name="lowerBoundary"></param>
        /// <param name="upperBoundary"></param>
        /// <returns></returns>
        public static List<DateTime> GetPricingDatesBetween(DateTime lowerBoundary, DateTime upperBoundary)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Returned empty when no date falls in the range or the query fails before any row was
            // read.
            List<DateTime> priceDates = new List<DateTime>();
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Both bounds are inclusive; a lower bound later than the upper bound simply
                // matches nothing and returns an empty list rather than an error.
                sqlQueryBld.Append("select distinct(date) from prices where date>='").Append(SqlUtils.ToSqlDateTime(lowerBoundary, false)).Append("' ");
                sqlQueryBld.Append("and date<='").Append(SqlUtils.ToSqlDateTime(upperBoundary, false)).Append("'");
                // Newest first, matching GetPricingDates.
                sqlQueryBld.Append(" order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    priceDates.Add(sqlReader.GetDateTime(0));
                }
                return priceDates;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return priceDates;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets all symbols in security master.
        /// </summary>
        /// <returns></returns>
        public static List<String> GetSymbols()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Returned empty if the query fails before any row was read; otherwise holds each
            // symbol read so far.
            List<String> symbols = new List<String>();

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // distinct collapses repeated symbol rows, and order by symbol makes the database
                // return them sorted, so the list needs no sorting in C#.
                sqlQueryBld.Append("select distinct symbol from securitymaster ");
                sqlQueryBld.Append("order by symbol;");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    symbols.Add(sqlReader.GetString(0));
                }
                return symbols;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return symbols;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets all ETF symbols in security master.
        /// </summary>
        /// <returns></returns>
        public static List<String> GetSymbolsETF()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            List<String> symbols = new List<String>();

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Only rows whose security_type is ETF or ETN are selected; symbols added through
                // AddSecurity are typed EQUITY and are therefore left out.
                sqlQueryBld.Append("select distinct symbol from securitymaster where security_type in ('ETF','ETN')");
                sqlQueryBld.Append("order by symbol;");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    symbols.Add(sqlReader.GetString(0));
                }
                return symbols;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // On failure the symbols read before the error are returned, so a partial list
                // looks the same as a complete one to the caller.
                return symbols;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the companyname for a symbol.
        /// </summary>
        /// <returns></returns>
        public static String GetNameForSymbol(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The symbol is bound as a parameter; the company column of the first matching row
                // is the result.
                sqlQueryBld.Append("select company from securitymaster where symbol=");
                sqlQueryBld.Append("@symbol").Append(";");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // No matching row returns null, the same value as a failure, so callers cannot
                // tell a missing symbol from a database error.
                if (sqlReader.Read() == false)
                    return null;
                String value = sqlReader.GetString(0);
                // The company name is returned upper-cased, whatever casing it was stored with.
                if (value != null)
                    value = value.ToUpper();
                return value;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the sector value.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static String GetSectorForSymbol(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select sector from securitymaster where symbol=");
                sqlQueryBld.Append("@symbol").Append(";");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (sqlReader.Read() == false)
                    return null;
                // Stays null when the sector column is NULL, so null covers an unknown symbol, a
                // missing sector and a failed query alike.
                String value = null;
                if (!sqlReader.IsDBNull(0))
                    value = sqlReader.GetString(0);
                return value;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the industry value.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static String GetIndustryForSymbol(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select industry from securitymaster where symbol=");
                sqlQueryBld.Append("@symbol").Append(";");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (sqlReader.Read() == false)
                    return null;
                // Stays null when the industry column is NULL, which the caller cannot tell apart
                // from an unknown symbol or a failed query.
                String value = null;
                if (!sqlReader.IsDBNull(0))
                    value = sqlReader.GetString(0);
                return value;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the symbols in security master that have no CIK.
        /// </summary>
        /// <returns></returns>
        public static List<String> GetSymbolsForNullCIK()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            // Filled row by row; the list is only returned on success.
            List<String> symbols = new List<String>();

            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Selects symbols whose cik column is still unset; UpdateCIKForSymbol is the
                // method in this class that writes that column.
                sqlQueryBld.Append("select distinct symbol from securitymaster where cik is null");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    string symbol = sqlReader.GetString(0);
                    symbols.Add(symbol);
                }
                return symbols;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // Unlike the other list readers here, a failure returns null rather than the
                // partly filled list, so callers must check for null before using the result.
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets CIK for a symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static string GetCIKForSymbol(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // distinct collapses several rows carrying the same CIK into one.
                sqlQueryBld.Append("select distinct cik from securitymaster where symbol=");
                sqlQueryBld.Append("@symbol");
                // Rows with a NULL cik are excluded, so a symbol whose CIK was never set produces
                // no row and the method returns null.
                sqlQueryBld.Append(" and cik is not null;");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // No row gives null; if the symbol has more than one different CIK, only the first
                // row the reader returns is used.
                if (sqlReader.Read() == false)
                    return null;
                string value = sqlReader.GetString(0);
                return value;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Updates the CIK for symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="cik"></param>
        /// <returns></returns>
        public static bool UpdateCIKForSymbol(string symbol, string cik)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            try
            {
                // Both values must be non-null; nothing else, such as whether the symbol exists or
                // the CIK format, is checked before the update.
                if (symbol == null || cik == null)
                    return false;

                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                /// Start the transaction
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // The update touches every securitymaster row with this symbol, so duplicate
                // symbol rows all receive the same CIK.
                sqlQueryBld.Append("update securitymaster ");
                sqlQueryBld.Append("set ");
                sqlQueryBld.Append("cik=@cik").Append(" ");
                sqlQueryBld.Append(" where symbol=@symbol");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@cik", cik);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The affected-row count is not examined, so a symbol that is not in
                // securitymaster still leads to true after Commit.
                sqlCommand.ExecuteNonQuery();
                /// Close all
                sqlTransaction.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // Any exception returns false; since Commit was not reached, disposing the
                // transaction in the finally block leaves the table unchanged.
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the price for a symbol validating with a date
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Price</returns>
        public static Price GetPrice(string symbol, DateTime pricingDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Price price = null;
            string sqlQuery = null;
            try
            {
                // When Utility.IsEpoch accepts the pricing date the method returns null at once,
                // without opening a connection.
                if (MarketData.Utils.Utility.IsEpoch(pricingDate))
                    return null;

                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The nine columns are read back by position below, 0 for date through 8 for
                // source, so their order here must stay in step with those ordinals.
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol").Append(" ");
                // The date is matched exactly as a quoted literal from
                // Utility.DateTimeToStringYYYYHMMHDD; only the symbol is a parameter.
                sqlQueryBld.Append("and date='").Append(Utility.DateTimeToStringYYYYHMMHDD(pricingDate)).Append("'").Append(" ");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // At most one row is read; if the symbol has no price on that date, price stays
                // null and null is returned.
                if (sqlReader.Read() == true)
                {
                    price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);

                    // A NULL price or volume column is skipped and the property keeps whatever the
                    // Price constructor set, unlike GetPrice(string), which writes NaN for missing
                    // prices and 0 for missing volume.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;
                }
                return price;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                // If reading fails after the Price was created, the partly filled object is
                // returned rather than null.
                return price;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the recent price for the symbol
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Price</returns>
        public static Price GetPrice(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Price price = null;
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // Two round trips: GetLatestDate(string) finds the symbol's most recent price date
                // on its own connection, and the row for that date is then loaded here. A symbol
                // without prices yields the default date from GetLatestDate, and an IsEpoch date
                // returns null before the second query.
                DateTime date = GetLatestDate(symbol);
                if (MarketData.Utils.Utility.IsEpoch(date))
                    return null;
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol").Append(" ");
                // The date found above is matched exactly, so the row read is the latest one
                // stored for the symbol.
                sqlQueryBld.Append("and date='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("'").Append(" ");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (sqlReader.Read() == true)
                {
                    price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);
                    // In this overload NULL prices become NaN and a NULL volume becomes 0.
                    // InsertPrices writes NaN fields back as SQL null, so a Price read here and
                    // saved again keeps its missing values missing.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    else
                        price.Open = Double.NaN;

                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    else
                        price.High = Double.NaN;

                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    else
                        price.Low = Double.NaN;

                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    else
                        price.Close = Double.NaN;

                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    else
                        price.Volume = 0;
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    else
                        price.AdjClose = Double.NaN;
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;
                }
                // null when GetLatestDate gave an IsEpoch date or no row came back; otherwise the
                // fully populated latest Price.
                return price;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return price;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets all prices for a symbol, most recent first
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPrices(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            // Starts empty; on failure the prices gathered so far are returned, so the caller may
            // get a shorter history than is stored.
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // All rows for the symbol, newest first, with no date window and no row limit.
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    // A NULL date or symbol throws, and the catch below turns that into returning
                    // only the rows collected before the bad one.
                    if (!sqlReader.IsDBNull(0))
                        price.Date = sqlReader.GetDateTime(0);
                    else
                        throw new Exception("Date cannot be null");

                    if (!sqlReader.IsDBNull(1))
                        price.Symbol = sqlReader.GetString(1);
                    else
                        throw new Exception("Symbol cannot be null");

                    // Missing numeric columns are written as NaN and a missing volume as 0, the
                    // same convention as GetPrice(string).
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    else
                        price.Open = Double.NaN;

                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    else
                        price.High = Double.NaN;

                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    else
                        price.Low = Double.NaN;

                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    else
                        price.Close = Double.NaN;

                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    else
                        price.Volume = 0;

                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    else
                        price.AdjClose = Double.NaN;
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    // Rows are added in the newest-first order of the query.
                    prices.Add(price);
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the recent prices for a symbol but from the very last date
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPrices(string symbol, int days)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                sqlQueryBld.Append(" order by date desc");
                // days is appended as a number, so LIMIT yields the newest days rows; for example
                // days 5 returns at most the five most recent prices, and days 0 returns an empty
                // collection.
                sqlQueryBld.Append(" limit ").Append(days);

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                int count = 0;
                // count repeats the LIMIT cap on the client side, so the loop adds at most days
                // Prices even if more rows were to come back.
                while (sqlReader.Read() == true && count < days)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);

                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    else
                        price.Open = Double.NaN;

                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    else
                        price.High = Double.NaN;

                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    else
                        price.Low = Double.NaN;

                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    else
                        price.Close = Double.NaN;

                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    else
                        price.Volume = 0;
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    else
                        price.AdjClose = Double.NaN;
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    prices.Add(price);
                    count++;
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets up to the given number of prices for a symbol on or before the start date
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPrices(string symbol, DateTime startDate, int days)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // The lower end of the window comes from
                // DateGenerator.GenerateHistoricalDate(startDate, days * 2). Asking for twice the
                // count lets the window hold days rows even when some dates in it have no price,
                // while the LIMIT below still caps the result: with days 10 the window reaches
                // back to the date given for 20, and at most the 10 newest rows on or before
                // startDate come back.
                DateGenerator dateGenerator = new DateGenerator();

                /// start from x days before the startDate 
                DateTime lowerBoundaryDate = dateGenerator.GenerateHistoricalDate(startDate, days * 2);

                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                // startDate is the inclusive upper bound and the generated date the inclusive
                // lower bound, both written as quoted literals.
                sqlQueryBld.Append(" and date<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(startDate)).Append("'");
                sqlQueryBld.Append(" and date>=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(lowerBoundaryDate)).Append("'");
                sqlQueryBld.Append(" order by date desc");
                // Combined with the descending order, LIMIT keeps the rows closest to startDate.
                sqlQueryBld.Append(" limit ").Append(days);

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);
                    // NULL numeric columns are left at the Price defaults here instead of being
                    // set to NaN, so callers should not rely on NaN to detect them.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    prices.Add(price);
                }
                // May hold fewer than days prices when the window has fewer stored rows or a read
                // fails part way.
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets up to the given number of prices for a symbol on or after the start date
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPricesForward(string symbol, DateTime startDate, int days)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                // DateGenerator.GenerateFutureBusinessDate(startDate, days) gives the upper end of
                // the window. With ascending order and LIMIT days, the result is the first days
                // rows from startDate onward, oldest first, the reverse order of GetPrices(symbol,
                // startDate, days).
                DateGenerator dateGenerator = new DateGenerator();
                /// start from days after the start date 
                DateTime futureDate = dateGenerator.GenerateFutureBusinessDate(startDate, days);

                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                // startDate is inclusive, so a price on startDate itself is the first element when
                // it exists.
                sqlQueryBld.Append(" and date>=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(startDate)).Append("'");
                sqlQueryBld.Append(" and date<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(futureDate)).Append("'");
                sqlQueryBld.Append(" order by date asc");
                sqlQueryBld.Append(" limit ").Append(days);

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);
                    // NULL numeric columns keep the Price defaults rather than NaN, as in the
                    // backward-looking overload.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    prices.Add(price);
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the prices for a symbol on or before the start date, most recent first
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPricesOnOrBefore(string symbol, DateTime startDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Whole history up to and including startDate, newest first, with no row limit.
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                sqlQueryBld.Append(" and date<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(startDate)).Append("'");
                sqlQueryBld.Append(" order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);
                    // NULL numeric columns keep the Price defaults rather than NaN.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);
                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    prices.Add(price);
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the prices for a symbol from the start date back to the end date, most recent first
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPrices(string symbol, DateTime startDate, DateTime endDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                sqlQueryBld.Append(" ");
                // startDate is the upper bound and endDate the lower bound, matching the
                // newest-first order: a startDate of day 20 and an endDate of day 10 return days
                // 20 down to 10. Passed the other way round, the range is empty and so is the
                // result.
                sqlQueryBld.Append("and date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(startDate)).Append("'");
                sqlQueryBld.Append(" and date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(endDate)).Append("'");
                sqlQueryBld.Append(" order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);

                    // This overload writes NaN for NULL prices and 0 for a NULL volume, the same
                    // convention as GetPrices(string).
                    if (sqlReader.IsDBNull(2))
                        price.Open = Double.NaN;
                    else
                        price.Open = sqlReader.GetDouble(2);

                    if (sqlReader.IsDBNull(3))
                        price.High = Double.NaN;
                    else
                        price.High = sqlReader.GetDouble(3);

                    if (sqlReader.IsDBNull(4))
                        price.Low = Double.NaN;
                    else
                        price.Low = sqlReader.GetDouble(4);

                    if (sqlReader.IsDBNull(5))
                        price.Close = Double.NaN;
                    else
                        price.Close = sqlReader.GetDouble(5);

                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);
                    else
                        price.Volume = 0;

                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);
                    else
                        price.AdjClose = Double.NaN;
                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    // Both bounds are inclusive, so prices on startDate and on endDate are both
                    // included when stored.
                    prices.Add(price);
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Gets the prices for a symbol on or after the end date, most recent first
        /// </summary>
        /// <param name="symbol">string</param>
        /// <returns>Prices</returns>
        public static Prices GetPrices(string symbol, DateTime endDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            Prices prices = new Prices();
            string sqlQuery = null;
            try
            {
                /// Build the query
                StringBuilder sqlQueryBld = new StringBuilder();
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlQueryBld.Append("select date,symbol,open,high,low,close,volume,adjclose,source from prices where symbol=@symbol");
                sqlQueryBld.Append(" ");
                // endDate is the inclusive lower bound; every later row for the symbol comes back,
                // newest first, with no upper bound.
                sqlQueryBld.Append(" and date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(endDate)).Append("'");
                sqlQueryBld.Append(" order by date desc");

                sqlQuery = sqlQueryBld.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read() == true)
                {
                    Price price = new Price();
                    price.Date = sqlReader.GetDateTime(0);
                    price.Symbol = sqlReader.GetString(1);

                    // NULL numeric columns keep the Price defaults here rather than NaN, unlike
                    // the range overload above.
                    if (!sqlReader.IsDBNull(2))
                        price.Open = sqlReader.GetDouble(2);
                    if (!sqlReader.IsDBNull(3))
                        price.High = sqlReader.GetDouble(3);
                    if (!sqlReader.IsDBNull(4))
                        price.Low = sqlReader.GetDouble(4);
                    if (!sqlReader.IsDBNull(5))
                        price.Close = sqlReader.GetDouble(5);

                    if (!sqlReader.IsDBNull(6))
                        price.Volume = sqlReader.GetInt64(6);

                    if (!sqlReader.IsDBNull(7))
                        price.AdjClose = sqlReader.GetDouble(7);

                    if (!sqlReader.IsDBNull(8))
                        price.Source = (Price.PriceSource)Utility.CharToNum(sqlReader.GetChar(8));
                    else
                        price.Source = Price.PriceSource.Other;

                    prices.Add(price);
                }
                return prices;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return prices;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Function to save price in the database
        /// </summary>
        /// <param name="price">Price</param>
        /// <returns>bool</returns>
        public static bool InsertPrice(Price price)
        {
            /// Delete existing prices.
            Prices prices = new Prices();
            prices.Add(price);
            // InsertPrices deletes the row for this symbol and date inside its own transaction
            // before inserting, so a failed insert leaves the stored row in place.

            return InsertPrices(prices);
        }

        /// <summary>
        /// Function to save prices in the database
        /// </summary>
        /// <param name="prices">Prices</param>
        /// <returns>bool</returns>
        public static bool InsertPrices(Prices prices)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            string sqlQuery = null;
            try
            {
                // A null or empty batch returns false without opening a connection, the same value
                // as a failure.
                if (prices == null || prices.Count == 0)
                    return false;
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                /// Start the transaction
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                /// Delete the existing prices
                if (!DeletePrices(prices, sqlConnection, sqlTransaction))
                    return false;

                /// Build the query
                for (int i = 0; i < prices.Count; i++)
                {
                    // An entry whose five price fields are all NaN is only logged and left out.
                    // DeletePrices has already removed the stored row for every entry in the
                    // batch, so after Commit such an entry has no row for its symbol and date.
                    Price price = prices[i];

                    /// If the prices are all null, then we should not insert
                    if (Double.IsNaN(price.Open) && Double.IsNaN(price.Close) && Double.IsNaN(price.High) &&
                        Double.IsNaN(price.Low) && Double.IsNaN(price.AdjClose))
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Cannot insert null data price for {0}/{1}", price.Symbol, price.Date.ToShortDateString()));
                    }
                    else
                    {
                        StringBuilder sqlQueryBld = new StringBuilder();
                        sqlQueryBld.Append("insert into prices (date,symbol,open,high,low,close,volume,adjclose,source)");
                        sqlQueryBld.Append("values(");
                        // The date is written as a quoted literal; the symbol is the only value
                        // bound as a parameter.
                        sqlQueryBld.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(price.Date)).Append("'").Append(",");
                        sqlQueryBld.Append("@symbol").Append(",");

                        // Double.NaN.Equals is used because Equals treats NaN as equal to NaN,
                        // while == is false for any comparison with NaN. Each NaN field is written
                        // as SQL null, so Open NaN and High 12.5 produce null,12.5 in the values
                        // list.
                        if (Double.NaN.Equals(price.Open))
                            sqlQueryBld.Append("null").Append(",");
                        else
                            sqlQueryBld.Append(price.Open.ToString(CultureInfo.InvariantCulture)).Append(",");

                        if (Double.NaN.Equals(price.High))
                            sqlQueryBld.Append("null").Append(",");
                        else
                            sqlQueryBld.Append(price.High.ToString(CultureInfo.InvariantCulture)).Append(",");

                        if (Double.NaN.Equals(price.Low))
                            sqlQueryBld.Append("null").Append(",");
                        else
                            sqlQueryBld.Append(price.Low.ToString(CultureInfo.InvariantCulture)).Append(",");

                        // Volume is appended without a NaN check, and the numbers are written
                        // into the SQL text in invariant format, not as parameters.
                        if (Double.NaN.Equals(price.Close))
                            sqlQueryBld.Append("null").Append(",");
                        else
                            sqlQueryBld.Append(price.Close.ToString(CultureInfo.InvariantCulture)).Append(",");
                        sqlQueryBld.Append(price.Volume).Append(",");
                        if (Double.NaN.Equals(price.AdjClose))
                            sqlQueryBld.Append("null").Append(",");
                        else
                            sqlQueryBld.Append(price.AdjClose.ToString(CultureInfo.InvariantCulture)).Append(",");
                        // Source is stored as the integer value of the Price.PriceSource enum,
                        // which GetPrice and GetPrices read back through Utility.CharToNum.
                        sqlQueryBld.Append((int)price.Source);
                        sqlQueryBld.Append(")");
                        sqlQuery = sqlQueryBld.ToString();
                        // One command per row, bound to the shared connection and transaction so
                        // the deletes and all inserts commit together at the end.
                        MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                        sqlCommand.Parameters.AddWithValue("@symbol", price.Symbol);
                        sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                        sqlCommand.ExecuteNonQuery();
                        sqlCommand.Dispose();
                    }
                }

                /// Close all
                sqlTransaction.Commit();
                return true;
            }
            catch (System.Exception ex)
            {
                // Rolls back the deletes and any inserts already run in this batch. A failed
                // delete does not arrive here: the private DeletePrice has rolled back by then and
                // DeletePrices returns false, which leaves through the early return above.
                if (sqlTransaction != null)
                    sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // sqlQuery is still null when the failure happened before the first insert
                // statement was built, so the query line is only logged when there is one.
                if (sqlQuery != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                // The early return after a failed delete also passes through here, so the
                // transaction is disposed and the connection closed on every path.
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Function to delete a price
        /// </summary>
        /// <param name="symbol">string</param>
        /// <param name="date">DateTime</param>
        /// <returns>bool</returns>
        public static bool DeletePrice(string symbol, DateTime date)
        {
            // Uses its own connection and no transaction, so the delete takes effect on its own,
            // separate from any batch that InsertPrices may be running.
            MySqlConnection sqlConnection = null;
            string sqlQuery = null;
            try
            {
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sqlQueryBld = new StringBuilder();
                sqlQueryBld.Append("delete from prices where symbol=@symbol").Append(" ");
                // Matches exactly one symbol and date, with the date written as a literal from
                // Utility.DateTimeToStringYYYYHMMHDD.
                sqlQueryBld.Append("and date='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("'");
                sqlQuery = sqlQueryBld.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                // True even when no row matched, since the affected-row count is not examined.
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Delete price on or after specified date
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool DeletePriceOnOrAfter(string symbol, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            string sqlQuery = null;
            try
            {
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sqlQueryBld = new StringBuilder();
                sqlQueryBld.Append("delete from prices where symbol=@symbol").Append(" ");
                // The bound is inclusive, so the price on the given date is removed along with
                // every later one for the symbol.
                sqlQueryBld.Append("and date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("'");
                sqlQuery = sqlQueryBld.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();
                // True whether or not any rows were removed; only an exception gives false.
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Delete price on or before specified date
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool DeletePriceOnOrBefore(string symbol, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            string sqlQuery = null;
            try
            {
                /// Create connection first
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sqlQueryBld = new StringBuilder();
                sqlQueryBld.Append("delete from prices where symbol=@symbol").Append(" ");
                // The bound is inclusive, so the price on the given date is removed along with
                // every earlier one for the symbol.
                sqlQueryBld.Append("and date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("'");
                sqlQuery = sqlQueryBld.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();
                // True whether or not any rows were removed; only an exception gives false.
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was {0}", sqlQuery));
                return false;
            }
            finally
            {
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Function to delete a prices
        /// </summary>
        /// <param name="prices">Prices</param>
        /// <param name="sqlConnection">MySqlConnection</param>
        /// <param name="sqlTransaction">MySqlTransaction</param>
        /// <returns>bool</returns>
        private static bool DeletePrices(Prices prices, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // The loop stops at the first failed delete, whose transaction is already rolled back.
            for (int i = 0; i < prices.Count; i++)
            {
                // Calls the private overload that works inside the caller's connection and
                // transaction, not the public DeletePrice that opens its own connection.
                if (!DeletePrice(prices[i], sqlConnection, sqlTransaction))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Function to delete a price
        /// </summary>
        /// <param name="price">Price</param>
        /// <param name="sqlConnection">MySqlConnection</param>
        /// <param name="sqlTransaction">MySqlTransaction</param>
        /// <returns>bool</returns>
        private static bool DeletePrice(Price price, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // Deletes the row matching the price's symbol and date on the connection and
            // transaction handed in, so the removal only becomes permanent when the caller
            // commits.
            StringBuilder sqlQueryBld = new StringBuilder();
            string sqlQuery = null;
            try
            {
                sqlQueryBld.Append("delete from prices where ");
                sqlQueryBld.Append("symbol=@symbol");
                sqlQueryBld.Append(" and ");
                sqlQueryBld.Append("date='").Append(Utility.DateTimeToStringYYYYHMMHDD(price.Date)).Append("'");
                sqlQuery = sqlQueryBld.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                // Only the symbol is a parameter; the date is part of the SQL text.
                sqlCommand.Parameters.AddWithValue("@symbol", price.Symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                return true;
            }
            catch (System.Exception ex)
            {
                // The caller's transaction is rolled back here before false is returned, so the
                // caller must not commit it afterwards; InsertPrices just returns false in that
                // case.
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                if (sqlQuery != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + sqlQuery);
                return false;
            }
            finally
            {
            }
        }
    }
}
