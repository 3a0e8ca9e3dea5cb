/*
 * Reads and writes analyst price targets in the market_data source, with one short-lived
 * connection per call. Every method builds a parameterized command, catches any exception, logs it
 * at DEBUG and returns null or false instead of throwing, so callers must check the result.
 * Missing target figures travel as NaN in memory and as NULL in the table, in both directions. The
 * insert stamps modified with today's date, which is what CheckAnalystPriceTargetModifiedOn later
 * matches.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Data access for the analystpricetarget table: the analysts' mean, median, high and low price targets of a
    /// symbol on a date; modified holds the day the row was stored.
    /// </summary>
    public class AnalystPriceTargetDA
    {
        /// <summary>
        /// Only the static methods are used; no instance can be created.
        /// </summary>
        private AnalystPriceTargetDA()
        {
        }

        /// <summary>
        /// The newest price target of the symbol, or null.
        /// </summary>
        public static AnalystPriceTarget GetAnalystPriceTarget(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Sorting by date descending and keeping one row selects the newest target.
                sqlCommand = new MySqlCommand("select symbol,date,mean_target,median_target,high_target,low_target from analystpricetarget where symbol=@symbol order by date desc limit 1", sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlReader = sqlCommand.ExecuteReader();
                // No row returns null just like an error, so the two cases look the same to the
                // caller.
                if (!sqlReader.Read()) return null;

                AnalystPriceTarget analystPriceTarget = new AnalystPriceTarget();
                analystPriceTarget.Symbol = sqlReader.GetString(0);
                analystPriceTarget.Date = sqlReader.GetDateTime(1);
                // Callers must test these with double.IsNaN, since NaN never compares equal to
                // itself.
                analystPriceTarget.MeanTargetPrice = sqlReader.IsDBNull(2) ? double.NaN : sqlReader.GetDouble(2);
                analystPriceTarget.MedianTargetPrice = sqlReader.IsDBNull(3) ? double.NaN : sqlReader.GetDouble(3);
                analystPriceTarget.HighTargetPrice = sqlReader.IsDBNull(4) ? double.NaN : sqlReader.GetDouble(4);
                analystPriceTarget.LowTargetPrice = sqlReader.IsDBNull(5) ? double.NaN : sqlReader.GetDouble(5);
                return analystPriceTarget;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                // The finally block also runs on the early return above, so the command, reader
                // and connection are released on every path.
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Whether a price target of the symbol was stored on the day of modified; false on error.
        /// </summary>
        public static bool CheckAnalystPriceTargetModifiedOn(string symbol, DateTime modified)
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlCommand = new MySqlCommand("select count(*) from analystpricetarget where symbol=@symbol and modified=@modified", sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                // Only the calendar day is bound, matching the time-free value the insert stores,
                // so a modified with any time of day matches rows stored that day.
                sqlCommand.Parameters.AddWithValue("@modified", modified.Date);
                // Convert.ToInt64 accepts the boxed count whatever integer type the provider
                // returns; any count above 0 means true.
                return Convert.ToInt64(sqlCommand.ExecuteScalar()) > 0;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Stores the price target, replacing a stored one of the same symbol and date.
        /// </summary>
        public static bool InsertAnalystPriceTarget(AnalystPriceTarget analystPriceTarget)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The delete and the insert share this transaction, so a failing insert cannot
                // leave the old row deleted.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
                // Both statements receive the same parameter set; the delete only uses @symbol and
                // @date, so a target of the same day replaces the stored one whatever its figures.
                foreach (string sql in new string[] { "delete from analystpricetarget where symbol=@symbol and date=@date",
                                                      "insert into analystpricetarget (symbol,date,mean_target,median_target,high_target,low_target,modified) values(@symbol,@date,@mean,@median,@high,@low,@modified)" })
                {
                    using (MySqlCommand sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction))
                    {
                        sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                        sqlCommand.Parameters.AddWithValue("@symbol", analystPriceTarget.Symbol);
                        // The time part is dropped, so two targets from different hours of one day
                        // share a key and the later call wins.
                        sqlCommand.Parameters.AddWithValue("@date", analystPriceTarget.Date.Date);
                        // NaN is written as NULL, which GetAnalystPriceTarget reads back as NaN.
                        sqlCommand.Parameters.AddWithValue("@mean", double.IsNaN(analystPriceTarget.MeanTargetPrice) ? (object)DBNull.Value : analystPriceTarget.MeanTargetPrice);
                        sqlCommand.Parameters.AddWithValue("@median", double.IsNaN(analystPriceTarget.MedianTargetPrice) ? (object)DBNull.Value : analystPriceTarget.MedianTargetPrice);
                        sqlCommand.Parameters.AddWithValue("@high", double.IsNaN(analystPriceTarget.HighTargetPrice) ? (object)DBNull.Value : analystPriceTarget.HighTargetPrice);
                        sqlCommand.Parameters.AddWithValue("@low", double.IsNaN(analystPriceTarget.LowTargetPrice) ? (object)DBNull.Value : analystPriceTarget.LowTargetPrice);
                        sqlCommand.Parameters.AddWithValue("@modified", DateTime.Now.Date);
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return false;
            }
            finally
            {
                // Disposing a transaction that was not committed rolls it back, undoing the delete
                // when the insert failed.
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }
    }
}
