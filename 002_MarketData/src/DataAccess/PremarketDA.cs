/*
 * Stores and reads rows of a MySQL table named premarket, where each row holds a market, a change
 * value, a change percent and a timestamp. Every method is static and opens its own connection to
 * the "market_data" data source, then closes it in a finally block. AddElements writes a batch
 * inside one read-committed transaction. The read methods return the distinct markets, a market's
 * trading dates, its newest row, or one day's rows in time order. Errors are logged at debug level
 * and come back as false, null or Utility.Epoch rather than being thrown.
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
    /// Holds no state; each call works on a fresh connection, so calls do not depend on each
    /// other's order.
    /// </summary>
    public class PremarketDA
    {
        /// <summary>
        /// The private constructor blocks instances, since every member is static.
        /// </summary>
        private PremarketDA()
        {
        }

        /// <summary>
        /// Returns false for a null or empty batch, and on any failure. Elements with no market or
        /// an epoch timestamp are skipped. If all elements are skipped, the method commits nothing
        /// and still returns true.
        /// </summary>
        public static bool AddElements(PremarketElements premarketElements)
        {
            MySqlConnection conn = null;
            MySqlTransaction trans = null;
            String queryString = null;
            
            try
            {                
                if (premarketElements == null || premarketElements.Count == 0)
                    return false;

                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // All inserts share this transaction, so either the whole batch is stored or none
                // of it is.
                trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                for (int i = 0; i < premarketElements.Count; i++)
                {
                    PremarketElement e = premarketElements[i];
                    if (String.IsNullOrEmpty(e.Market))
                        continue;

                    if (Utility.IsEpoch(e.Timestamp))
                        continue;

                    // Each element builds its own insert statement, and only the market is passed
                    // as a parameter.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("insert into premarket (market,change_value,change_percent,timestamp)");
                    sb.Append("values(");
                    sb.Append("@market").Append(",");
                    // Double.Equals treats NaN as equal to NaN, so this test is true exactly when
                    // ChangeValue is NaN, and the column gets SQL null instead.
                    if (Double.NaN.Equals(e.ChangeValue))
                        sb.Append("null").Append(",");
                    else
                        sb.Append(e.ChangeValue.ToString(CultureInfo.InvariantCulture)).Append(",");

                    if (Double.NaN.Equals(e.ChangePercent))
                        sb.Append("null").Append(",");
                    else
                        sb.Append(e.ChangePercent.ToString(CultureInfo.InvariantCulture)).Append(",");

                    sb.Append("'").Append(SqlUtils.ToSqlDateTimeTT(e.Timestamp,false)).Append("'");
                    sb.Append(")");
                    queryString = sb.ToString();                   

                    // Both the connection and the transaction must be passed, or the command would
                    // not join the open transaction.
                    MySqlCommand cmd = new MySqlCommand(queryString, conn, trans);
                    cmd.Parameters.AddWithValue("@market", e.Market);
                    cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;                    
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                
                // The commit runs only after every row is inserted, so a failure on the fifth row
                // also discards the first four.
                trans.Commit();                                
                return true;
            }
            catch (Exception ex)
            {                
                if (trans != null)
                    trans.Rollback();

                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // queryString still holds the last statement that was built, so the log shows the
                // failing insert. It stays null if the connection itself failed.
                if (queryString != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Query was {0}", queryString));
                
                return false;
            }
            finally
            {                
                if (trans != null)
                    trans.Dispose();

                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns null only when the list of markets cannot be read. Markets with no usable newest
        /// row are left out, so the result can be an empty collection. Each market costs two
        /// further queries, each on its own connection.
        /// </summary>
        public static PremarketElements GetLatestPremarketData()
        {
            PremarketElements es = new PremarketElements();

            List<String> markets = GetDistinctMarkets();
            if (markets == null)
                return null;

            foreach (String market in markets)
            {
                PremarketElement e = GetLatestPremarketData(market);
                if (e == null)
                    continue;

                es.Add(e);
            }


            return es;
        }

        /// <summary>
        /// Finds the newest trading date for the market and returns the latest row on that date.
        /// Returns null if there are no dates, no rows, no market value, or an error.
        /// </summary>
        public static PremarketElement GetLatestPremarketData(String market)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            String queryString = null;
            
            PremarketElement e = new PremarketElement();
            
            try
            {
                // This list is sorted newest first and holds only days where IsMarketOpen is true,
                // so its first entry is the most recent trading day.
                List<DateTime> availDates = GetAvailableMarketDates(market);
                
                if (availDates == null || availDates.Count == 0)
                    return null;
                
                    
                // The list is known to be non-empty here, so this is simply its first element.
                DateTime d = availDates.Take(1).FirstOrDefault();

                StringBuilder sb = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // MILITARY_TIME reads the 11 characters starting at position 12 of the timestamp
                // text as a 12-hour clock time. For example, "01:00:00 PM" becomes 13:00:00 and
                // sorts after "11:00:00 AM", which plain text order would not do.
                sb.Append("select market,change_value,change_percent,timestamp,STR_TO_DATE(SUBSTRING(TIMESTAMP,12,11),'%h:%i:%s %p') MILITARY_TIME,CONVERT(TIMESTAMP,DATE) DATE from premarket ");
                sb.Append("WHERE MARKET=@market and CONVERT(TIMESTAMP,DATE)=").Append(SqlUtils.AddQuotes(SqlUtils.SqlString(SqlUtils.FormatDate(d),false)));
                 // With the time sorted descending, the first row returned is the latest one of
                 // that day.
                 sb.Append("ORDER BY MILITARY_TIME DESC LIMIT 10");
                queryString = sb.ToString();

                cmd = new MySqlCommand(queryString, conn);
                cmd.Parameters.AddWithValue("@market", market);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = cmd.ExecuteReader();

                // Only the first row is read; the rest of the limited result is ignored.
                if (!reader.Read())
                    return null;
                
                if (!reader.IsDBNull(0))
                    e.Market = reader.GetString(0);

                if (!reader.IsDBNull(1))
                    e.ChangeValue = reader.GetDouble(1);

                if (!reader.IsDBNull(2))
                    e.ChangePercent = reader.GetDouble(2);
                
                if (!reader.IsDBNull(3))
                    e.Timestamp = Utility.ParseDate(reader.GetString(3));

                // A row whose market is null counts as no data.
                if (String.IsNullOrEmpty(e.Market))
                    return null; 

                return e;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                if (reader != null)
                    reader.Close();

                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the newest date part of any timestamp in the table, across all markets. Returns
        /// Utility.Epoch when no row is read or the query fails.
        /// </summary>
        public static DateTime GetLatestMarketDate()
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            String queryString = null;

            DateTime date = Utility.Epoch;

            try
            {
                StringBuilder sb = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("SELECT MAX(CONVERT(TIMESTAMP,DATE)) FROM premarket ");
                queryString = sb.ToString();

                cmd = new MySqlCommand(queryString, conn);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    date = reader.GetDateTime(0);
                }

                return date;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return date;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                if (reader != null)
                    reader.Close();

                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the distinct dates for one market, newest first. Dates for which
        /// DateGenerator.IsMarketOpen is false are dropped. The result is an empty list if nothing
        /// matches, or null on error, and GetLatestPremarketData(String) checks for both.
        /// </summary>
        public static List<DateTime> GetAvailableMarketDates(String market)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            String queryString = null;
            List<DateTime> days = new List<DateTime>();
            DateGenerator dg = new DateGenerator();

            try
            {
                StringBuilder sb = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("SELECT DISTINCT(CONVERT(TIMESTAMP,DATE)) FROM premarket where market=@market").Append(" ORDER BY 1 DESC");
                queryString = sb.ToString();

                cmd = new MySqlCommand(queryString, conn);
                cmd.Parameters.AddWithValue("@market", market);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    DateTime dt = reader.GetDateTime(0);

                    if (!dg.IsMarketOpen(dt))
                        continue;

                    days.Add(dt);
                }

                return days;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                if (reader != null)
                    reader.Close();

                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns every row for the market on the given date, in ascending time order. Returns
        /// null on error and an empty collection when nothing matches.
        /// </summary>
        public static PremarketElements GetLatestPremarketData(String market, DateTime date, Boolean constrainToMarketHours = true)
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            String queryString = null;
           
            PremarketElements es = new PremarketElements();
            DateGenerator dg = new DateGenerator();
            
            try
            {
                StringBuilder sb = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select market,change_value,change_percent,timestamp,STR_TO_DATE(SUBSTRING(TIMESTAMP,12,11),'%h:%i:%s %p') MILITARY_TIME,CONVERT(TIMESTAMP,DATE) DATE from premarket ");
                sb.Append("WHERE MARKET=@market and CONVERT(TIMESTAMP,DATE)=").Append(SqlUtils.AddQuotes(SqlUtils.FormatDate(date)));

                // The filter keeps times strictly before 16:30:00, so 16:29:59 is kept and
                // 16:30:00 is dropped. It uses the same time parsing as MILITARY_TIME.
                if (constrainToMarketHours)
                    sb.Append(" AND STR_TO_DATE(SUBSTRING(TIMESTAMP,12,11),'%h:%i:%s %p')<'16:30:00' ");

                sb.Append(" ORDER BY MILITARY_TIME ASC");
                queryString = sb.ToString();

                cmd = new MySqlCommand(queryString, conn);
                cmd.Parameters.AddWithValue("@market", market);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    PremarketElement e = new PremarketElement();
                    if (!reader.IsDBNull(0))
                        e.Market = reader.GetString(0);

                    if (!reader.IsDBNull(1))
                        e.ChangeValue = reader.GetDouble(1);

                    if (!reader.IsDBNull(2))
                        e.ChangePercent = reader.GetDouble(2);

                    if (!reader.IsDBNull(3))
                        e.Timestamp = Utility.ParseDate(reader.GetString(3));

                    // Rows without a market are skipped rather than returned half-filled.
                    if (String.IsNullOrEmpty(e.Market))
                        continue;

                    // IsMarketOpen is given the full parsed timestamp here, not just the date as
                    // in GetAvailableMarketDates.
                    if (!dg.IsMarketOpen(e.Timestamp))
                    {
                        continue;
                    }

                    es.Add(e);
                }

                return es;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();

                if (reader != null)
                    reader.Close();

                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Returns the markets in ascending order. The result is an empty list for an empty table
        /// and null if the query fails, and GetLatestPremarketData() then returns null too.
        /// </summary>
        public static List<String> GetDistinctMarkets()
        {
            MySqlConnection conn = null;
            MySqlDataReader reader = null;
            MySqlCommand cmd = null;
            String queryString = null;

            List<String> markets = new List<String>();

            try
            {
                StringBuilder sb = new StringBuilder();
                conn = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select distinct market from premarket order by 1 asc");
                queryString = sb.ToString();

                cmd = new MySqlCommand(queryString, conn);
                cmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    markets.Add(reader.GetString(0));
                }

                return markets;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                // The command is disposed and the reader closed before the connection, which is
                // always closed last.
                if (cmd != null)
                    cmd.Dispose();

                if (reader != null)
                    reader.Close();

                if (conn != null)
                    conn.Close();
            }
        }        
    }
}
