/*
 * Reads and writes per-symbol rank rows in the zacksrank table of the "market_data" source. A
 * lookup either takes the row with the symbol's latest date, or first finds the latest date on or
 * before a given day and then fetches that date's row on a second connection. An insert reads the
 * current latest row and skips the write when the rank text is unchanged. Otherwise it derives a
 * change type from the leading digit, then deletes any row for the same symbol and date and
 * inserts the new one inside one transaction. Every public method catches all exceptions, logs
 * them at DEBUG and returns null or false instead of throwing.
 */
using System;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data;
using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{
    public class ZacksRankDA
    {
        /// <summary>
        /// The class has only static members; the private constructor blocks instances.
        /// </summary>
        private ZacksRankDA()
        {

        }

        /// <summary>
        /// Returns null both when no row exists on or before date and when either query fails. For
        /// example, with rows dated the 3rd and the 10th and a request for the 7th,
        /// GetMaxDateOnOrBefore returns the 3rd and that row is read.
        /// </summary>
        public static ZacksRank GetZacksRankOnOrBefore(string symbol, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                DateTime? maybeMaxDate = GetMaxDateOnOrBefore(symbol, date);
                if (!maybeMaxDate.HasValue)
                    return null;

                DateTime maxDate = maybeMaxDate.Value;
                StringBuilder sqlBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlBuilder.Append("select symbol,zacks_rank,date,type from zacksrank where symbol=");
                sqlBuilder.Append("@symbol").Append(" ");
                sqlBuilder.Append("and date=").Append("@date");
                // If several rows share the symbol and date, limit 1 returns just one of them.
                sqlBuilder.Append(" limit 1").Append(";");
                query = sqlBuilder.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                // The date is bound as the string from Utility.DateTimeToStringYYYYHMMHDD, the
                // same form InsertZacksRank and DeleteZacksRank use for their dates.
                sqlCommand.Parameters.AddWithValue("@date", Utility.DateTimeToStringYYYYHMMHDD(maxDate));
                sqlDataReader = sqlCommand.ExecuteReader();
                if (!sqlDataReader.Read())
                    return null;
                ZacksRank zacksRank = new ZacksRank();
                zacksRank.Symbol = sqlDataReader.GetString(0);
                zacksRank.Rank=sqlDataReader.GetString(1);
                zacksRank.Date = sqlDataReader.GetDateTime(2);
                // The type column can be NULL, since the insert writes a literal null when no type
                // was derived, so Type is set only when a value is present.
                if (!sqlDataReader.IsDBNull(3))
                    zacksRank.Type = sqlDataReader.GetString(3);
                return zacksRank;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG,ex);
                return null;
            }
            finally
            {
                // Runs on every return path, including the early null returns; the null checks
                // cover failures before each object was created.
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                if (sqlConnection!=null )
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the latest date not later than date, or null when the symbol has no such row or
        /// the query throws. Sorting descending with limit 1 picks that maximum.
        /// </summary>
        private static DateTime? GetMaxDateOnOrBefore(string symbol,DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;
            DateTime? maxDate = null;

            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlBuilder.Append("select date from zacksrank where symbol=");
                sqlBuilder.Append("@symbol").Append(" ");
                sqlBuilder.Append("and date<=").Append("@date").Append(" ");
                sqlBuilder.Append(" order by date desc ");
                sqlBuilder.Append(" limit 1").Append(";");
                query = sqlBuilder.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.Parameters.AddWithValue("@date", Utility.DateTimeToStringYYYYHMMHDD(date));
                sqlDataReader = sqlCommand.ExecuteReader();
                if (!sqlDataReader.Read())
                    return null;
                // A NULL date in the matched row leaves maxDate null, which the caller treats as
                // no rank.
                if (!sqlDataReader.IsDBNull(0))
                    maxDate = sqlDataReader.GetDateTime(0);
                return maxDate;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// The subquery picks the symbol's greatest date. With no rows, max(date) is NULL, the
        /// equality matches nothing, and null is returned. If several rows share that date, the
        /// first one read is returned.
        /// </summary>
        public static ZacksRank GetZacksRank(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                StringBuilder sqlBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlBuilder.Append("select date,symbol,zacks_rank,type from zacksrank where symbol=");
                sqlBuilder.Append("@symbol").Append(" ");
                sqlBuilder.Append("and date=").Append(" (select max(date) from zacksrank where symbol=").Append("@symbol").Append(")");
                query = sqlBuilder.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlDataReader = sqlCommand.ExecuteReader();
                if (!sqlDataReader.Read())
                    return null;
                ZacksRank zacksRank = new ZacksRank();
                zacksRank.Date = sqlDataReader.GetDateTime(0);
                zacksRank.Symbol = sqlDataReader.GetString(1);
                zacksRank.Rank = sqlDataReader.GetString(2);
                if (!sqlDataReader.IsDBNull(3))
                    zacksRank.Type = sqlDataReader.GetString(3);
                return zacksRank;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG,ex);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns true when a row was written and also when the latest stored rank already equals
        /// the new one. Returns false on rejected input or any failure. The rank comparison is
        /// exact, case-sensitive string equality.
        /// </summary>
        public static bool InsertZacksRank(ZacksRank zacksRank)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string query = null;
            try
            {
                // An empty Rank is rejected here because GetChangeType parses its first character.
                if ((zacksRank == null) ||(zacksRank.Symbol==null) || (zacksRank.Rank==null) ||"".Equals(zacksRank.Rank))
                    return false;

                // Runs on its own connection, outside the transaction opened below.
                ZacksRank latestRank = GetZacksRank(zacksRank.Symbol);
                // An unchanged rank skips the write even when zacksRank.Date differs from the
                // stored row's date, so no row is added for the new date.
                if (latestRank!=null && latestRank.Rank.Equals(zacksRank.Rank))
                    return true;

                // Replaces any Type the caller set with the derived label.
                zacksRank.Type = GetChangeType(latestRank, zacksRank);

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                // Clears any row for the same symbol and date so the insert cannot leave two rows
                // for that day. The delete commits with the insert, so a failing insert keeps the
                // day's stored row.
                DeleteZacksRank(zacksRank, sqlConnection, sqlTransaction);

                StringBuilder sqlBuilder = new StringBuilder();
                sqlBuilder.Append("insert into zacksrank (symbol,date,zacks_rank,type) ");
                sqlBuilder.Append("values(");
                sqlBuilder.Append("@symbol").Append(",");
                sqlBuilder.Append("@date").Append(",");
                sqlBuilder.Append("@rank").Append(",");
                // A null Type is written as a SQL null literal, and the @type parameter is then
                // never added.
                if (zacksRank.Type == null)
                    sqlBuilder.Append("null");
                else
                    sqlBuilder.Append("@type");
                sqlBuilder.Append(")");
                query = sqlBuilder.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", zacksRank.Symbol);
                sqlCommand.Parameters.AddWithValue("@date", Utility.DateTimeToStringYYYYHMMHDD(zacksRank.Date));
                sqlCommand.Parameters.AddWithValue("@rank", zacksRank.Rank);
                if (zacksRank.Type != null)
                    sqlCommand.Parameters.AddWithValue("@type", zacksRank.Type);
                sqlCommand.ExecuteNonQuery();
                // If anything throws before this commit, the finally block disposes the
                // transaction without committing it.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG,ex);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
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
        /// Compares the leading digit of each rank: a larger new digit gives "Downgrades", a
        /// smaller one "Upgrades", and an equal one "NoChange". For example, a stored "3..." and a
        /// new "1..." parse to 3 and 1, and since 1 &lt; 3 the result is "Upgrades". With no stored
        /// row the result is "Initial".
        /// </summary>
        private static string GetChangeType(ZacksRank latestRank,ZacksRank newRank)
        {
            if (latestRank == null)
                return "Initial";
            if ((latestRank.Rank != null) && (newRank != null) && (newRank.Rank != null))
            {
                // A non-digit first character makes int.Parse throw FormatException, and an empty
                // stored rank makes Substring throw; InsertZacksRank's catch turns either into
                // false. Only the first character counts, so "10" parses as 1.
                int oldRank = int.Parse(latestRank.Rank.Substring(0, 1));
                int thisRank = int.Parse(newRank.Rank.Substring(0, 1));
                if (thisRank > oldRank)
                    return "Downgrades";
                else if (thisRank < oldRank)
                    return "Upgrades";
                else
                    return "NoChange";
            }
            // Reached only when a rank is null, and InsertZacksRank then writes a null type.
            return null;
        }

        /// <summary>
        /// Works on the caller's connection and transaction. It returns false for the same input
        /// InsertZacksRank already rejects before calling it.
        /// </summary>
        private static bool DeleteZacksRank(ZacksRank zacksRank, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            string query = null;
            try
            {
                if ((zacksRank == null) || (zacksRank.Symbol == null) || (zacksRank.Rank == null) || "".Equals(zacksRank.Rank))
                    return false;
                sqlBuilder.Append("delete from zacksrank where ");
                sqlBuilder.Append("symbol=").Append("@symbol");
                sqlBuilder.Append(" and ");
                sqlBuilder.Append("date=").Append("@date");
                query = sqlBuilder.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", zacksRank.Symbol);
                sqlCommand.Parameters.AddWithValue("@date", Utility.DateTimeToStringYYYYHMMHDD(zacksRank.Date));
                sqlCommand.ExecuteNonQuery();
                // The transaction and connection are left open for InsertZacksRank to finish and
                // close.
                sqlCommand.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG,ex);
                if (query != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);
                return false;
            }
            finally
            {
            }
        }

    }
}
