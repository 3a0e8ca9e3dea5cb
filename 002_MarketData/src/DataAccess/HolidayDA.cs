/*
 * Answers questions about market holidays stored in the MarketHolidays table of the market_data
 * source. Each method opens its own connection, runs one query, closes reader and connection in
 * finally, and logs any exception at DEBUG. On failure the single-value lookups fall back to a
 * default (empty text, Utility.Epoch or false), while GetHolidays returns null.
 */
using MarketData;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace MarketData.DataAccess
{
    /// <summary>
    /// Static-only accessor; the private constructor blocks instances.
    /// </summary>
    public class HolidayDA
    {
        private HolidayDA() { }

        /// <summary>
        /// Returns the stored description of a holiday on the given date. When there is no matching
        /// row, the column is NULL or the query fails, it returns the empty string it started with.
        /// </summary>
        public static string GetHolidayDescription(DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            string description = "";
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The date is formatted by SqlUtils.SqlDate and wrapped in quotes by hand, rather
                // than bound as a parameter.
                sqlStringBuilder.Append("select description from MarketHolidays where date='").Append(SqlUtils.SqlDate(date, false)).Append("'");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();

                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        description = reader.GetString(0);
                }

                return description;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return description;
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
        /// Latest holiday date on file; Utility.Epoch when the table is empty or the query fails.
        /// </summary>
        public static DateTime GetMaxHolidayDate()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            DateTime maxDate = Utility.Epoch;
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select max(date) from MarketHolidays");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();

                if (reader.Read())
                {
                    // max() over an empty table returns one row holding NULL, so the IsDBNull
                    // check is what keeps maxDate at Epoch in that case.
                    if (!reader.IsDBNull(0))
                        maxDate = reader.GetDateTime(0);
                }

                return maxDate;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return maxDate;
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
        /// True when at least one MarketHolidays row has this date; false when none does or the
        /// query fails.
        /// </summary>
        public static Boolean IsMarketHoliday(DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            int isHoliday = 0;
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // This lookup formats the date with Utility.DateTimeToStringYYYYHMMHDD, not
                // SqlUtils.SqlDate as in the methods above.
                sqlStringBuilder.Append("select count(*) from MarketHolidays where date='").Append(Utility.DateTimeToStringYYYYHMMHDD(date)).Append("' ");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();

                if (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                        isHoliday = reader.GetInt32(0);
                }

                // Any nonzero count means a holiday; for example a count of 1 returns true.
                return (isHoliday == 0) ? false : true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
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
        /// Loads every holiday date into a dictionary whose key and value are the same date, used
        /// for lookups by key. It returns an empty dictionary when there are no rows and null when
        /// the query fails.
        /// </summary>
        public static Dictionary<DateTime, DateTime> GetHolidays()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            Dictionary<DateTime, DateTime> holidays = new Dictionary<DateTime, DateTime>();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select date from MarketHolidays order by date desc");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    DateTime holiday = reader.GetDateTime(0);

                    // Without this check, Dictionary.Add would throw on a date that appears twice
                    // and the whole load would end in the catch block.
                    if (!holidays.ContainsKey(holiday))
                        holidays.Add(holiday, holiday);
                }
                return holidays;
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

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }
    }
}
