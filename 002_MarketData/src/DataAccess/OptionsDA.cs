/*
 * Reads, deletes and writes rows of the options table in the "market_data" data source through
 * static methods that each open their own MySQL connection and close it in a finally block. The
 * GetOptions overloads share one row-to-Option mapping and differ only in which of the
 * expiration-date and option-type filters they add to the where clause. Writes go through
 * AddOption, which removes any row with the same symbol, expiration, strike and type inside a
 * transaction before inserting the new one, so repeated adds replace rather than duplicate.
 * Failures are logged at debug level and reported as null or false instead of being thrown.
 */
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
    /// Holds no state: every method builds its command from its own arguments and a freshly created
    /// connection, so calls do not depend on one another or on their order.
    /// </summary>
    public class OptionsDA
    {
        // External users should not create instance of this class
        private OptionsDA()
        {

        }



        #region Options

        /// <summary>
        /// Returns, in ascending order and without repeats, those of the given symbols that have at
        /// least one row in the options table; for example, passing A, B and C when only C and A
        /// have options yields [A, C]. An empty list means no match, while null means the query or
        /// connection failed.
        /// </summary>
        public static List<string> GetOptionsSymbolIn(List<string> symbols)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            string sql = null;

            List<string> ret = new List<string>();
            try
            {
                StringBuilder strSql = new StringBuilder();
                // The connection comes from the data source registered under "market_data"; the
                // finally block closes it on both the success and failure paths.
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The membership test is built by SqlUtils.CreateInClause from the supplied list,
                // so the list's contents become part of the SQL text rather than bound parameters.
                strSql.Append("select distinct symbol from options where symbol in ").Append(SqlUtils.CreateInClause(symbols));
                strSql.Append(" order by symbol asc");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = cmd.ExecuteReader();

                // Only column 0 is read, since the select returns the symbol alone.
                while (reader.Read())
                    ret.Add(reader.GetString(0));

                return ret;
            }
            catch (Exception exp)
            {
                // Any exception, including a failed connection, ends here; callers must check for
                // null rather than catch.
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                return null;
            }
            finally
            {
                // Runs on every exit path, including the returns inside try, releasing whichever
                // of the command, reader and connection were created before the exit; ones still
                // null are skipped.
                if (cmd != null) cmd.Dispose();
                if (reader != null) reader.Close();
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Get the Options of a Specific Symbol
        /// </summary>
        /// <param name="symbol">base symbol</param>
        /// <param name="earliestDate">earliest expiration date to get</param>
        /// <returns>all the options of a specific symbol</returns>
        public static Options GetOptions(String symbol, DateTime earliestDate)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            string sql = null;

            // The collection is created up front and filled row by row; on error it is dropped and
            // null is returned, so a partly read result never reaches the caller.
            Options optionsRtn = new Options();
            try
            {
                StringBuilder strSql = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                strSql.Append(
                "select symbol, expiration_date,option_type,strike,bid,ask,volume,open_interest,modified from options ");
                strSql.Append("where symbol=@symbol");
                // The earliest date is inclusive, so contracts expiring on earliestDate itself are
                // returned. The date is written into the SQL as a quoted string from
                // Utility.DateTimeToStringYYYYHMMHDD, while the symbol goes in as the @symbol
                // parameter.
                strSql.Append(" and expiration_date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(earliestDate)).Append("'");
                // Sorting by option_type first puts all 'C' rows ahead of 'P' rows; within each
                // type, expirations run from nearest to farthest and strikes from highest to
                // lowest.
                strSql.Append(" order by option_type,expiration_date asc, strike desc");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@symbol", symbol);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Option option = new Option();
                    option.Symbol = reader.GetString(0);
                    option.Expiration = reader.GetDateTime(1);
                    // Only the exact text "C" maps to a call; any other stored value, including
                    // lower-case "c", is read as a put.
                    option.Type = ("C".Equals(reader.GetString(2)) ? OptionTypeEnum.CallOption : OptionTypeEnum.PutOption);
                    // Null numeric columns become Double.NaN so callers can tell a missing strike,
                    // bid, ask or open interest from a real zero; volume is the exception and
                    // falls back to 0.
                    if (!reader.IsDBNull(3)) option.Strike = reader.GetDouble(3); else option.Strike = Double.NaN;
                    if (!reader.IsDBNull(4)) option.Bid = reader.GetDouble(4); else option.Bid = Double.NaN;
                    if (!reader.IsDBNull(5)) option.Ask = reader.GetDouble(5); else option.Ask = Double.NaN;
                    if (!reader.IsDBNull(6)) option.Volume = reader.GetInt32(6); else option.Volume = 0;
                    if (!reader.IsDBNull(7)) option.OpenInterest = reader.GetDouble(7); else option.OpenInterest = Double.NaN;
                    // A null modified column is replaced by Utility.Epoch, so Modified is always
                    // assigned from this row or that constant.
                    if (!reader.IsDBNull(8)) option.Modified = reader.GetDateTime(8); else option.Modified = Utility.Epoch;

                    optionsRtn.Add(option);
                }

                return optionsRtn;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                // Null on failure is distinct from the empty Options returned when the symbol has
                // no rows expiring on or after the date.
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (reader != null) reader.Close();
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Get the Options of a Specific Symbol
        /// </summary>
        /// <param name="symbol">base symbol</param>
        /// <param name="earliestDate">earliest expiration date to get</param>
        /// <returns>all the options of a specific symbol</returns>
        public static Options GetOptions(String symbol, DateTime earliestDate, OptionTypeEnum optionType)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            string sql = null;

            Options optionsRtn = new Options();
            try
            {
                StringBuilder strSql = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                strSql.Append(
                "select symbol, expiration_date,option_type,strike,bid,ask,volume,open_interest,modified from options ");
                strSql.Append("where symbol=@symbol");
                strSql.Append(" and expiration_date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(earliestDate)).Append("'");
                // The requested type is written as 'C' for CallOption and 'P' for every other
                // value, the same letters the reader maps back on each row.
                strSql.Append(" and option_type='").Append(optionType.Equals(OptionTypeEnum.CallOption) ? "C" : "P").Append("'");
                // With the type fixed by the filter, the option_type sort key has no effect and
                // rows come out by expiration ascending, then strike descending.
                strSql.Append(" order by option_type,expiration_date asc, strike desc");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@symbol", symbol);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Option option = new Option();
                    option.Symbol = reader.GetString(0);
                    option.Expiration = reader.GetDateTime(1);
                    option.Type = ("C".Equals(reader.GetString(2)) ? OptionTypeEnum.CallOption : OptionTypeEnum.PutOption);
                    if (!reader.IsDBNull(3)) option.Strike = reader.GetDouble(3); else option.Strike = Double.NaN;
                    if (!reader.IsDBNull(4)) option.Bid = reader.GetDouble(4); else option.Bid = Double.NaN;
                    if (!reader.IsDBNull(5)) option.Ask = reader.GetDouble(5); else option.Ask = Double.NaN;
                    if (!reader.IsDBNull(6)) option.Volume = reader.GetInt32(6); else option.Volume = 0;
                    if (!reader.IsDBNull(7)) option.OpenInterest = reader.GetDouble(7); else option.OpenInterest = Double.NaN;
                    if (!reader.IsDBNull(8)) option.Modified = reader.GetDateTime(8); else option.Modified = Utility.Epoch;

                    optionsRtn.Add(option);
                }

                return optionsRtn;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (reader != null) reader.Close();
                if (conn != null) conn.Close();
            }
        }
        
        /// <summary>
        /// Get the Options of a Specific Symbol
        /// </summary>
        /// <param name="symbol">base symbol</param>
        /// <returns>all the options of a specific symbol</returns>
        public static Options GetOptions(String symbol)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            string sql = null;

            Options optionsRtn = new Options();
            try
            {
                StringBuilder strSql = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // No date or type filter is applied, so every stored contract for the symbol is
                // returned regardless of expiration, calls first.
                strSql.Append(
                "select symbol, expiration_date,option_type,strike,bid,ask,volume,open_interest,modified from options where symbol=@symbol order by option_type,expiration_date asc, strike desc");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@symbol", symbol);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Option option = new Option();
                    option.Symbol = reader.GetString(0);
                    option.Expiration = reader.GetDateTime(1);
                    option.Type = ("C".Equals(reader.GetString(2)) ? OptionTypeEnum.CallOption : OptionTypeEnum.PutOption);
                    if (!reader.IsDBNull(3)) option.Strike = reader.GetDouble(3); else option.Strike = Double.NaN;
                    if (!reader.IsDBNull(4)) option.Bid = reader.GetDouble(4); else option.Bid = Double.NaN;
                    if (!reader.IsDBNull(5)) option.Ask = reader.GetDouble(5); else option.Ask = Double.NaN;
                    if (!reader.IsDBNull(6)) option.Volume = reader.GetInt32(6); else option.Volume = 0;
                    if (!reader.IsDBNull(7)) option.OpenInterest = reader.GetDouble(7); else option.OpenInterest = Double.NaN;
                    if (!reader.IsDBNull(8)) option.Modified = reader.GetDateTime(8); else option.Modified = Utility.Epoch;

                    optionsRtn.Add(option);
                }

                return optionsRtn;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (reader != null) reader.Close();
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Get the Options of a Specific Symbol
        /// </summary>
        /// <param name="symbol">base symbol</param>
        /// <returns>all the options of a specific symbol</returns>
        public static Options GetOptions(String symbol, OptionTypeEnum optionType)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            string sql = null;

            Options optionsRtn = new Options();
            try
            {
                StringBuilder strSql = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                strSql.Append(
                "select symbol, expiration_date,option_type,strike,bid,ask,volume,open_interest,modified from options where symbol=@symbol");
                // Restricts the date-less query to one type; unlike the dated overloads, contracts
                // of any expiration are included.
                strSql.Append(" and option_type='").Append(optionType.Equals(OptionTypeEnum.CallOption) ? "C" : "P").Append("'");
                strSql.Append(" order by option_type,expiration_date asc, strike desc");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@symbol", symbol);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Option option = new Option();
                    option.Symbol = reader.GetString(0);
                    option.Expiration = reader.GetDateTime(1);
                    option.Type = ("C".Equals(reader.GetString(2)) ? OptionTypeEnum.CallOption : OptionTypeEnum.PutOption);
                    if (!reader.IsDBNull(3)) option.Strike = reader.GetDouble(3); else option.Strike = Double.NaN;
                    if (!reader.IsDBNull(4)) option.Bid = reader.GetDouble(4); else option.Bid = Double.NaN;
                    if (!reader.IsDBNull(5)) option.Ask = reader.GetDouble(5); else option.Ask = Double.NaN;
                    if (!reader.IsDBNull(6)) option.Volume = reader.GetInt32(6); else option.Volume = 0;
                    if (!reader.IsDBNull(7)) option.OpenInterest = reader.GetDouble(7); else option.OpenInterest = Double.NaN;
                    if (!reader.IsDBNull(8)) option.Modified = reader.GetDateTime(8); else option.Modified = Utility.Epoch;

                    optionsRtn.Add(option);
                }

                return optionsRtn;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                return null;
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (reader != null) reader.Close();
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Delete Options from the Database
        /// </summary>
        /// <param name="symbol">base symbol</param>
        /// <returns>true if successful</returns>
        public static bool DeleteOptions(String symbol)
        {
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
            string sql = null;

            try
            {
                StringBuilder strSql = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                strSql.Append("delete from options where symbol=@symbol ");

                sql = strSql.ToString();
                cmd = new MySqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@symbol", symbol);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                // Removes every row for the symbol in one statement outside any transaction; the
                // affected-row count is not examined, so true is returned even when nothing
                // matched.
                cmd.ExecuteNonQuery();
                // Disposing and clearing the command here means the finally block finds it null
                // and does not dispose it again.
                cmd.Dispose();
                cmd = null;

                return true;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                // false means the delete raised an exception, which is only logged at debug level.
                return false;
            }
            finally
            {
                if (cmd != null) { cmd.Dispose(); cmd = null; }
                if (conn != null) { conn.Close(); conn = null; }
            }


        }

        /// <summary>
        /// Delete Options from the Database
        /// </summary>
        /// <param name="option">an option</param>
        /// <param name="sqlTransaction">database transaction</param>
        /// <returns>true if successful</returns>
        private static bool DeleteOption(Option option, MySqlTransaction sqlTransaction)
        {
            MySqlCommand cmd = null;
            string sql = null;

            try
            {
                StringBuilder strSql = new StringBuilder();

                // Key values are quoted with SqlUtils.AddQuotes and concatenated into the
                // statement; the four columns together identify one contract, for example a given
                // symbol, expiration date, strike 42.50 and type 'C'.
                strSql.Append("delete from options where symbol=").Append(SqlUtils.AddQuotes(option.Symbol));
                strSql.Append(" and expiration_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(option.Expiration)));
                // The strike is formatted the same way as the insert (two decimals, invariant
                // culture), so the equality test compares against the value that was written.
                strSql.Append(" and strike=").Append(option.Strike.ToString("0.00", CultureInfo.InvariantCulture));
                strSql.Append(" and option_type=").Append(SqlUtils.AddQuotes(option.Type.Equals(OptionTypeEnum.CallOption) ? "C" : "P"));

                sql = strSql.ToString();
                // The command borrows the caller's connection and transaction, so the delete only
                // becomes permanent when AddOption commits, and this method leaves the connection
                // open.
                cmd = new MySqlCommand(sql, sqlTransaction.Connection, sqlTransaction);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cmd = null;

                return true;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                // A failure is logged and reported as false; AddOption does not read this result
                // and goes on to the insert.
                return false;
            }
            finally
            {
                if (cmd != null) { cmd.Dispose(); cmd = null; }
            }
        }

        /// <summary>
        /// Adds each option with its own AddOption call, hence its own connection and transaction;
        /// a failing option does not stop the rest, and the individual results are not combined, so
        /// the method returns true whatever happened.
        /// </summary>
        public static bool AddOptions(Options options)
        {
            // The collection is not checked for null here, and there is no try block, so a null
            // argument throws to the caller.
            foreach (Option option in options)
            {
                AddOption(option);
            }

            return true;
        }

        /// <summary>
        /// This is the only function that add Options to the Databse
        /// </summary>
        /// <param name="option">an option</param>
        /// <returns>true if successful</returns>
        public static bool AddOption(Option option)
        {
            MySqlConnection conn = null;
            MySqlTransaction trans = null;
            MySqlCommand cmd = null;
            string sql = null;

            try
            {
                // The timestamp is taken once and stored in the modified column, so it records
                // when the write was made, not any time carried by the option.
                DateTime now = DateTime.Now;
                // A null option is rejected before any connection is opened, so the database is
                // not touched.
                if (option == null)
                    return false;

                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The delete and the insert both run in this transaction, so their changes become
                // visible to other connections together at commit.
                trans = conn.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                // Delete the option to be inserted first
                DeleteOption(option, trans);

                // Deleting first makes this an upsert keyed on symbol, expiration date, strike and
                // type: adding the same call at strike 42.5 twice leaves one row holding the
                // latest values.
                StringBuilder strSql = new StringBuilder();
                // last_price and change_price are filled from option.Last and option.Change, which
                // the GetOptions queries never select, so this class writes them but does not read
                // them back.
                strSql.Append("insert into options(symbol,expiration_date,option_type,strike,last_price,change_price,bid,ask,volume,open_interest,modified)values(");
                strSql.Append(SqlUtils.AddQuotes(option.Symbol)).Append(",");
                strSql.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(option.Expiration))).Append(",");
                strSql.Append(SqlUtils.AddQuotes(option.Type.Equals(OptionTypeEnum.CallOption) ? "C" : "P")).Append(",");
                // A NaN strike is stored as SQL null. The value is rounded to two decimals in the
                // invariant culture.
                if (!Double.IsNaN(option.Strike)) strSql.Append(option.Strike.ToString("0.00", CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                // Other doubles are written with their full invariant-culture text rather than the
                // two-decimal rounding used for strike, so a bid of 1.255 stays 1.255 while a
                // strike of 42.5 becomes 42.50; the invariant culture also keeps the decimal point
                // from being a comma that would split the value list.
                if (!Double.IsNaN(option.Last)) strSql.Append(option.Last.ToString(CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                if (!Double.IsNaN(option.Change)) strSql.Append(option.Change.ToString(CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                if (!Double.IsNaN(option.Bid)) strSql.Append(option.Bid.ToString(CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                if (!Double.IsNaN(option.Ask)) strSql.Append(option.Ask.ToString(CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                if (!Double.IsNaN(option.Volume)) strSql.Append(option.Volume).Append(","); else strSql.Append("null").Append(",");
                if (!Double.IsNaN(option.OpenInterest)) strSql.Append(option.OpenInterest.ToString(CultureInfo.InvariantCulture)).Append(","); else strSql.Append("null").Append(",");
                // modified gets the current time formatted by the same helper used for expiration
                // dates.
                strSql.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(now)));
                strSql.Append(")");

                sql = strSql.ToString();
                // The insert is attached to the same connection and transaction as the preceding
                // delete.
                cmd = new MySqlCommand(sql, conn, trans);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                cmd.ExecuteNonQuery();

                // Commit is the only point where the delete and the insert take effect; any
                // exception before it skips the commit and the method returns false.
                trans.Commit();
                // The committed transaction is disposed and cleared here so the finally block
                // skips it.
                trans.Dispose();
                trans = null;

                return true;
            }
            catch (Exception exp)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exp);
                return false;
            }
            finally
            {
                // On failure the uncommitted transaction is still set and is disposed here, after
                // the connection has been closed.
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Close();
                if (trans != null) trans.Dispose();
            }
        }

        #endregion Options

    }
}
