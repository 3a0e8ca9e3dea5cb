/*
 * Reads dividend payment rows from the dividends table of the "portfolio_data" data source, either
 * as DividendPayment objects or as distinct account or symbol lists. Every query method opens its
 * own connection through SqlUtils.CreateMySqlConnection, builds the select text, maps each row by
 * column position and releases command, reader and connection in a finally block, so no connection
 * is held between calls. Any exception is written to MDTrace at DEBUG level and becomes a null
 * return, while a query that matches nothing yields an empty collection. The single-account
 * overloads wrap their argument in a one-element list and delegate to the list versions.
 */
using System;
using System.Text;
using System.Collections.Generic;

using MySql.Data.MySqlClient;

using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{
    //////////////////////////////////////////////////////////////////////////////////////
    // DividendPaymentDA 
    //
    //////////////////////////////////////////////////////////////////////////////////////
    public class DividendPaymentDA
    {
        /// <summary>
        /// Private so the class is never instantiated; every member is static and the class has no
        /// fields, so calls share no state.
        /// </summary>
        private DividendPaymentDA()
        {
        }

	    //////////////////////////////////////////////////////////////////////////////////////
	    // GetDividendPayments
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPayments()
        {
            // Returns every row in the table, newest payment_date first and by symbol within a
            // date. GetDividendPaymentsForAccountsAndSymbols also falls back to this method when
            // neither of its filter lists has entries.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            // Created before the try so an empty table still returns an empty collection; null is
            // returned only when an exception is caught.
            DividendPayments dividnedPayments = new DividendPayments();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                // The getters below address columns by position, so the select list order symbol,
                // payment_date, account, amount must stay in step with ordinals 0 to 3.
                strBuilder.Append("select symbol,payment_date,account,amount from dividends order by payment_date desc, symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DividendPayment dividendPayment = new DividendPayment();
                    // A NULL in any of the four columns makes the typed getter throw, which sends
                    // control to the catch and turns the whole result into null rather than
                    // skipping that row.
                    dividendPayment.Symbol = reader.GetString(0);
                    dividendPayment.PaymentDate = reader.GetDateTime(1);
                    dividendPayment.Account = reader.GetString(2);
                    dividendPayment.Amount = reader.GetDouble(3);
                    // Rows are appended in reader order, so the collection keeps the ordering
                    // given by the ORDER BY clause.
                    dividnedPayments.Add(dividendPayment);
                }

                // Releases the command and reader on the success path; the finally block releases
                // them again and covers the paths that leave through an exception.
                sqlCommand.Dispose();
                reader.Close();

                return dividnedPayments;
            }
            catch (Exception e)
            {
                // Callers see only a null result; the exception detail is kept only in the DEBUG
                // trace.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                // Runs on success and on failure, and each object is released only if it was
                // created, so a failure while opening the connection leaves sqlCommand and reader
                // null and skips them.
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentsForSymbol
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPaymentsForSymbol(string symbol)
        {
            // Same mapping as GetDividendPayments, restricted to one symbol passed as the @symbol
            // parameter rather than placed in the SQL text. With a single symbol the secondary
            // sort on symbol has no effect, so rows come back newest payment_date first.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            DividendPayments dividnedPayments = new DividendPayments();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select symbol,payment_date,account,amount from dividends ");
                strBuilder.Append("where symbol=@symbol");
                strBuilder.Append(" order by payment_date desc, symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // Bound after the command is built and before ExecuteReader; a symbol with no rows
                // gives an empty collection.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DividendPayment dividendPayment = new DividendPayment();
                    dividendPayment.Symbol = reader.GetString(0);
                    dividendPayment.PaymentDate = reader.GetDateTime(1);
                    dividendPayment.Account = reader.GetString(2);
                    dividendPayment.Amount = reader.GetDouble(3);
                    dividnedPayments.Add(dividendPayment);
                }

                sqlCommand.Dispose();
                reader.Close();

                return dividnedPayments;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentsForAccount
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPaymentsForAccount(string account)
        {
            // Wraps the single account in a list so one query path in
            // GetDividendPaymentsForAccounts serves both overloads.
            List<string> accounts = new List<string>();
            accounts.Add(account);

            return GetDividendPaymentsForAccounts(accounts);
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentsForAccounts
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPaymentsForAccounts(List<string> accounts)
        {
            // Returns rows whose account is in the given list, newest payment first and by symbol
            // within a date. The account values reach the SQL text through SqlUtils.CreateInClause
            // rather than through command parameters, so the exact where clause depends on that
            // helper's output.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            DividendPayments dividnedPayments = new DividendPayments();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select symbol,payment_date,account,amount from dividends ");
                strBuilder.Append("where account in ").Append(SqlUtils.CreateInClause(accounts));
                strBuilder.Append(" order by payment_date desc, symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DividendPayment dividendPayment = new DividendPayment();
                    dividendPayment.Symbol = reader.GetString(0);
                    dividendPayment.PaymentDate = reader.GetDateTime(1);
                    dividendPayment.Account = reader.GetString(2);
                    dividendPayment.Amount = reader.GetDouble(3);
                    dividnedPayments.Add(dividendPayment);
                }

                sqlCommand.Dispose();
                reader.Close();

                return dividnedPayments;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentsForAccountsAndSymbols
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPaymentsForAccountsAndSymbols(List<string> accounts, List<string> symbols)
        {
            // Builds an optional where clause from two filter lists and returns matching rows
            // ordered by payment_date descending, then account, then symbol. A list filters only
            // when it is non-null, non-empty and holds neither Constants.CONST_ALL nor an empty
            // string; any of those makes that list impose no filter.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            DividendPayments dividnedPayments = new DividendPayments();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select symbol,payment_date,account,amount from dividends ");

                // Checked after the connection is opened; the return still passes through the
                // finally block, which closes this connection, while GetDividendPayments opens its
                // own. Only both lists null or empty delegate, and that result follows
                // GetDividendPayments' ordering, which does not sort by account.
                if ((accounts == null || accounts.Count == 0) && (symbols == null || symbols.Count == 0))
                    return GetDividendPayments();

                // When the account filter applies it starts the where clause and a usable symbol
                // list is chained with "and". Example: accounts ["A1"] with symbols [CONST_ALL]
                // yields only "where account in" followed by CreateInClause's text for that list.
                if (accounts != null && accounts.Count > 0 && !accounts.Contains(Constants.CONST_ALL) && !accounts.Contains(""))
                {
                    strBuilder.Append("where account in ").Append(SqlUtils.CreateInClause(accounts)).Append(" ");

                    if (symbols != null && !symbols.Contains(Constants.CONST_ALL) && symbols.Count > 0 && !symbols.Contains(""))
                        strBuilder.Append("and symbol in ").Append(SqlUtils.CreateInClause(symbols)).Append(" ");
                }
                else if (symbols != null && !symbols.Contains(Constants.CONST_ALL) && symbols.Count > 0 && !symbols.Contains(""))
                    strBuilder.Append("where symbol in ").Append(SqlUtils.CreateInClause(symbols)).Append(" ");

                // Example: accounts [CONST_ALL] with symbols ["XYZ"] takes the else branch and
                // filters on symbol alone, while accounts empty with symbols [CONST_ALL] skips the
                // early return yet adds no where clause, so every row comes back in this three-key
                // ordering.
                strBuilder.Append(" order by payment_date desc, account, symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DividendPayment dividendPayment = new DividendPayment();
                    dividendPayment.Symbol = reader.GetString(0);
                    dividendPayment.PaymentDate = reader.GetDateTime(1);
                    dividendPayment.Account = reader.GetString(2);
                    dividendPayment.Amount = reader.GetDouble(3);
                    dividnedPayments.Add(dividendPayment);
                }

                sqlCommand.Dispose();
                reader.Close();

                return dividnedPayments;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentsMaxDate
        //////////////////////////////////////////////////////////////////////////////////////
        public static DividendPayments GetDividendPaymentsMaxDate(string symbol, DateTime maxDate)
        {
            // Returns one symbol's payments up to and including maxDate, newest first. The symbol
            // is a bound parameter, while maxDate is formatted by SqlUtils.ToSqlDateTime and
            // written between quotes directly into the text.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            DividendPayments dividnedPayments = new DividendPayments();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select symbol,payment_date,account,amount from dividends ");
                strBuilder.Append("where symbol=@symbol");
                // The "<=" comparison keeps a payment dated exactly at maxDate; how a time part of
                // maxDate affects the cut depends on the formatted text and the payment_date
                // column type.
                strBuilder.Append(" and payment_date<=").Append("'").Append(SqlUtils.ToSqlDateTime(maxDate)).Append("'");
                strBuilder.Append(" order by payment_date desc, symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DividendPayment dividendPayment = new DividendPayment();
                    dividendPayment.Symbol = reader.GetString(0);
                    dividendPayment.PaymentDate = reader.GetDateTime(1);
                    dividendPayment.Account = reader.GetString(2);
                    dividendPayment.Amount = reader.GetDouble(3);
                    dividnedPayments.Add(dividendPayment);
                }

                sqlCommand.Dispose();
                reader.Close();

                return dividnedPayments;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentAccounts
	    //////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetDividendPaymentAccounts()
        {
            // Lists each account that has at least one dividend row, once, in ascending order; an
            // empty table gives an empty list and a failure gives null.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            List<string> accounts = new List<string>();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select distinct(account) from dividends ");
                strBuilder.Append(" order by account asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Only column 0 is selected; a NULL account would make GetString throw and the
                    // method return null.
                    accounts.Add(reader.GetString(0));
                }

                sqlCommand.Dispose();
                reader.Close();

                return accounts;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentSymbols
	    //////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetDividendPaymentSymbols()
        {
            // Lists each symbol that occurs in the table, once, sorted ascending, with no account
            // restriction.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            List<string> symbols = new List<string>();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select distinct(symbol) from dividends ");
                strBuilder.Append(" order by symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    symbols.Add(reader.GetString(0));
                }

                sqlCommand.Dispose();
                reader.Close();

                return symbols;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentSymbols
	    //////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetDividendPaymentSymbols(string account)
        {
            // Single-account form of the list overload below; the one-element list lets both share
            // one query.
            List<string> accounts = new List<string>();
            accounts.Add(account);

            return GetDividendPaymentSymbols(accounts);
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetDividendPaymentSymbols
	    //////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetDividendPaymentSymbols(List<string> accounts)
        {
            // Returns distinct symbols for rows whose account is in the list, sorted ascending. As
            // in GetDividendPaymentsForAccounts, the accounts reach the SQL text only through
            // SqlUtils.CreateInClause, and no CONST_ALL or empty-string handling is applied here,
            // unlike GetDividendPaymentsForAccountsAndSymbols.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            List<string> symbols = new List<string>();
            string sql = null;

            try
            {
                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append("select distinct(symbol) from dividends where account in ").Append(SqlUtils.CreateInClause(accounts));
                strBuilder.Append(" order by symbol asc;");

                sql = strBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    symbols.Add(reader.GetString(0));
                }

                sqlCommand.Dispose();
                reader.Close();

                return symbols;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }
    }
}
