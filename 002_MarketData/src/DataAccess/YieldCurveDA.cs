/*
 * Reads and writes rows of the yieldcurve table in the market_data data source, each row holding a
 * date, eleven tenor rates from 1mo to 30yr and, on insert, a modified timestamp. Every method
 * that runs SQL, except the private delete, opens its own connection through
 * SqlUtils.CreateMySqlConnection, builds its SQL text with a StringBuilder and closes the
 * connection in a finally block. InsertOrUpdate deletes the rows for the incoming dates and then
 * inserts the new ones inside one ReadCommitted transaction, which is committed only after every
 * insert has run. The readers map each result row to a YieldCurveData by column position, turning
 * SQL NULL into NaN, just as the writer turns NaN into null. Methods with a catch block log the
 * exception through MDTrace at DEBUG level and report the failure by return value (false, null,
 * NaN, Utility.Epoch or an empty list) rather than by throwing.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

using MySql.Data.MySqlClient;

namespace MarketData.DataAccess
{
    using MarketData.MarketDataModel;
    using MarketData.Utils;

    /// <summary>
    /// Data access for the yield curve table.
    /// </summary>
    /// 
    public class YieldCurveDA
    {
        /// <summary>
        /// Static access only.
        /// </summary>
        ///
        private YieldCurveDA()                                 
        {
        }

        /// <summary>
        /// Turns a SQL NULL in the given column into Double.NaN so callers never see DBNull. For
        /// example, a row whose 20yr column is null reads back with Yr20 = NaN. This mirrors
        /// InsertOrUpdate, which writes NaN as null, so a missing tenor survives a round trip.
        /// </summary>
        private static double GetDoubleOrNaN(MySqlDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? Double.NaN : reader.GetDouble(index);
        }

        /// <summary>
        /// Delete yield curve rows by dates.
        /// </summary>
        /// 
        /// <param name="yieldCurve">object container.</param>
        /// 
        /// <param name="sqlConnection">SQL connection object.</param>
        /// 
        /// <param name="sqlTransaction">SQL Transaction object.</param>
        /// 
        private static bool DeleteYieldCurve(YieldCurve yieldCurve, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // Runs on the caller's connection and transaction, so the delete commits or is
            // abandoned together with the inserts that follow it in InsertOrUpdate.
            string sql = null;

            try
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("delete from yieldcurve ");
                // Every row whose date matches one of the distinct dates in the incoming curve is
                // removed. The IN list text comes from SqlUtils.CreateInClauseYear.
                builder.Append("where date in ").Append(SqlUtils.CreateInClauseYear(yieldCurve.GetDistinctDates()));

                sql = builder.ToString();
                
                MySqlCommand sqlCmd = new MySqlCommand(sql, sqlConnection, sqlTransaction);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlCmd.ExecuteNonQuery();

                sqlCmd.Dispose();

                // True only means the command executed without throwing. The number of rows
                // deleted is not checked, so deleting nothing also returns true.
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // The exception is logged and swallowed, so the caller gets false instead of an
                // exception.
                return false;
            }
            finally
            {
                // Note sql connection object and sql transaction object are dependency, clients down the chain will clean up.
            }
        }

        /// <summary>
        /// Insert a list of yield curve into the database table.
        /// </summary>
        /// 
        /// <param name="yieldCurve">A list object.</param>
        /// 
        /// <returns>true if success. false if fail.</returns>
        /// 
        public static bool InsertOrUpdate(YieldCurve yieldCurve)
        {
            MySqlConnection sqlConnection = null;

	    MySqlTransaction sqlTransaction = null;

            string sql = null;

            try
            {
                // A null or empty curve is rejected before any connection is opened, so nothing is
                // deleted in that case.
                if (yieldCurve == null || yieldCurve.Count == 0)
                    return false;

                // A new connection per call. It is not shared with the read methods, and it is
                // closed in the finally block below.
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // use explicit transaction to take control of database commit.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                // The delete must run before the inserts and inside the same transaction, so that
                // rows already stored for the incoming dates are replaced by the new values rather
                // than kept alongside them.
                DeleteYieldCurve(yieldCurve, sqlConnection, sqlTransaction);

                // Taken once, before the loop, so every row inserted in this call carries the same
                // modified value.
                DateTime modified = DateTime.Now;

                // One INSERT statement is built and executed per data point. All of them share the
                // open transaction.
                for (int i = 0; i < yieldCurve.Count; i++)
                {
                    YieldCurveData yieldCurveData = yieldCurve[i];

                    StringBuilder builder = new StringBuilder();

                    // The column list fixes the order of the values appended below: the date, the
                    // eleven rates in this order, then modified, thirteen values in all. Adding or
                    // reordering a column requires changing both in step.
                    builder.Append("insert into yieldcurve(date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr,modified)values(");
                    // The date is formatted with Utility.DateTimeToStringYYYYHMMHDD and quoted by
                    // SqlUtils.AddQuotes, the same formatting the read methods use in their WHERE
                    // clauses.
                    builder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(yieldCurveData.Date))).Append(",");

                    // Each rate follows the same pattern. NaN becomes the literal null, and any
                    // other value is written with the invariant culture so the decimal separator
                    // is always a point. For example, 4.25 stays "4.25" even where the current
                    // culture would print "4,25" and split the value in two. Every rate is
                    // followed by a comma because modified always comes last.
                    if(!Double.IsNaN(yieldCurveData.Mo1))
                        builder.Append(yieldCurveData.Mo1.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Mo3))
                        builder.Append(yieldCurveData.Mo3.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Mo6))
                        builder.Append(yieldCurveData.Mo6.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr1))
                        builder.Append(yieldCurveData.Yr1.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr2))
                        builder.Append(yieldCurveData.Yr2.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr3))
                        builder.Append(yieldCurveData.Yr3.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr5))
                        builder.Append(yieldCurveData.Yr5.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr7))
                        builder.Append(yieldCurveData.Yr7.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr10))
                        builder.Append(yieldCurveData.Yr10.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr20))
                        builder.Append(yieldCurveData.Yr20.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    if (!Double.IsNaN(yieldCurveData.Yr30))
                        builder.Append(yieldCurveData.Yr30.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        builder.Append("null").Append(",");

                    // The last value has no trailing comma, so the closing parenthesis can follow
                    // directly.
                    builder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(modified)));

                    builder.Append(")");

                    sql = builder.ToString();

                    // Enlisting the command in sqlTransaction keeps the insert uncommitted until
                    // Commit runs after the loop.
                    MySqlCommand sqlCmd = new MySqlCommand(sql, sqlConnection, sqlTransaction);

                    sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                    sqlCmd.ExecuteNonQuery();

                    sqlCmd.Dispose();
                }

                // commit transaction
                
                sqlTransaction.Commit();

                // Reaching this point means the delete, every insert and the commit all ran
                // without throwing. Any exception before Commit jumps to the catch block with the
                // transaction still uncommitted.
                return true;
            }
            catch (Exception e)
            {
                // A failure anywhere, including opening the connection, is logged and reported as
                // false.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
                // Both objects are null-checked because an exception can occur before either is
                // assigned. The transaction is disposed before its connection is closed.
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of yield curve data points.
        /// </summary>
        /// 
        /// <param name="startDate">Default date.</param>
        /// 
        /// <param name="days">number of yield curve data points (ie, days).</param>
        /// 
        /// <returns>a list of yield curve data points.</returns>
        /// 
        public static YieldCurve GetYieldCurve(DateTime startDate, int days)
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            // Created before the query runs, so a successful query with no matching rows returns
            // an empty curve, while a failure returns null.
            YieldCurve ret = new YieldCurve();

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                DateGenerator dg = new DateGenerator();

                // The lower date bound is obtained from DateGenerator.GenerateHistoricalDate using
                // twice the requested count. This leaves room for dates that have no row, while
                // the LIMIT below still caps the result. For example, days = 20 passes 40 here,
                // and at most 20 rows come back.
                DateTime d2 = dg.GenerateHistoricalDate(startDate, days * 2);

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                sb.Append("select date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr from yieldcurve ");
                
                // Both bounds are inclusive: rows dated exactly startDate or exactly the computed
                // lower date are included.
                sb.Append("where date<='").Append(Utility.DateTimeToStringYYYYHMMHDD(startDate)).Append("' ");

                sb.Append("and date>='").Append(Utility.DateTimeToStringYYYYHMMHDD(d2)).Append("' ");

                sb.Append(" order by date desc");

                // Combined with the descending order, the LIMIT keeps the most recent days rows on
                // or before startDate. The result is therefore ordered newest first.
                sb.Append(" limit ").Append(days);

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                // Rows are added in the order the query returns them, newest first. Callers that
                // need oldest first must reverse the list.
                while (reader.Read())
                {
                    YieldCurveData tmp = new YieldCurveData();

                    // The ordinals 0 to 11 follow the SELECT list above: date, 1mo, 3mo, 6mo, 1yr,
                    // 2yr, 3yr, 5yr, 7yr, 10yr, 20yr, 30yr. Changing the SELECT order without
                    // changing these indexes would put rates into the wrong properties.
                    tmp.Date = reader.GetDateTime(0);
                    tmp.Mo1 = GetDoubleOrNaN(reader, 1);
                    tmp.Mo3 = GetDoubleOrNaN(reader, 2);
                    tmp.Mo6 = GetDoubleOrNaN(reader, 3);
                    tmp.Yr1 = GetDoubleOrNaN(reader, 4);
                    tmp.Yr2 = GetDoubleOrNaN(reader, 5);
                    tmp.Yr3 = GetDoubleOrNaN(reader, 6);
                    tmp.Yr5 = GetDoubleOrNaN(reader, 7);
                    tmp.Yr7 = GetDoubleOrNaN(reader, 8);
                    tmp.Yr10 = GetDoubleOrNaN(reader, 9);
                    tmp.Yr20 = GetDoubleOrNaN(reader, 10);
                    tmp.Yr30 = GetDoubleOrNaN(reader, 11);

                    ret.Add(tmp);
                }

                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // Null here, unlike the empty curve for no rows, signals that the query or the
                // connection failed.
                return null;
            }
            finally
            {
                // Cleanup runs on every exit path, including the early returns inside the try
                // block.
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get yield curve object by effective date.
        /// </summary>
        /// 
        /// <param name="effectiveDate">Effective date of the object.</param>
        /// 
        /// <returns>yield curve object.</returns>
        /// 
        public static YieldCurveData GetYieldCurve(DateTime effectiveDate)
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            // Stays null unless a row is found, so both "no row for that date" and "query failed"
            // reach the caller as null.
            YieldCurveData ret = null;

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                sb.Append("select date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr from yieldcurve ");

                // Exact date match using the same date formatting as the insert, so a row matches
                // only if its date equals effectiveDate as formatted.
                sb.Append("where date='").Append(Utility.DateTimeToStringYYYYHMMHDD(effectiveDate)).Append("' ");

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                // Only the first row is read. Any further rows with the same date are ignored.
                if (!reader.Read())
                    return null;

                ret = new YieldCurveData();
                
                // The same column-to-property mapping as the list readers. Null tenors become NaN
                // through GetDoubleOrNaN.
                ret.Date = reader.GetDateTime(0);
                
                ret.Mo1 = GetDoubleOrNaN(reader, 1);
                
                ret.Mo3 = GetDoubleOrNaN(reader, 2);
                
                ret.Mo6 = GetDoubleOrNaN(reader, 3);
                
                ret.Yr1 = GetDoubleOrNaN(reader, 4);
                
                ret.Yr2 = GetDoubleOrNaN(reader, 5);
                
                ret.Yr3 = GetDoubleOrNaN(reader, 6);
                
                ret.Yr5 = GetDoubleOrNaN(reader, 7);
                
                ret.Yr7 = GetDoubleOrNaN(reader, 8);
                
                ret.Yr10 = GetDoubleOrNaN(reader, 9);
                
                ret.Yr20 = GetDoubleOrNaN(reader, 10);
                
                ret.Yr30 = GetDoubleOrNaN(reader, 11);

                // This is the single-date lookup that GetRiskFreeRate1Yr calls repeatedly while it
                // walks forward through dates.
                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of yield curve data points.
        /// </summary>
        /// 
        /// <param name="dayCount">number of yield curve data points (ie, days).</param>
        /// 
        /// <returns>a list of yield curve data points.</returns>
        /// 
        public static YieldCurve GetYieldCurve(int dayCount)
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            // An empty curve is returned when the table has no rows. Null is returned only on
            // failure.
            YieldCurve ret = new YieldCurve();

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                sb.Append("select date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr from yieldcurve ");

                // With no date filter, the result is the newest dayCount rows in the whole table,
                // ordered newest first.
                sb.Append(" order by date desc");

                // The count is appended as text into the LIMIT clause. For example, dayCount = 5
                // yields "limit 5" and at most five rows.
                sb.Append(" limit ").Append(dayCount);

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    YieldCurveData tmp = new YieldCurveData();

                    tmp.Date = reader.GetDateTime(0);
                    tmp.Mo1 = GetDoubleOrNaN(reader, 1);
                    tmp.Mo3 = GetDoubleOrNaN(reader, 2);
                    tmp.Mo6 = GetDoubleOrNaN(reader, 3);
                    tmp.Yr1 = GetDoubleOrNaN(reader, 4);
                    tmp.Yr2 = GetDoubleOrNaN(reader, 5);
                    tmp.Yr3 = GetDoubleOrNaN(reader, 6);
                    tmp.Yr5 = GetDoubleOrNaN(reader, 7);
                    tmp.Yr7 = GetDoubleOrNaN(reader, 8);
                    tmp.Yr10 = GetDoubleOrNaN(reader, 9);
                    tmp.Yr20 = GetDoubleOrNaN(reader, 10);
                    tmp.Yr30 = GetDoubleOrNaN(reader, 11);

                    ret.Add(tmp);
                }

                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // Rows already read are discarded on failure, and null is returned instead of a
                // partial curve.
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get a list of yield curve data points.
        /// </summary>
        /// 
        /// <returns>a list of yield curve data points.</returns>
        /// 
        public static YieldCurve GetYieldCurve()
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            YieldCurve ret = new YieldCurve();

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                sb.Append("select date,1mo,3mo,6mo,1yr,2yr,3yr,5yr,7yr,10yr,20yr,30yr from yieldcurve ");

                // No LIMIT is applied, so every row in the table is loaded into memory, newest
                // first.
                sb.Append(" order by date desc");

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    YieldCurveData tmp = new YieldCurveData();

                    tmp.Date = reader.GetDateTime(0);
                    tmp.Mo1 = GetDoubleOrNaN(reader, 1);
                    tmp.Mo3 = GetDoubleOrNaN(reader, 2);
                    tmp.Mo6 = GetDoubleOrNaN(reader, 3);
                    tmp.Yr1 = GetDoubleOrNaN(reader, 4);
                    tmp.Yr2 = GetDoubleOrNaN(reader, 5);
                    tmp.Yr3 = GetDoubleOrNaN(reader, 6);
                    tmp.Yr5 = GetDoubleOrNaN(reader, 7);
                    tmp.Yr7 = GetDoubleOrNaN(reader, 8);
                    tmp.Yr10 = GetDoubleOrNaN(reader, 9);
                    tmp.Yr20 = GetDoubleOrNaN(reader, 10);
                    tmp.Yr30 = GetDoubleOrNaN(reader, 11);

                    ret.Add(tmp);
                }

                // Empty when the table is empty. Null only when an exception was caught.
                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // As in the other list readers, a failure returns null rather than an empty curve.
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get one year risk free rate.
        /// </summary>
        /// 
        /// <param name="effectiveDate">effective date.</param>
        /// 
        /// <param name="lookAhead">look ahead</param>
        /// 
        /// <returns>1yr rfr</returns>
        /// 
        public static double GetRiskFreeRate1Yr(DateTime effectiveDate, int lookAhead)
        {
            // DateGenerator supplies the next business day when no row exists for the current
            // date.
            DateGenerator dg = new DateGenerator();

            YieldCurveData yld = null;

            // Makes at most lookAhead single-date lookups, each opening its own connection. If
            // lookAhead is zero or negative, the loop never runs and NaN is returned.
            for (int i = 0; i < lookAhead; i++)
            {
                // A null result means either that there is no row for this date or that the lookup
                // failed. Both cases advance to the next date.
                yld = GetYieldCurve(effectiveDate);

                if (yld != null)
                {
                    break;
                }

                // effectiveDate is reassigned, so each later attempt starts from the date just
                // tried. For example, with lookAhead = 3, if the first date has no row but the
                // next business day does, that day's Yr1 is returned after two lookups.
                effectiveDate = dg.FindNextBusinessDay(effectiveDate);
            }

            // Still null after the loop means none of the tried dates produced a row.
            if (yld == null)
            {
                return Double.NaN;
            }
            else
            {
                // Returns the 1yr tenor of the first row found. This can itself be NaN if that
                // column was null in the row.
                return yld.Yr1;
            }
        }

        /// <summary>
        /// Get risk free rate as of a date.
        /// </summary>
        /// 
        /// <param name="asOf">as of date.</param>
        /// 
        /// <returns>risk free rate.</returns>
        /// 
        public static double GetRiskFreeRate(DateTime asOf)
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            // Starts as NaN and stays NaN when no row is on or before asOf, or when an exception
            // occurs before a value is read.
            double rfr = Double.NaN;

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // Unlike GetRiskFreeRate1Yr, this method reads the 3mo column.
                sb.Append("select 3mo from yieldcurve ");

                // The date goes through SqlUtils.FormatDate rather than
                // Utility.DateTimeToStringYYYYHMMHDD. With descending order and limit 1, the query
                // selects the latest row on or before asOf, so a date with no row falls back to
                // the most recent earlier one.
                sb.Append("where date<='").Append(SqlUtils.FormatDate(asOf)).Append("'")
                  .Append(" order by date desc limit 1");

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                // The LIMIT allows at most one row, so the loop body runs at most once.
                while (reader.Read())
                {
                    rfr = reader.GetDouble(0);
                }

                return rfr;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // The catch returns the same variable, so a failure yields NaN unless a value had
                // already been read.
                return rfr;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get current risk free rate.
        /// </summary>
        /// 
        /// <returns>risk free rate.</returns>
        /// 
        public static double GetRiskFreeRate()
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            double rfr = Double.NaN;

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // Picks the 3mo rate of the newest row in the table, with no date bound.
                sb.Append("select 3mo from yieldcurve order by date desc limit 1");
                
                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                // At most one iteration because of the limit 1 in the query.
                while (reader.Read())
                {
                    rfr = reader.GetDouble(0);
                }

                // NaN when the table has no rows.
                return rfr;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return rfr;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get maximum date from yield curve object.
        /// </summary>
        /// 
        /// <returns>maximum date if success, epoch if failed.</returns>
        /// 
        public static DateTime GetMaxYieldCurveDate()
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            string sql = null;

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The maximum date is computed in the database, so only one value is transferred.
                sb.Append("select max(date) from yieldcurve");

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                // Utility.Epoch serves as the "no date" result, both here and on failure, so
                // callers compare against it rather than against null.
                if (!reader.Read())
                    return Utility.Epoch;
                
                return reader.GetDateTime(0);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // A failure is indistinguishable from the no-row case above, since both return
                // Utility.Epoch.
                return Utility.Epoch;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Get yield curve dates.
        /// </summary>
        /// 
        /// <returns>a list of dates.</returns>
        /// 
        public static List<DateTime> GetYieldCurveDates()
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader reader = null;

            MySqlCommand sqlCommand = null;

            string sql = null;

            List<DateTime> ret = new List<DateTime>();

            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // All dates in the table, newest first. There is no LIMIT, so the list grows with
                // the table.
                sb.Append("select date from yieldcurve order by date desc");

                sql = sb.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);

                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    // Each date is read as a DateTime from ordinal 0, the only selected column.
                    ret.Add(reader.GetDateTime(0));
                }

                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // A fresh empty list is returned instead of ret, so any dates already read are
                // dropped and a failure looks the same as an empty table.
                return new List<DateTime>();
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }
    }
}
