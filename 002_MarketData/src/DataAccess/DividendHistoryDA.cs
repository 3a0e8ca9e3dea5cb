/*
 * Reads and writes rows of the dividendhistory table in the "market_data" data source, turning
 * each row into a DividendHistoryItem collected in a DividendHistory. Each read method opens its
 * own connection, runs one query (or one per input item), and copies a nullable column only when
 * it is not DB null. On any exception the read methods log and return null instead of throwing, so
 * callers must tell null (failure) apart from an empty result (no rows). GetLatestDivExDates and
 * the list overload of GetDividendHistory form a pair: the first yields the newest ex-date per
 * symbol, and the second fetches the full row for each pair. InsertOrUpdate replaces rows by first
 * deleting matching symbol and ex-date keys through DeleteDividendHistory, then reinserting them
 * in one ReadCommitted transaction.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace MarketData.DataAccess
{
    /// <summary>
    /// Static data-access methods over the dividendhistory table; none of them keep state between
    /// calls.
    /// </summary>
    public class DividendHistoryDA
    {
        /// <summary>
        /// The constructor is private and every member is static, so the class is never
        /// instantiated.
        /// </summary>
        private DividendHistoryDA()
        { }


        /// <summary>
        /// Groups rows by symbol and takes max(div_ex_date), giving one item per symbol that has at
        /// least one row, ordered by symbol ascending. The columns come back as date first and
        /// symbol second, which is the reverse of the column order in the other queries here.
        /// </summary>
        public static List<DivExDateItem> GetLatestDivExDates()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            List<DivExDateItem> ret = new List<DivExDateItem>();
            string sqlQuery = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select max(div_ex_date),symbol from dividendhistory group by symbol order by symbol asc");
                sqlQuery = sb.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // GetDateTime(0) expects a non-null max; a symbol whose ex-dates are all null
                // makes it throw, and the whole call then returns null through the catch.
                sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    DivExDateItem currRecord = new DivExDateItem();
                    currRecord.DivExDate = sqlDataReader.GetDateTime(0);
                    currRecord.Symbol = sqlDataReader.GetString(1);
                    ret.Add(currRecord);
                }
                // An empty table gives an empty list, not null.
                return ret;
            }
            catch (Exception exc)
            {
                // Failures are logged at DEBUG level only, and null is the sole signal to the
                // caller.
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                return null;
            }
            finally
            {
                // The cleanup runs on both the success and the failure path. Each object is
                // null-checked because the exception may occur before it was created.
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }


        /// <summary>
        /// Runs one query per input item on a single shared connection, matching the symbol and the
        /// exact ex-date. Items with no matching row are skipped, so the result can be shorter than
        /// the input. For example, three input items of which one has no stored row yield two
        /// items, in input order. A null input list throws inside the loop and returns null.
        /// </summary>
        public static DividendHistory GetDividendHistory(List<DivExDateItem> divExDates)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            DividendHistory ret = new DividendHistory();
            string sqlQuery = null;
            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                foreach (DivExDateItem currDivExDateItem in divExDates)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select symbol,dividend_type,cash_amount,div_ex_date,declaration_date,record_date,payment_date,modified from dividendhistory where symbol=");
                    sb.Append("@symbol");
                    sb.Append(" and ");
                    // The ex-date is formatted by Utility.DateTimeToStringYYYYHMMHDD and quoted
                    // directly into the SQL text, while the symbol is bound as a parameter.
                    sb.Append("div_ex_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivExDateItem.DivExDate)));

                    sqlQuery = sb.ToString();
                    sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                    // A null symbol is bound as DBNull. Under SQL rules, symbol=NULL matches
                    // nothing, so such an item adds no row.
                    sqlCommand.Parameters.AddWithValue("@symbol", (object)currDivExDateItem.Symbol ?? DBNull.Value);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlDataReader = sqlCommand.ExecuteReader();
                    // This uses if rather than while, so only the first row for a symbol and
                    // ex-date pair is taken, even if duplicates exist.
                    if (sqlDataReader.Read())
                    {
                        DividendHistoryItem currDivHistoryItem = new DividendHistoryItem();
                        currDivHistoryItem.Symbol = sqlDataReader.GetString(0);
                        // Nullable columns are assigned only when present and otherwise keep the
                        // property's default. Symbol is read unconditionally.
                        if (!sqlDataReader.IsDBNull(1)) currDivHistoryItem.DividendType = sqlDataReader.GetString(1);
                        if (!sqlDataReader.IsDBNull(2)) currDivHistoryItem.CashAmount = sqlDataReader.GetDouble(2);
                        if (!sqlDataReader.IsDBNull(3)) currDivHistoryItem.DivExDate = sqlDataReader.GetDateTime(3);
                        if (!sqlDataReader.IsDBNull(4)) currDivHistoryItem.DeclarationDate = sqlDataReader.GetDateTime(4);
                        if (!sqlDataReader.IsDBNull(5)) currDivHistoryItem.RecordDate = sqlDataReader.GetDateTime(5);
                        if (!sqlDataReader.IsDBNull(6)) currDivHistoryItem.PaymentDate = sqlDataReader.GetDateTime(6);
                        if (!sqlDataReader.IsDBNull(7)) currDivHistoryItem.Modified = sqlDataReader.GetDateTime(7);
                        ret.Add(currDivHistoryItem);
                    }
                    // The reader must be closed before the next iteration, because a MySQL
                    // connection allows only one open reader at a time and the next ExecuteReader
                    // would otherwise fail.
                    sqlCommand.Dispose();
                    sqlDataReader.Close();
                }



                // An empty input list returns an empty history after opening the connection but
                // without running any query.
                return ret;
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }


        /// <summary>
        /// Returns every row for one symbol, newest ex-date first. An unknown or null symbol gives
        /// an empty history, not null.
        /// </summary>
        public static DividendHistory GetDividendHistory(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            DividendHistory ret = new DividendHistory();
            string sqlQuery = null;
            try
            {
                StringBuilder sb = new StringBuilder();
               
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select symbol,dividend_type,cash_amount,div_ex_date,declaration_date,record_date,payment_date,modified from dividendhistory where symbol=");
                sb.Append("@symbol");
                // Sorting descending puts the most recent dividend at index 0 of the result.
                sb.Append(" order by div_ex_date desc");
                sqlQuery = sb.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    DividendHistoryItem currDivHistoryItem = new DividendHistoryItem();
                    currDivHistoryItem.Symbol = sqlDataReader.GetString(0);
                    if (!sqlDataReader.IsDBNull(1)) currDivHistoryItem.DividendType = sqlDataReader.GetString(1);
                    if (!sqlDataReader.IsDBNull(2)) currDivHistoryItem.CashAmount = sqlDataReader.GetDouble(2);
                    if (!sqlDataReader.IsDBNull(3)) currDivHistoryItem.DivExDate = sqlDataReader.GetDateTime(3);
                    if (!sqlDataReader.IsDBNull(4)) currDivHistoryItem.DeclarationDate = sqlDataReader.GetDateTime(4);
                    if (!sqlDataReader.IsDBNull(5)) currDivHistoryItem.RecordDate = sqlDataReader.GetDateTime(5);
                    if (!sqlDataReader.IsDBNull(6)) currDivHistoryItem.PaymentDate = sqlDataReader.GetDateTime(6);
                    if (!sqlDataReader.IsDBNull(7)) currDivHistoryItem.Modified = sqlDataReader.GetDateTime(7);
                    ret.Add(currDivHistoryItem);
                }
                return ret;
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Like the single-symbol overload, but it keeps only rows whose ex-date year is in years.
        /// For example, {2022, 2023} returns rows from either year, newest first. A null years
        /// array throws at ToList, and the call returns null.
        /// </summary>
        public static DividendHistory GetDividendHistory(string symbol, int [] years )
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            DividendHistory ret = new DividendHistory();
            string sqlQuery = null;
            try
            {
                StringBuilder sb = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select symbol,dividend_type,cash_amount,div_ex_date,declaration_date,record_date,payment_date,modified from dividendhistory where symbol=");
                sb.Append("@symbol");
                // The year list is rendered into the SQL text by SqlUtils.CreateInClauseInt rather
                // than bound as parameters.
                sb.Append(" and year(div_ex_date) in ").Append(SqlUtils.CreateInClauseInt(years.ToList()));
                sb.Append(" order by div_ex_date desc");
                sqlQuery = sb.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();
                while (sqlDataReader.Read())
                {
                    DividendHistoryItem currDivHistoryItem = new DividendHistoryItem();
                    currDivHistoryItem.Symbol = sqlDataReader.GetString(0);
                    if (!sqlDataReader.IsDBNull(1)) currDivHistoryItem.DividendType = sqlDataReader.GetString(1);
                    if (!sqlDataReader.IsDBNull(2)) currDivHistoryItem.CashAmount = sqlDataReader.GetDouble(2);
                    if (!sqlDataReader.IsDBNull(3)) currDivHistoryItem.DivExDate = sqlDataReader.GetDateTime(3);
                    if (!sqlDataReader.IsDBNull(4)) currDivHistoryItem.DeclarationDate = sqlDataReader.GetDateTime(4);
                    if (!sqlDataReader.IsDBNull(5)) currDivHistoryItem.RecordDate = sqlDataReader.GetDateTime(5);
                    if (!sqlDataReader.IsDBNull(6)) currDivHistoryItem.PaymentDate = sqlDataReader.GetDateTime(6);
                    if (!sqlDataReader.IsDBNull(7)) currDivHistoryItem.Modified = sqlDataReader.GetDateTime(7);
                    ret.Add(currDivHistoryItem);
                }
                return ret;
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }


        /// <summary>
        /// Returns false without touching the database for a null or empty input, and also returns
        /// false on any failure. It returns true only after the commit.
        /// </summary>
        public static bool InsertOrUpdate(DividendHistory dividendHistory)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            string sqlQuery = null;



            try
            {
                if (dividendHistory == null || dividendHistory.Count == 0) return false;

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The deletes and inserts share this transaction, so either the whole batch
                // replaces the old rows or nothing changes.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                // All deletes run before any insert, so existing rows with the same symbol and
                // ex-date are replaced instead of duplicated. Two input items with the same key
                // are both inserted, because the delete pass ends before the inserts start.
                DeleteDividendHistory(dividendHistory, sqlConnection, sqlTransaction);
                // Captured once so every row in the batch gets the same modified timestamp.
                DateTime currTime = DateTime.Now;
                for (int i = 0; i < dividendHistory.Count; i++)
                {
                    DividendHistoryItem currDivItem = dividendHistory[i];

                    StringBuilder sb = new StringBuilder();
                    sb.Append("insert into dividendhistory(symbol,dividend_type,cash_amount,div_ex_date,declaration_date,record_date,payment_date,modified)values(");
                    sb.Append("@symbol").Append(",");
                    sb.Append("@dividendType").Append(",");
                    // The cash amount goes into the SQL text formatted with the invariant culture;
                    // only symbol and dividend type are passed as parameters.
                    if (currDivItem.CashAmount == null) sb.Append("null").Append(","); else sb.Append(currDivItem.CashAmount.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",");
                    // DivExDate has no null branch and is always written, since it is half of the
                    // key that the delete step matches on.
                    sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivItem.DivExDate))).Append(",");
                    if (currDivItem.DeclarationDate == null) sb.Append("null").Append(","); else sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivItem.DeclarationDate.Value))).Append(",");
                    if (currDivItem.RecordDate == null) sb.Append("null").Append(","); else sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivItem.RecordDate.Value))).Append(",");
                    if (currDivItem.PaymentDate == null) sb.Append("null").Append(","); else sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivItem.PaymentDate.Value))).Append(",");
                    sb.Append(SqlUtils.AddQuotes(SqlUtils.ToSqlDateTime(currTime, false)));
                    sb.Append(")");
                    sqlQuery = sb.ToString();
                    // Each command is attached to the transaction. A command on a connection with
                    // an open transaction has to be enlisted in it in order to run.
                    MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@symbol", (object)currDivItem.Symbol ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@dividendType", (object)currDivItem.DividendType ?? DBNull.Value);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
                // An exception skips this commit. Disposing the uncommitted transaction in the
                // finally block then rolls back the deletes and inserts together.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                // sqlQuery holds the last statement built, which points to the item that failed.
                // The text shows only the placeholders for the parameters, not their values.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was.." + sqlQuery);
                return false;
            }
            finally
            {

                // The transaction is disposed before the connection is closed, so an uncommitted
                // batch is rolled back on the still-open connection.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }


        /// <summary>
        /// Runs only inside the caller's connection and transaction. Any exception is logged and
        /// rethrown, so the caller's transaction is not committed.
        /// </summary>
        public static void DeleteDividendHistory(DividendHistory dividendHistory, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            string sqlQuery = null;
            try
            {
                // Issues one delete per item, keyed on symbol and formatted ex-date. An empty
                // history issues nothing, and a null one throws and is rethrown.
                for (int i = 0; i < dividendHistory.Count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    DividendHistoryItem currDivItem = dividendHistory[i];
                    sb.Append("delete from dividendhistory where ");
                    sb.Append("symbol=").Append("@symbol");
                    sb.Append(" and div_ex_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(currDivItem.DivExDate)));
                    sqlQuery = sb.ToString();
                    MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                    // A null symbol is bound as DBNull, so the symbol=NULL condition deletes
                    // nothing for that item.
                    sqlCommand.Parameters.AddWithValue("@symbol", (object)currDivItem.Symbol ?? DBNull.Value);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
            }
            catch (Exception exc)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exc);
                throw;
            }
            finally
            {

            }
        }
    }
}
