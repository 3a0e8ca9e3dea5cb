/*
 * Reads and writes earnings announcement rows in the earningsannouncements table of the
 * "market_data" data source. The read methods each open their own connection, bind the symbol as
 * @symbol and map optional columns only when they are not NULL, and GetNextEarningsDate derives a
 * coming date from the two latest stored dates. InsertEarningsAnnouncements opens one connection
 * and one transaction, and for each announcement calls EarningsAnnouncementExists and, only when
 * that answers false, InsertEarningsAnnouncement, both bound to that connection and transaction,
 * then commits once after the loop. Failures are logged to MDTrace at DEBUG level and reported as
 * null, false or, for GetEarningsAnnouncements, the rows read so far.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;

using MySql.Data.MySqlClient;

using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{
    //////////////////////////////////////////////////////////////////////////////////////
    // EarningsAnnouncementsDA 
    //
    //////////////////////////////////////////////////////////////////////////////////////
    public class EarningsAnnouncementsDA
    {
        /// <summary>
        /// Private so the class is never instantiated; every member is static.
        /// </summary>
        private EarningsAnnouncementsDA()
        {
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetNextEarningsDate
        // Algorithm: We read the two most recent announcement dates. If the most recent one
        // lies in the future it is returned, otherwise the next date is extrapolated from the
        // gap between the two. 
        //////////////////////////////////////////////////////////////////////////////////////
        public static DateTime? GetNextEarningsDate(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sql = null;

            List<DateTime> announcementDates = new List<DateTime>();
            // Midnight of the local current day, so an announcement dated today does not count as
            // future and falls through to extrapolation.
            DateTime today = DateTime.Now.Date;
            DateGenerator dateGenerator = new DateGenerator();

            try
            {
                StringBuilder builder = new StringBuilder();

                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // Descending order with "limit 2" puts the latest date at index 0 and the one
                // before it at index 1, which the indexing below relies on.
                builder.Append("select date from earningsannouncements where symbol=@symbol").Append(" order by date desc limit 2");
                sql = builder.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                reader = sqlCommand.ExecuteReader();

                // loop thru the result set and collect the announcement dates
                while (reader.Read())
                {
                    announcementDates.Add(reader.GetDateTime(0));
                }

                // Zero or one stored announcements give null because no gap can be measured; the
                // limit keeps the count from exceeding two.
                if (announcementDates.Count != 2)
                    return null;

                // Return announcement date if there is one.
                DateTime announcementDate = announcementDates[0];
                DateTime lastAnnouncmentDate = announcementDates[1];

                if (announcementDate > today)
                    return announcementDate;

                // Example: if the latest date lies in the past and the previous one is 91 days
                // before it, the candidate is the latest date plus 91 days, which is handed to
                // DateGenerator.GetNextBusinessDay to produce the returned value.
                TimeSpan gap = announcementDate - lastAnnouncmentDate;

                return dateGenerator.GetNextBusinessDay(announcementDate + gap);
            }
            catch (Exception e)
            {
                // Any failure, including opening the connection, is logged and reported as null,
                // the same result as too little history.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetEarningsAnnouncements
        //////////////////////////////////////////////////////////////////////////////////////
        public static EarningsAnnouncements GetEarningsAnnouncements(string symbol)
        {
            // Returns every announcement for the symbol, newest date first. Symbol is copied from
            // the argument rather than read from column 0, Date is read without a NULL check, and
            // the other columns keep whatever a new EarningsAnnouncement holds when they are NULL.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sql = null;

            EarningsAnnouncements earningsAnnouncements = new EarningsAnnouncements();

            try
            {
                StringBuilder builder = new StringBuilder();

                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                builder.Append("select symbol,date,period_ending,estimate,reported,surprise,surprise_pct,time from earningsannouncements where symbol=@symbol").Append(" order by date desc");
                sql = builder.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                reader = sqlCommand.ExecuteReader();

                // loop thru the result set and fill the returned announcements
                while (reader.Read())
                {
                    EarningsAnnouncement earningsAnnouncement = new EarningsAnnouncement(); 

                    earningsAnnouncement.Symbol = symbol;
                    earningsAnnouncement.Date = reader.GetDateTime(1);
                    if (!reader.IsDBNull(2)) earningsAnnouncement.PeriodEnding = reader.GetDateTime(2);
                    if (!reader.IsDBNull(3)) earningsAnnouncement.Estimate = reader.GetDouble(3);
                    if (!reader.IsDBNull(4)) earningsAnnouncement.Reported = reader.GetDouble(4);
                    if (!reader.IsDBNull(5)) earningsAnnouncement.Surprise = reader.GetDouble(5);
                    if (!reader.IsDBNull(6)) earningsAnnouncement.SurprisePct = reader.GetDouble(6);
                    if (!reader.IsDBNull(7)) earningsAnnouncement.Time = reader.GetString(7);
                    earningsAnnouncements.Add(earningsAnnouncement);
                }

                return earningsAnnouncements;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // Unlike the other readers, a failure returns the collection built so far, so this
                // method never returns null; the result may be partial or empty.
                return earningsAnnouncements;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // GetLatestEarningsAnnouncement
        //////////////////////////////////////////////////////////////////////////////////////
        public static EarningsAnnouncement GetLatestEarningsAnnouncement(string symbol)
        {
            // Returns the row at the symbol's latest date through a max(date) subquery; the one
            // @symbol parameter serves both places it appears. If several rows share that date,
            // only the first one read is returned.
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sql = null;
            EarningsAnnouncement earningsAnnouncement = null;

            try
            {
                StringBuilder builder = new StringBuilder();

                // create and open a connection object
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                builder.Append("select symbol,date,period_ending,estimate,reported,surprise,surprise_pct,time from earningsannouncements where symbol=@symbol");
                builder.Append(" and date=(select max(date) from earningsannouncements where symbol=@symbol").Append(")");
                sql = builder.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                reader = sqlCommand.ExecuteReader();

                // No stored announcement for the symbol means no row and a null result, the same
                // value a failure produces.
                if (!reader.Read())
                    return null;

                earningsAnnouncement = new EarningsAnnouncement();

                earningsAnnouncement.Symbol = symbol;
                earningsAnnouncement.Date = reader.GetDateTime(1);
                if (!reader.IsDBNull(2)) earningsAnnouncement.PeriodEnding = reader.GetDateTime(2);
                if (!reader.IsDBNull(3)) earningsAnnouncement.Estimate = reader.GetDouble(3);
                if (!reader.IsDBNull(4)) earningsAnnouncement.Reported = reader.GetDouble(4);
                if (!reader.IsDBNull(5)) earningsAnnouncement.Surprise = reader.GetDouble(5);
                if (!reader.IsDBNull(6)) earningsAnnouncement.SurprisePct = reader.GetDouble(6);
                if (!reader.IsDBNull(7)) earningsAnnouncement.Time = reader.GetString(7);

                return earningsAnnouncement;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (reader != null) reader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // InsertEarningsAnnouncements
        //////////////////////////////////////////////////////////////////////////////////////
        public static bool InsertEarningsAnnouncements(EarningsAnnouncements earningsAnnouncements)
        {
            MySqlCommand sqlCommand = null;
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;

            try
            {
                // Null or empty input returns false before any connection is opened; otherwise the
                // whole batch runs in one ReadCommitted transaction.
                if (earningsAnnouncements == null || earningsAnnouncements.Count == 0)
                    return false;

                StringBuilder strBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Both helpers receive this connection and transaction, so each existence check
                // sees rows inserted earlier in the same batch; two announcements with the same
                // symbol and date in one batch lead to a single insert.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                foreach (EarningsAnnouncement earningsAnnouncement in earningsAnnouncements)
                {
                    if (!EarningsAnnouncementExists(earningsAnnouncement, sqlConnection, sqlTransaction))
                        InsertEarningsAnnouncement(earningsAnnouncement, sqlConnection, sqlTransaction);
                }

                // The helpers catch their own exceptions and return false, so a row that fails to
                // insert stops neither the loop nor this commit, and the method still returns
                // true.
                sqlTransaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                // If an exception escapes before Commit, the transaction is disposed here without
                // having been committed.
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // InsertEarningsAnnouncement
        //////////////////////////////////////////////////////////////////////////////////////
        private static bool InsertEarningsAnnouncement(EarningsAnnouncement earningsAnnouncement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // Inserts one announcement on the caller's connection and transaction; the caller owns
            // and closes both, so only the command is disposed here.
            MySqlCommand sqlCommand = null;
            string sql = null;

            try
            {
                // Announcements without a symbol, or whose Date or PeriodEnding is flagged by
                // Utility.IsEpoch, are skipped with false rather than written.
                if (earningsAnnouncement == null || earningsAnnouncement.Symbol == null ||
                    Utility.IsEpoch(earningsAnnouncement.Date) || Utility.IsEpoch(earningsAnnouncement.PeriodEnding))
                    return false;

                StringBuilder strBuilder = new StringBuilder();

                strBuilder.Append("insert into EarningsAnnouncements(symbol,date,period_ending,estimate,reported,surprise,surprise_pct,time,modified) values(");
                strBuilder.Append("@symbol,@date,@period_ending,@estimate,@reported,@surprise,@surprise_pct,@time,@modified");
                strBuilder.Append(")");

                sql = strBuilder.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", earningsAnnouncement.Symbol);
                sqlCommand.Parameters.AddWithValue("@date", SqlUtils.SqlDate(earningsAnnouncement.Date));
                sqlCommand.Parameters.AddWithValue("@period_ending", SqlUtils.SqlDate(earningsAnnouncement.PeriodEnding));
                // NaN marks a missing number and is stored as SQL NULL, which the readers'
                // IsDBNull checks then skip; a null Time is stored as NULL in the same way.
                if (Double.IsNaN(earningsAnnouncement.Estimate)) sqlCommand.Parameters.AddWithValue("@estimate", DBNull.Value); else sqlCommand.Parameters.AddWithValue("@estimate", earningsAnnouncement.Estimate);
                if (Double.IsNaN(earningsAnnouncement.Reported)) sqlCommand.Parameters.AddWithValue("@reported", DBNull.Value); else sqlCommand.Parameters.AddWithValue("@reported", earningsAnnouncement.Reported);
                if (Double.IsNaN(earningsAnnouncement.Surprise)) sqlCommand.Parameters.AddWithValue("@surprise", DBNull.Value); else sqlCommand.Parameters.AddWithValue("@surprise", earningsAnnouncement.Surprise);
                if (Double.IsNaN(earningsAnnouncement.SurprisePct)) sqlCommand.Parameters.AddWithValue("@surprise_pct", DBNull.Value); else sqlCommand.Parameters.AddWithValue("@surprise_pct", earningsAnnouncement.SurprisePct);
                if (earningsAnnouncement.Time == null) sqlCommand.Parameters.AddWithValue("@time", DBNull.Value); else sqlCommand.Parameters.AddWithValue("@time", earningsAnnouncement.Time);
                // modified records when this insert ran, taken from the local clock and formatted
                // by SqlUtils.ToSqlDateTime.
                sqlCommand.Parameters.AddWithValue("@modified", SqlUtils.ToSqlDateTime(DateTime.Now));

                sqlCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // The statement holds only parameter placeholders, so the logged query shows no
                // values.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was '{0}'", sql));
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////
        // EarningsAnnouncementExists
        //////////////////////////////////////////////////////////////////////////////////////
        private static bool EarningsAnnouncementExists(EarningsAnnouncement earningsAnnouncement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // Reports whether a row already exists for the same symbol and date; other fields are
            // not compared, so an existing row is left unchanged and the new values are not
            // written.
            MySqlDataReader dr = null;
            MySqlCommand sqlCommand = null;
            string sql = null;

            try
            {
                if (earningsAnnouncement == null || earningsAnnouncement.Symbol == null)
                    return false;

                StringBuilder strBuilder = new StringBuilder();

                strBuilder.Append("select count(*) from earningsannouncements where symbol=@symbol").Append(" and ");
                strBuilder.Append(" date=@date");
                sql = strBuilder.ToString();

                sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", earningsAnnouncement.Symbol);
                sqlCommand.Parameters.AddWithValue("@date", SqlUtils.SqlDate(earningsAnnouncement.Date));

                dr = sqlCommand.ExecuteReader();

                if (!dr.Read()) return false;

                // count(*) comes back in column 0 and any non-zero count means the row exists. A
                // failure also returns false, so the caller then attempts the insert.
                return (dr.GetInt32(0) == 0 ? false : true);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();

                // Closed here so the shared connection is free for the insert command that may
                // follow, since a connection carries only one open reader at a time.
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
        }
    }
}
