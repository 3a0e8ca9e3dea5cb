/*
 * Stores and looks up currency conversion rates in the CurrencyConversion table of the
 * "market_data" data source. A lookup finds the latest date on or before a requested date for a
 * source and destination pair, then GetCurrencyConversionMaxDate reads the full row at that date
 * on a second connection. InsertCurrencyConversionRates opens a transaction and removes the rows
 * for the first element's source currency and date through
 * RemoveCurrecyConversionForSourceAndDate. It then inserts each element with its own command
 * before committing. Currency codes and names are bound as parameters, dates are written into the
 * SQL text as quoted strings from Utility.DateTimeToStringYYYYHMMHDD, and errors are logged and
 * turned into null or false.
 */
using System;
using System.Data.Common;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{
    public class CurrencyConversionDA
    {

        #region privates
        /// <summary>
        /// Private so the class is used only through its static methods.
        /// </summary>
        private CurrencyConversionDA()
        { 
        }
        #endregion

        #region publics
        /// <summary>
        /// Returns the newest asof stored for the pair that is not after the given date. Returns
        /// null when there is none, when the column is NULL or when an error occurs. With rows on
        /// two dates and asof falling between them, the earlier date is returned.
        /// </summary>
        public static DateTime? GetMaxDateForCurrency(string sourceCurrency, string destinationCurrency, DateTime asof)
        {

            MySqlConnection sqlConnection = null;

            MySqlDataReader mySqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;
            DateTime? maxDate = null;
            

            try
            {

                StringBuilder sb = new StringBuilder();


                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select asof from CurrencyConversion ");
                sb.Append(" where ");
                sb.Append("source_currency=").Append("@sourceCurrency").Append(" ");
                sb.Append("and ").Append(" destination_currency=").Append("@destinationCurrency").Append(" ");
                // The date bound is written into the text as a quoted string rather than a
                // parameter; descending order with limit 1 keeps only the latest qualifying row.
                sb.Append("and asof<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("'");
                sb.Append(" order by asof desc ");
                sb.Append(" limit 1");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@sourceCurrency", sourceCurrency);
                sqlCommand.Parameters.AddWithValue("@destinationCurrency", destinationCurrency);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = sqlCommand.ExecuteReader();

                if (!mySqlDataReader.Read()) return maxDate;

                if (!mySqlDataReader.IsDBNull(0))
                    maxDate = mySqlDataReader.GetDateTime(0);

                // A stored date has no time part, so it can be earlier than an asof that carries a
                // time. Such a match is kept; only a date later than asof is discarded and null is
                // returned.
                if (maxDate>asof)
                {
                    maxDate = null;
                    return maxDate;
                }

                return maxDate;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                maxDate = null;
                return maxDate;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();

                if (mySqlDataReader != null) mySqlDataReader.Close();

                if (sqlConnection != null) sqlConnection.Close();

            }

        }

        /// <summary>
        /// Replaces one day's rates for a source currency and returns true after commit. A null or
        /// empty collection returns false before any connection is opened. Any exception returns
        /// false with the transaction never committed.
        /// </summary>
        public static bool InsertCurrencyConversionRates(CurrencyConversionCollection currencyConversionCollection)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;


            try
            {
                if (currencyConversionCollection == null || currencyConversionCollection.Count == 0) return false;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");


                // Only the first element's source currency and date drive the delete, so the
                // collection is fully replaced only when every element shares them. Elements with
                // another source or date are inserted without removing rows already stored for
                // them.
                CurrencyConversionElement currencyConversionElement = currencyConversionCollection[0];

                // The returned bool is not read. On failure the remove method has already rolled
                // back this transaction, and this method still goes on to the inserts.
                RemoveCurrecyConversionForSourceAndDate(currencyConversionElement.SourceCurrency,
                    currencyConversionElement.AsOf, sqlConnection, sqlTransaction);

                foreach (CurrencyConversionElement ce in currencyConversionCollection)
                {
                    StringBuilder sqlStringBuilder = new StringBuilder();
                    sqlStringBuilder.Append("insert into CurrencyConversion(asof,source_currency,destination_currency,destination_currency_name,units_per_source,source_per_unit) ");
                    sqlStringBuilder.Append("values(");
                    sqlStringBuilder.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(ce.AsOf)).Append("'").Append(",");
                    sqlStringBuilder.Append("@sourceCurrency").Append(",");
                    sqlStringBuilder.Append("@destinationCurrency").Append(",");
                    sqlStringBuilder.Append("@destinationCurrencyName").Append(",");
                    // The rate values are formatted with the invariant culture so the SQL literal
                    // always uses a period as the decimal separator.
                    sqlStringBuilder.Append(ce.UnitsPerSource.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",");
                    sqlStringBuilder.Append(ce.SourcePerUnit.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    sqlStringBuilder.Append(")");
                    string query = sqlStringBuilder.ToString();

                    // Each row gets its own command on the same connection and transaction, with a
                    // fresh parameter set, so no clearing of parameters is needed.
                    MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@sourceCurrency", ce.SourceCurrency);
                    sqlCommand.Parameters.AddWithValue("@destinationCurrency", ce.DestinationCurrency);
                    sqlCommand.Parameters.AddWithValue("@destinationCurrencyName", ce.DestinationCurrencyName);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }

                // Nothing is written permanently until this commit; after an earlier exception the
                // finally block only disposes the transaction and closes the connection.
                sqlTransaction.Commit();
                return true;

            }

            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {

                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Deletes every rate row for one source currency on one date, across all destination
        /// currencies, inside the caller's connection and transaction, and leaves both open. On an
        /// error it rolls that transaction back itself before logging, so the caller's transaction
        /// is already finished when false comes back.
        /// </summary>
        public static bool RemoveCurrecyConversionForSourceAndDate(string sourceCurrency, DateTime asof,
            MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {

            StringBuilder sqlStringBuilder = new StringBuilder();
            string query = null;

            try
            {
                sqlStringBuilder.Append("delete from currencyconversion where ");
                sqlStringBuilder.Append("source_currency=@sourceCurrency");
                sqlStringBuilder.Append(" and ");
                sqlStringBuilder.Append("asof='").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("'");

                query = sqlStringBuilder.ToString();

                MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@sourceCurrency", sourceCurrency);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                return true;

            }
            catch (System.Exception ex)
            {
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                if (query != null) MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);
                return false;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Returns the full rate for the pair on the latest date not after asof, using two queries.
        /// GetMaxDateForCurrency finds the date on its own connection, then this method opens
        /// another connection and reads the row at that exact date. Null means no such date, no
        /// row, or an error.
        /// </summary>
        public static CurrencyConversionElement GetCurrencyConversionMaxDate(string sourceCurrency, string destinationCurrency, DateTime asof)
        {
            MySqlConnection sqlConnection = null;

            MySqlDataReader mySqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string query = null;

            try
            {
                DateTime? maxDate = GetMaxDateForCurrency(sourceCurrency, destinationCurrency, asof);

                if (!maxDate.HasValue) return null;

                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select asof,source_currency,destination_currency,destination_currency_name,units_per_source,source_per_unit from CurrencyConversion where source_currency=");
                sb.Append("@sourceCurrency").Append(" ");
                sb.Append(" and destination_currency=").Append("@destinationCurrency").Append(" ");
                sb.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate.Value)).Append("'");
                sb.Append(" limit 1");
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@sourceCurrency", sourceCurrency);
                sqlCommand.Parameters.AddWithValue("@destinationCurrency", destinationCurrency);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                mySqlDataReader = sqlCommand.ExecuteReader();

                // Columns 1, 2, 4 and 5 are read without a NULL check, so a NULL in any of them
                // throws and the method returns null through the catch; only
                // destination_currency_name may be NULL.
                if (!mySqlDataReader.Read()) return null;
                CurrencyConversionElement ce = new CurrencyConversionElement();
                ce.AsOf = mySqlDataReader.GetDateTime(0);

                ce.SourceCurrency = mySqlDataReader.GetString(1);
                ce.DestinationCurrency = mySqlDataReader.GetString(2);
                if (!mySqlDataReader.IsDBNull(3))
                    ce.DestinationCurrencyName = mySqlDataReader.GetString(3);

                ce.UnitsPerSource = mySqlDataReader.GetDouble(4);
                ce.SourcePerUnit = mySqlDataReader.GetDouble(5);

                return ce;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();

                if (mySqlDataReader != null) mySqlDataReader.Close();

                if (sqlConnection != null) sqlConnection.Close();

            }

        }
        #endregion
    }
}
