/*
 * Reads and writes the portfolio database's stop-limit and trade tables through MySQL, with every
 * public method static and each call opening and closing its own connection. Write methods wrap
 * one statement in a ReadCommitted transaction. Read methods map each row into a PortfolioTrade or
 * StopLimit. No method throws to its caller: an exception is logged at DEBUG level and turned into
 * null, false, -1 or a default date. Trades carry two sentinels in both directions: a NULL
 * date_sold reads as Utility.Epoch and a NULL sell_price as NaN, and the writers test for these
 * same values to write NULL or skip the column.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Holds only static members and no shared state, so calls are independent of each other and
    /// may run in any order. Each call looks up the "portfolio_data" source through MainDataSource
    /// and opens a fresh connection for that one query.
    /// </summary>
    public class PortfolioDA
    {
        /// <summary>
        /// The private constructor means no instance can be created from outside the class; callers
        /// use the static methods directly.
        /// </summary>
        private PortfolioDA()
        {
        }

        /// <summary>
        /// Returns the active stop limit for a symbol, or null if the symbol is null, no active row
        /// exists, or any step throws. A null result therefore does not tell the caller which of
        /// these cases happened.
        /// </summary>
        public static StopLimit GetStopLimit(string symbol)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                // The null check comes before the connection is opened, so a null symbol costs no
                // database round trip; the finally block still runs but finds nothing to release.
                if (symbol is null)
                    return null;

                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get stop limits
                //---------------------------
                sb.Append("select symbol,stop_limit,shares,stop_type,active from stoplimits ");
                // The symbol is bound as a parameter rather than spliced into the text, so its
                // value needs no quoting or escaping.
                sb.Append("where symbol=@symbol");
                // Only rows with active=1 are seen here, while HasStopLimit counts rows regardless
                // of active; a symbol with only an inactive row is reported as existing there but
                // yields null here.
                sb.Append(" and active=1");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                // Only the first row the reader returns is mapped; if several active rows share
                // the symbol, the rest are ignored, and the query fixes no order among them.
                if (!mySqlDataReader.Read())
                    return null;

                //---------------------------
                //  Check params
                //---------------------------
                StopLimit stopLimit = new StopLimit();
                int i = 0;
                // Columns are matched by name instead of by position, so reordering the select
                // list does not break the mapping, though a renamed column would silently leave
                // its property at its default.
                for (i = 0; i < mySqlDataReader.FieldCount; ++i)
                {
                    string columnName = mySqlDataReader.GetName(i);
                    // Only stop_type is guarded against DBNull; a NULL in stop_limit, shares,
                    // symbol or active makes the typed getter throw, and the catch below turns the
                    // whole call into null.
                    if (columnName == "symbol")
                        stopLimit.Symbol = mySqlDataReader.GetString(i);
                    else if (columnName == "stop_limit")
                        stopLimit.StopPrice = mySqlDataReader.GetDouble(i);
                    else if (columnName == "shares")
                        stopLimit.Shares = mySqlDataReader.GetDouble(i);
                    else if (columnName == "stop_type")
                        stopLimit.StopType = mySqlDataReader.IsDBNull(i) ? null : mySqlDataReader.GetString(i);
                    // The active column is tested by its own if rather than joining the else-if
                    // chain; because each column has a distinct name, at most one branch still
                    // fires for any column.
                    if (columnName == "active")
                        stopLimit.Active = mySqlDataReader.GetInt32(i);

                }

                // By this point every column in the select list has been copied into stopLimit, so
                // the object reflects the full row.
                return stopLimit;
            }
            catch (Exception ex)
            {
                // Errors are written at DEBUG level and then swallowed, so a connection failure
                // and a missing row look the same to the caller.
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                // The finally block also runs after the early returns, when the command or reader
                // may never have been created; each null check guards that case before anything is
                // released.
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Validates, then either inserts or updates depending on whether any stop-limit row exists
        /// for the symbol. A null object, null symbol or NaN stop price returns false without
        /// touching the database; Shares, StopType and Active are not checked. Because HasStopLimit
        /// returns false on error, a failed existence check leads to an insert attempt.
        /// </summary>
        public static bool InsertUpdateStopLimit(StopLimit stopLimit)
        {
            if (stopLimit is null || stopLimit.Symbol == null || Double.IsNaN(stopLimit.StopPrice))
                return false;
            else if (!HasStopLimit(stopLimit.Symbol))
                return InsertStopLimit(stopLimit);
            else
                return UpdateStopLimit(stopLimit);
        }

        /// <summary>
        /// Inserts one stop-limit row inside its own transaction and returns true on commit, false
        /// on any exception.
        /// </summary>
        private static bool InsertStopLimit(StopLimit stopLimit)
        {
            MySqlConnection mySqlConnection = null;
            MySqlTransaction mySqlTransaction = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                // Reaching this line means the connection is already open; the empty string is
                // passed as the transaction name argument.
                mySqlTransaction = mySqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb = new StringBuilder();
                sb.Append("insert into stoplimits(symbol,stop_limit,shares,stop_type,active)values(");
                sb.Append("@symbol").Append(",");
                // Numbers are written with the invariant culture so the decimal separator is
                // always a dot; under a culture that uses a comma, 12.5 would otherwise become
                // "12,5" and split into two SQL values.
                sb.Append(stopLimit.StopPrice.ToString(CultureInfo.InvariantCulture)).Append(",");
                sb.Append(stopLimit.Shares.ToString(CultureInfo.InvariantCulture)).Append(",");

                // A null StopType becomes a SQL NULL literal; the @stop_type parameter is only
                // added further down when the placeholder was actually written, keeping the text
                // and parameter list in step.
                if (stopLimit.StopType != null)
                    sb.Append("@stop_type").Append(",");
                else
                    sb.Append("null").Append(",");

                // Active is an int written as-is, so no culture formatting applies to it.
                sb.Append(stopLimit.Active);
                sb.Append(")");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection, mySqlTransaction);
                mySqlCommand.Parameters.AddWithValue("@symbol", stopLimit.Symbol);
                if (stopLimit.StopType != null)
                    mySqlCommand.Parameters.AddWithValue("@stop_type", stopLimit.StopType);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlCommand.ExecuteNonQuery();
                // Commit runs only if the statement succeeded; if ExecuteNonQuery throws, control
                // jumps to the catch and the transaction is disposed in finally without being
                // committed.
                mySqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                // Resources are released command first, then transaction, then connection, each
                // only if it was created before any failure.
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlTransaction != null)
                    mySqlTransaction.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Rewrites stop_limit, shares and active for the symbol and, when StopType is set,
        /// stop_type too. The where clause matches on symbol alone, so every row for that symbol
        /// changes, whether active or not.
        /// </summary>
        private static bool UpdateStopLimit(StopLimit stopLimit)
        {
            MySqlConnection mySqlConnection = null;
            MySqlTransaction mySqlTransaction = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                mySqlTransaction = mySqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb = new StringBuilder();
                sb.Append("update stoplimits ");
                sb.Append("set ");
                // With a null StopType the stop_type column is left out of the set list, so the
                // stored value stays as it was; this differs from InsertStopLimit, which writes
                // NULL in that case.
                if (stopLimit.StopType != null)
                    sb.Append("stop_type=@stop_type, ");
                // For example StopPrice 45.25, Shares 100 and Active 1 produce "stop_limit=45.25,
                // shares=100, active=1" before the where clause.
                sb.Append("stop_limit=").Append(stopLimit.StopPrice.ToString(CultureInfo.InvariantCulture)).Append(", ");
                sb.Append("shares=").Append(stopLimit.Shares.ToString(CultureInfo.InvariantCulture)).Append(", ");
                sb.Append("active=").Append(stopLimit.Active).Append("");
                // The leading space keeps the where keyword separate from the active value
                // appended just before it.
                sb.Append(" where symbol=@symbol");

                sqlText = sb.ToString();

                //---------------------------
                //  Execute
                //---------------------------
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection, mySqlTransaction);
                mySqlCommand.Parameters.AddWithValue("@symbol", stopLimit.Symbol);
                // The parameter is added under the same condition that wrote @stop_type into the
                // text, so the command never holds an unused or missing parameter.
                if (stopLimit.StopType != null)
                    mySqlCommand.Parameters.AddWithValue("@stop_type", stopLimit.StopType);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The count of affected rows is not read, so true is returned even when no row
                // matched the symbol.
                mySqlCommand.ExecuteNonQuery();
                mySqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                // Here the connection is closed before the transaction is disposed, the reverse of
                // the insert path; both are released whether or not the commit ran.
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();

                if (mySqlTransaction != null)
                    mySqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Returns true when at least one stoplimits row exists for the symbol, counting inactive
        /// rows too. A null symbol, an empty result or any error gives false.
        /// </summary>
        public static bool HasStopLimit(string symbol)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                if (symbol is null)
                    return false;

                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get stop limits
                //---------------------------
                sb.Append("select count(*) from stoplimits ");
                // No active filter is applied here, unlike GetStopLimit.
                sb.Append("where symbol=@symbol");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                // An aggregate count always yields one row, so this branch is reached only if the
                // reader unexpectedly has no rows.
                if (!mySqlDataReader.Read())
                    return false;

                //---------------------------
                //  Return bool
                //---------------------------
                int count = mySqlDataReader.GetInt32(0);

                // For example a count of 2 returns true and a count of 0 returns false; the count
                // itself is not returned.
                return count > 0 ? true : false;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // Returning false on error is also what makes InsertUpdateStopLimit choose the
                // insert path when this query fails.
                return false;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Deletes every stoplimits row for the symbol, active or not, without a transaction.
        /// Returns false for a null symbol or on error, and true otherwise, including when no row
        /// matched.
        /// </summary>
        public static bool DeleteStopLimit(string symbol)
        {
            MySqlConnection mySqlConnection = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                if (symbol is null)
                    return false;

                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Delete stop limits
                //---------------------------
                sb.Append("delete from stoplimits ");
                sb.Append("where symbol=@symbol");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The statement runs in the connection's default mode, with no explicit
                // transaction or commit.
                mySqlCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Overwrites the stored trade whose trade_id equals trade.TradeId with the object's
        /// values, inside one transaction. Returns true after commit and false on any exception; a
        /// TradeId that matches no row still returns true.
        /// </summary>
        public static bool UpdateTrade(PortfolioTrade trade)
        {
            MySqlConnection mySqlConnection = null;
            MySqlTransaction mySqlTransaction = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                mySqlTransaction = mySqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb = new StringBuilder();
                sb.Append("update trades ");
                sb.Append("set ");
                sb.Append("symbol=@symbol, ");
                // TradeDate is formatted by Utility.DateTimeToStringYYYYHMMHDD and wrapped by
                // SqlUtils.AddQuotes, then spliced into the text rather than bound as a parameter.
                sb.Append("trade_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(trade.TradeDate))).Append(", ");
                // Shares, price and commission use the invariant culture for the same
                // dot-separator reason as the stop-limit writers.
                sb.Append("shares=").Append(trade.Shares.ToString(CultureInfo.InvariantCulture)).Append(", ");
                sb.Append("price=").Append(trade.Price.ToString(CultureInfo.InvariantCulture)).Append(", ");
                sb.Append("buysell=@buysell, ");
                sb.Append("account=@account, ");
                sb.Append("status=@status, ");
                sb.Append("commission=").Append(trade.Commission.ToString(CultureInfo.InvariantCulture));

                // An Epoch SellDate stands for "not sold" and leaves date_sold out of the set list
                // entirely; this method therefore cannot clear an existing sell date back to NULL.
                if (!Utility.IsEpoch(trade.SellDate))
                    sb.Append(", date_sold=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(trade.SellDate))).Append(" ");

                // NaN and infinite sell prices are skipped in the same way, keeping whatever
                // sell_price is stored; GetTrades maps a NULL sell_price to NaN, so an unsold
                // trade read and written back keeps NULL.
                if (!Double.IsNaN(trade.SellPrice) && !Double.IsInfinity(trade.SellPrice))
                    sb.Append(", sell_price=").Append(trade.SellPrice.ToString(CultureInfo.InvariantCulture)).Append(" ");

                // The integer id is appended directly; the leading space separates the where
                // keyword from any sell_price text before it.
                sb.Append(" where trade_id=").Append(trade.TradeId);

                sqlText = sb.ToString();

                //---------------------------
                //  Execute
                //---------------------------
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection, mySqlTransaction);
                // Null strings are bound as empty strings, so this path stores an empty value
                // rather than SQL NULL for symbol, buysell, account and status.
                mySqlCommand.Parameters.AddWithValue("@symbol", trade.Symbol ?? "");
                mySqlCommand.Parameters.AddWithValue("@buysell", trade.BuySell ?? "");
                mySqlCommand.Parameters.AddWithValue("@account", trade.Account ?? "");
                mySqlCommand.Parameters.AddWithValue("@status", trade.Status ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlCommand.ExecuteNonQuery();
                // The commit is reached only when the update ran without throwing; otherwise the
                // catch returns false and finally disposes the uncommitted transaction.
                mySqlTransaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();

                if (mySqlTransaction != null)
                    mySqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Adds a trade and returns its trade id or -1 if error occurs
        /// </summary>
        /// <param name="trade"></param>
        /// <returns></returns>
        public static int AddTrade(PortfolioTrade trade)
        {
            MySqlConnection mySqlConnection = null;
            MySqlTransaction mySqlTransaction = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                //---------------------------
                //  Open portfolio database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                mySqlTransaction = mySqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb = new StringBuilder();
                // The column list and the values appended after it must stay in the same order,
                // ten entries each; adding a column means adding a value at the matching position.
                sb.Append("insert into trades(symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price)values(");
                sb.Append("@symbol").Append(",");
                // The trade date is inlined in the same formatted, quoted form that UpdateTrade
                // uses.
                sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(trade.TradeDate))).Append(",");
                sb.Append(trade.Shares.ToString(CultureInfo.InvariantCulture)).Append(",");
                sb.Append(trade.Price.ToString(CultureInfo.InvariantCulture)).Append(",");
                sb.Append("@buysell").Append(",");
                sb.Append("@account").Append(",");
                sb.Append("@status").Append(",");
                // Commission is inlined inside single quotes, so 4.95 becomes '4.95', leaving
                // MySQL to convert the quoted text to the column type.
                sb.Append("'" + trade.Commission.ToString(CultureInfo.InvariantCulture) + "'").Append(",");

                // The write-side sentinels mirror the read side: an Epoch SellDate becomes NULL,
                // and each branch appends its own trailing comma so both paths leave the value
                // list well formed.
                if (!Utility.IsEpoch(trade.SellDate))
                    sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(trade.SellDate))).Append(",");
                else
                    sb.Append("null").Append(",");

                // NaN or infinite sell prices become NULL; this is the last value, so no comma
                // follows it.
                if (!Double.IsNaN(trade.SellPrice) && !Double.IsInfinity(trade.SellPrice))
                    sb.Append(trade.SellPrice.ToString(CultureInfo.InvariantCulture));
                else
                    sb.Append("null");

                sb.Append(")");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection, mySqlTransaction);
                // As in UpdateTrade, null strings are bound as empty strings rather than NULL.
                mySqlCommand.Parameters.AddWithValue("@symbol", trade.Symbol ?? "");
                mySqlCommand.Parameters.AddWithValue("@buysell", trade.BuySell ?? "");
                mySqlCommand.Parameters.AddWithValue("@account", trade.Account ?? "");
                mySqlCommand.Parameters.AddWithValue("@status", trade.Status ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlCommand.ExecuteNonQuery();
                // The insert is committed before the id lookup, so the new row is visible to the
                // separate connection GetMaxTradeId opens.
                mySqlTransaction.Commit();

                // The id returned is whatever max(trade_id) reads at that moment on a new
                // connection; GetMaxTradeId returns -1 on its own failure, matching this method's
                // error value.
                return GetMaxTradeId();
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return -1;
            }
            finally
            {
                // The transaction is disposed before the connection is closed on this path,
                // whether or not the commit ran.
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlTransaction != null)
                    mySqlTransaction.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns trades in ascending trade_date order, filtered to one symbol when given and all
        /// trades when symbol is null. An empty PortfolioTrades means no matching rows; null means
        /// an exception occurred.
        /// </summary>
        public static PortfolioTrades GetTrades(string symbol = null)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                // The where clause and its parameter are added under the same test, so an unused
                // @symbol parameter is never bound.
                if (symbol != null)
                    sb.Append("where symbol=@symbol");

                // The leading space keeps the order-by separate from the where text, or from the
                // table name when no filter applies.
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                if (symbol != null)
                    mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    // Columns are read by position, so indexes 0 through 10 must follow the select
                    // list exactly; changing that list means changing every reader loop in this
                    // class.
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    // Only date_sold and sell_price are checked for DBNull; a NULL in any earlier
                    // column makes its getter throw, and the catch discards the whole list and
                    // returns null.
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    // A NULL date_sold becomes Utility.Epoch, the same value AddTrade and
                    // UpdateTrade test with Utility.IsEpoch, so an unsold trade survives a
                    // read-write round trip as NULL.
                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    // A NULL sell_price becomes NaN, which the writers test with Double.IsNaN to
                    // write NULL or skip the column.
                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // Returning null here discards any trades already read, so callers never get a
                // partial list from this method.
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns all trades for one account, oldest first. A null account is bound as an empty
        /// string, so it matches only rows whose account is empty.
        /// </summary>
        public static PortfolioTrades GetTradesForAccount(string account)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                sb.Append("where account=@account");
                sb.Append(" order by trade_date asc");
                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                // The account is bound as a parameter, so its value needs no quoting.
                mySqlCommand.Parameters.AddWithValue("@account", account ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns trades whose account is in the given list, oldest first, using the same row
        /// mapping as GetTrades.
        /// </summary>
        public static PortfolioTrades GetTradesForAccounts(List<string> accounts)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                // The in-list text comes from SqlUtils.CreateInClause and is spliced straight into
                // the statement, so no parameters are bound; the form that helper produces for a
                // null or empty list decides the outcome here.
                sb.Append("where account in ").Append(SqlUtils.CreateInClause(accounts));
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns every trade whose status is exactly 'OPEN', oldest first; null on any error.
        /// </summary>
        public static PortfolioTrades GetOpenTrades()
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                // The status value is a fixed literal in the text, so nothing needs binding.
                sb.Append(" where status='").Append("OPEN").Append("'");
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the Symbols of the open trades as PortfolioTrades computes them, or null if the
        /// query failed or anything here throws.
        /// </summary>
        public static List<string> GetOpenSymbols()
        {
            try
            {
                PortfolioTrades portfolioTrades = GetOpenTrades();

                // GetOpenTrades returns null only on failure; an empty result is passed on through
                // Symbols.
                if (portfolioTrades is null)
                    return null;

                return portfolioTrades.Symbols;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns trades held at the close of asOf: bought on or before asOf and either still
        /// OPEN, or CLOSED with a date_sold on or after asOf. For example, with asOf at some day D,
        /// a trade bought before D and sold on D counts, one sold the day before D does not, and
        /// one bought after D does not.
        /// </summary>
        public static PortfolioTrades GetOpenTradesAsOf(DateTime asOf)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                // The date is spliced in as a quoted string produced by
                // Utility.DateTimeToStringYYYYHMMHDD, so the comparison relies on that format
                // matching the column's date form.
                sb.Append(" where (trade_date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(asOf)).Append("' ")
                    .Append(" and status='").Append("OPEN").Append("')");
                // The explicit parentheses keep each branch's conditions grouped; the not-null
                // check makes explicit that closed trades without a sell date are excluded.
                sb.Append(" or (trade_date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(asOf)).Append("' and status='CLOSED' and date_sold is not null and date_sold>='").Append(Utility.DateTimeToStringYYYYHMMHDD(asOf)).Append("')");
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns OPEN trades for one symbol whose trade_date lies between minDate and maxDate,
        /// both ends inclusive, oldest first. A null symbol is bound as an empty string.
        /// </summary>
        public static PortfolioTrades GetOpenTradesSymbolBetween(string symbol, DateTime minDate, DateTime maxDate)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                // The two bounds are inlined as formatted date strings while only the symbol is
                // parameterised; a minDate later than maxDate simply matches nothing.
                sb.Append(" where trade_date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(minDate)).Append("' ");
                sb.Append(" and trade_date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate)).Append("' ");
                sb.Append(" and symbol=@symbol");
                sb.Append(" and status='").Append("OPEN").Append("'");
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns every OPEN trade for one symbol, oldest first, with a null symbol matching only
        /// empty symbols.
        /// </summary>
        public static PortfolioTrades GetOpenTradesSymbol(string symbol)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                sb.Append(" where symbol=@symbol");
                sb.Append(" and status='").Append("OPEN").Append("'");
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                return portfolioTrades;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns all trades for one symbol, with each closed trade split into a buy row and a
        /// sell row by BreakoutTrades, so the result can hold more entries than the table has rows.
        /// </summary>
        public static PortfolioTrades GetTradesSymbol(string symbol)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            PortfolioTrades portfolioTrades = new PortfolioTrades();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get trades
                //---------------------------
                sb.Append("select trade_id,symbol,trade_date,shares,price,buysell,account,status,commission,date_sold,sell_price from trades ");
                sb.Append(" where symbol=@symbol");
                sb.Append(" order by trade_date asc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("@symbol", symbol ?? "");
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    PortfolioTrade trade = new PortfolioTrade();
                    trade.TradeId = mySqlDataReader.GetInt32(0);
                    trade.Symbol = mySqlDataReader.GetString(1);
                    trade.TradeDate = mySqlDataReader.GetDateTime(2);
                    trade.Shares = mySqlDataReader.GetDouble(3);
                    trade.Price = mySqlDataReader.GetDouble(4);
                    trade.BuySell = mySqlDataReader.GetString(5);
                    trade.Account = mySqlDataReader.GetString(6);
                    trade.Status = mySqlDataReader.GetString(7);
                    trade.Commission = mySqlDataReader.GetDouble(8);

                    if (!mySqlDataReader.IsDBNull(9))
                        trade.SellDate = mySqlDataReader.GetDateTime(9);
                    else
                        trade.SellDate = Utility.Epoch;

                    if (!mySqlDataReader.IsDBNull(10))
                        trade.SellPrice = mySqlDataReader.GetDouble(10);
                    else
                        trade.SellPrice = Double.NaN;

                    portfolioTrades.Add(trade);
                }

                // The split runs after the reader loop, still inside the try, so an exception
                // during it also yields null.
                return BreakoutTrades(portfolioTrades);
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Rebuilds the list so that trades for which IsOpen is true pass through unchanged, while
        /// every other trade becomes two new trades sharing its TradeId: a buy at the original
        /// price on TradeDate and a sell at SellPrice on SellDate. The buy leg directly follows the
        /// source position and the sell leg directly follows it, so the result is no longer ordered
        /// by date.
        /// </summary>
        private static PortfolioTrades BreakoutTrades(PortfolioTrades portfolioTrades)
        {
            PortfolioTrades breakedOutTrades = new PortfolioTrades();

            foreach (PortfolioTrade trade in portfolioTrades)
            {
                if (trade.IsOpen)
                    breakedOutTrades.Add(trade);
                else
                {
                    // Two new objects are built rather than editing the source trade, so the list
                    // GetTradesSymbol read is left unchanged.
                    PortfolioTrade yTrade = new PortfolioTrade();
                    PortfolioTrade xTrade = new PortfolioTrade();

                    yTrade.Symbol = trade.Symbol;
                    yTrade.Shares = trade.Shares;
                    yTrade.Account = trade.Account;
                    // The buy leg is always "B" and "OPEN" whatever the source BuySell held; for
                    // example 100 shares bought at 10 and sold at 12 give B 100 at 10 on
                    // TradeDate, then S 100 at 12 on SellDate.
                    yTrade.BuySell = "B";
                    yTrade.Status = "OPEN";
                    // Commission is set to zero on both legs, so the source commission does not
                    // appear anywhere in the split result.
                    yTrade.Commission = 0;
                    yTrade.Price = trade.Price;
                    yTrade.TradeDate = trade.TradeDate;
                    yTrade.TradeId = trade.TradeId;

                    breakedOutTrades.Add(yTrade);

                    xTrade.Symbol = trade.Symbol;
                    xTrade.Shares = trade.Shares;
                    xTrade.Account = trade.Account;
                    xTrade.BuySell = "S";
                    xTrade.Status = "CLOSED";
                    xTrade.Commission = 0; ;
                    // The sell leg uses SellPrice as its price; when sell_price was NULL in the
                    // table this is NaN, and its TradeDate is then whatever date_sold mapped to.
                    xTrade.Price = trade.SellPrice;
                    xTrade.SellPrice = trade.SellPrice;
                    xTrade.TradeDate = trade.SellDate;
                    xTrade.TradeId = trade.TradeId;

                    breakedOutTrades.Add(xTrade);
                }
            }

            return breakedOutTrades;
        }

        /// <summary>
        /// Returns each pricing date, from the earliest trade date onward, on which at least one
        /// trade was held according to GetOpenTradesAsOf. It runs one database query per pricing
        /// date, and the elapsed time is logged when it finishes.
        /// </summary>
        public static List<DateTime> GetOpenTradeDates()
        {
            Profiler profiler = new Profiler();
            List<DateTime> dates = new List<DateTime>();

            try
            {
                DateGenerator dateGenerator = new DateGenerator();
                // GetMinTradeDate falls back to Utility.Epoch when it reads no date, which makes
                // the range start from that value.
                DateTime start = GetMinTradeDate();
                DateTime end = PricingDA.GetLatestDate();

                // PricingDA.GetPricingDates supplies the candidate days; their order in the result
                // follows that list.
                List<DateTime> pricingDates = PricingDA.GetPricingDates(start);

                foreach (DateTime date in pricingDates)
                {
                    PortfolioTrades trades = PortfolioDA.GetOpenTradesAsOf(date);

                    // A null result, meaning the query failed for that date, is treated the same
                    // as holding nothing, so the date is skipped rather than stopping the loop.
                    if (trades == null || trades.Count == 0)
                    {
                        continue;
                    }

                    dates.Add(date);
                }

                return dates;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // On an exception the dates gathered so far are returned instead of null, so
                // callers may receive a partial list.
                return dates;
            }
            finally
            {
                // The finally runs on both success and failure, so the timing line is always
                // logged.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("PortfolioDA.GetOpenTradeDates: Done, took {0}(ms)", profiler.End()));
            }
        }

        /// <summary>
        /// Returns min trade date
        /// </summary>
        /// <returns></returns>
        public static DateTime GetMinTradeDate()
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            // Utility.Epoch is the fallback returned when no row is read or an error occurs.
            DateTime dateTime = Utility.Epoch;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get min date
                //---------------------------
                sb.Append("select min(trade_date) from trades");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                if (mySqlDataReader.Read())
                    dateTime = mySqlDataReader.GetDateTime(0);

                return dateTime;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return dateTime;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns latest trade_id
        /// </summary>
        /// <returns></returns>
        public static int GetMaxTradeId()
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            // -1 is returned unless a value is actually read, the same error value AddTrade uses.
            int tradeId = -1;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get max trade id
                //---------------------------
                sb.Append("select max(trade_id) from trades");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                if (mySqlDataReader.Read())
                    tradeId = mySqlDataReader.GetInt32(0);

                return tradeId;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return -1;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Deletes the one trade with this id, in the connection's default mode without a
        /// transaction. Returns true unless an exception occurs, including when no row had that id.
        /// </summary>
        public static bool DeleteTrade(int tradeId)
        {
            MySqlConnection mySqlConnection = null;
            MySqlCommand mySqlCommand = null;
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Delete trade in database
                //---------------------------
                sb.Append("delete from trades where trade_id=");
                // The integer is appended as text, so no quoting or parameter is needed for it.
                sb.Append(tradeId.ToString());

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns every value in the accounts table, sorted descending by that first column; an
        /// empty table yields an empty list and an error yields null.
        /// </summary>
        public static List<string> GetAccounts()
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            List<string> accounts = new List<string>();
            string sqlText = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                //---------------------------
                //  Connect to database
                //---------------------------
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));

                //---------------------------
                //  Get accounts
                //---------------------------
                sb.Append("select account from accounts order by 1 desc");

                //---------------------------
                //  Execute
                //---------------------------
                sqlText = sb.ToString();
                mySqlCommand = new MySqlCommand(sqlText, mySqlConnection);
                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = mySqlCommand.ExecuteReader();

                //---------------------------
                //  Read results
                //---------------------------
                while (mySqlDataReader.Read())
                {
                    // The account value is read without a DBNull check, so a NULL account throws
                    // and the whole result becomes null.
                    string account = mySqlDataReader.GetString(0);

                    accounts.Add(account);
                }

                return accounts;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlDataReader != null)
                    mySqlDataReader.Close();

                if (mySqlConnection != null)
                    mySqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns each account that holds at least one OPEN trade, with duplicates removed.
        /// </summary>
        public static List<string> GetAccountsWithOpenTrades()
        {
            try
            {
                PortfolioTrades portfolioTrades = GetOpenTrades();
                // If GetOpenTrades returned null, calling Select on it throws, and the catch turns
                // that into a null result.
                List<string> openAccounts = portfolioTrades.Select(portfolioTrade => portfolioTrade.Account).Distinct().ToList();

                return openAccounts;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }
    }
}
