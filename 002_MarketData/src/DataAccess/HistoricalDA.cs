/*
 * Reads and writes time series in the historical table, where the series type is stored as text.
 * GetTimeSeries is GetTimeSeriesMaxAsOf without a date limit, and the reader stamps every element
 * with the requested type. InsertTimeSeries writes a whole collection in one transaction,
 * replacing each element's row through a delete and an insert, while errors are logged at DEBUG
 * and turned into null or false and a NULL value maps to NaN in both directions.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Data access for the historical table: one value per symbol, as-of date and series type (stored as the
    /// lower-case ElementType name, e.g. 'eps').
    /// </summary>
    public class HistoricalDA
    {
        /// <summary>
        /// Private so the class is used through its static methods only.
        /// </summary>
        private HistoricalDA()
        {
        }

        /// <summary>
        /// The whole series of the type for the symbol, newest first; null on error.
        /// </summary>
        public static TimeSeriesCollection GetTimeSeries(string symbol, TimeSeriesElement.ElementType elementType)
        {
            // DateTime.MaxValue.Date as the bound keeps every as-of date.
            return GetTimeSeriesMaxAsOf(symbol, DateTime.MaxValue.Date, elementType);
        }

        /// <summary>
        /// The series of the type for the symbol dated on or before asOf, newest first; null on error.
        /// </summary>
        public static TimeSeriesCollection GetTimeSeriesMaxAsOf(string symbol, DateTime asOf, TimeSeriesElement.ElementType elementType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            TimeSeriesCollection timeSeries = new TimeSeriesCollection();

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Rows come newest first, so element 0 of the result is the latest value on or
                // before asOf.
                sqlCommand = new MySqlCommand("select symbol,asof,value from historical where symbol=@symbol and type=@type and asof<=@asof order by asof desc", sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                // The type is matched as the lower-cased enum name, the same form InsertTimeSeries
                // writes, so a stored type in other casing would not match here.
                sqlCommand.Parameters.AddWithValue("@type", elementType.ToString().ToLower());
                sqlCommand.Parameters.AddWithValue("@asof", asOf.Date);
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    TimeSeriesElement element = new TimeSeriesElement();
                    element.Symbol = sqlReader.GetString(0);
                    element.AsOf = sqlReader.GetDateTime(1);
                    // The type column is not read back; each element takes the requested type.
                    element.Type = elementType;
                    element.Value = sqlReader.IsDBNull(2) ? double.NaN : sqlReader.GetDouble(2);
                    timeSeries.Add(element);
                }
                // An empty collection means no rows; null means an error.
                return timeSeries;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Stores the elements in one transaction, replacing any row of the same symbol, as-of date and type.
        /// </summary>
        public static bool InsertTimeSeries(TimeSeriesCollection timeSeries)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // One transaction for the whole collection: if any element fails, nothing from
                // this call is kept and the result is false.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
                foreach (TimeSeriesElement element in timeSeries)
                {
                    // The delete runs before each insert, so if the collection holds two elements
                    // with the same symbol, date and type, the later one replaces the earlier.
                    foreach (string sql in new string[] { "delete from historical where symbol=@symbol and asof=@asof and type=@type",
                                                          "insert into historical (symbol,asof,type,value) values(@symbol,@asof,@type,@value)" })
                    {
                        using (MySqlCommand sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction))
                        {
                            sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                            sqlCommand.Parameters.AddWithValue("@symbol", element.Symbol);
                            // Only the date part is stored, so elements from different hours of
                            // one day share a key.
                            sqlCommand.Parameters.AddWithValue("@asof", element.AsOf.Date);
                            sqlCommand.Parameters.AddWithValue("@type", element.Type.ToString().ToLower());
                            // NaN goes in as NULL, which the reader turns back into NaN.
                            sqlCommand.Parameters.AddWithValue("@value", double.IsNaN(element.Value) ? (object)DBNull.Value : element.Value);
                            sqlCommand.ExecuteNonQuery();
                        }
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
                // Disposing the uncommitted transaction rolls back every delete and insert of this
                // call.
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }
    }
}
