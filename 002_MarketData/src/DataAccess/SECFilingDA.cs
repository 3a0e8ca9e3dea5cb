/*
 * Reads and writes rows of the secfilings table in the "market_data" MySQL source through static
 * methods, and the private constructor means no instance is ever created. Each public method gets
 * its own connection from SqlUtils.CreateMySqlConnection, runs one parameterized statement, and
 * releases the command, connection and reader in a finally block. Failures are logged to MDTrace
 * at DEBUG level and never rethrown: list readers return null, the existence check and the writers
 * return false, and GetSEC13Info returns its partly filled object. The two batch writers reduce
 * the batch with Distinct, open one transaction, and for each filing call HaveSECFiling, then
 * DeleteSECFiling where replacing, then the private InsertSECFiling, committing only when every
 * filing succeeds. A filing is identified by symbol, filing date, accession number and sequence,
 * and its form text is stored compressed with Utility.Compress and restored with
 * Utility.Decompress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using MarketData.MarketDataModel;
using MySql.Data.MySqlClient;
using MarketData.Utils;
using MDTrace = MarketData.Utils.MarketDataTrace;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Data access for the SEC DB in MySQL.
    /// </summary>
    public class SECFilingDA
    {
        /// <summary>
        /// Default and only constructor
        /// </summary>
        private SECFilingDA() { }

        /// <summary>
        /// Get a list of distinct Symbols for the filings.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDistinctFilingSymbols()
        {
            // The list is created before the try, but the catch returns null instead. Callers can
            // therefore tell a failed query (null) from a table with no filings (an empty list).
            List<string> distinctFilingSymbols = new List<string>();
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sql = null;

            try
            {
                // The data source is looked up by the name "market_data" on every call, so each
                // method works on a fresh connection that it closes itself.
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder strBuilder = new StringBuilder();

                // distinct(symbol) collapses repeated symbols across all filings and sorts them
                // ascending, so rows for MSFT, AAPL, MSFT come back as AAPL, MSFT.
                strBuilder.Append("select distinct(symbol) from secfilings order by symbol asc");
                sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlDataReader = mySqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    distinctFilingSymbols.Add(mySqlDataReader.GetString(0));
                }

                return distinctFilingSymbols;
            }

            catch (Exception e)
            {
                // Exceptions from connecting, executing or reading all end here; they are logged
                // and turned into a null result.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }

            finally
            {
                // The finally block runs after both the normal return and the catch return, so
                // cleanup happens on every path. The null checks cover a failure that happened
                // before a given object was created.
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// Get a list of distinct filing dates for a Symbol
        /// </summary>
        /// <param name="symbol">ticker</param>
        /// <returns>List<DateTime> </returns>
        public static List<DateTime> GetDistinctFilingDatesForSymbol(string symbol)
        {
            // As in GetDistinctFilingSymbols, null signals a failure and an empty list means the
            // symbol has no filings.
            List<DateTime> distinctFilingDates = new List<DateTime>();
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sql = null;

            try
            {
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder strBuilder = new StringBuilder();

                // "order by 1" refers to the first selected column, filing_date, so the newest
                // date comes first. A symbol with three filings on one day contributes that date
                // once.
                strBuilder.Append("select distinct(filing_date) from secfilings where symbol=?symbol");
                strBuilder.Append(" order by 1 desc");
                sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("?symbol", symbol);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlDataReader = mySqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    distinctFilingDates.Add(mySqlDataReader.GetDateTime(0));
                }

                return distinctFilingDates;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }

            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// Retrieve the latest 13D or 13G report date within the last 180 days.
        /// </summary>
        /// <returns>SEC13Info</returns>
        public static SEC13Info GetSEC13Info(string symbol)
        {
            // SEC13Info is built before the try and its Symbol is set inside it, so every return
            // path, including the catch, hands back an object rather than null.
            MySqlConnection mySqlConnection = null;
            MySqlDataReader dataReader = null;
            MySqlCommand mySqlCommand = null;
            string sql = null;
            SEC13Info sec13Info = new SEC13Info();

            try
            {
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder strBuilder = new StringBuilder();
                sec13Info.Symbol = symbol;

                // The like patterns match any form name that contains the text 13D or 13G
                // anywhere, and count(*) counts only those matching rows for this symbol.
                strBuilder.Append("\tselect symbol,max(filing_date),count(*) from secfilings where symbol=?symbol and (form like '%13D%' or form like '%13G%')");
                // Grouping by symbol under the symbol filter yields at most one row. The having
                // test keeps that row only when the newest matching filing is under 180 days
                // before the server's current date: 179 days ago gives a row, 180 days ago gives
                // none.
                strBuilder.Append(" group by symbol having datediff(curdate(),max(filing_date))<180");

                sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("?symbol", symbol);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                dataReader = mySqlCommand.ExecuteReader();

                // At most one row can come back, so a single Read is enough; its columns are 0
                // symbol, 1 max(filing_date), 2 count(*).
                if (dataReader.Read())
                {
                    sec13Info.SEC13 = true;
                    sec13Info.MostRecentFilingDate = dataReader.GetDateTime(1);
                    // The count covers all matching 13D/13G rows for the symbol, old ones
                    // included. The 180-day test applies only to the newest date, so, for example,
                    // one filing from last month plus four from years ago gives 5.
                    sec13Info.Filings =  dataReader.GetInt32(2);
                }
                else
                {
                    // No row means there is no matching form, or the newest one is 180 days old or
                    // more. The object then carries only Symbol, with its other fields as the
                    // SEC13Info constructor left them.
                    return sec13Info; 
                }
            }

            catch (Exception e)
            {
                // A failure also returns the object with at most Symbol set, so the result alone
                // does not distinguish an error from having no recent filing.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return sec13Info;
            }

            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (dataReader != null)
                {
                    dataReader.Close();
                    dataReader = null;
                }
            }

            // Reached only after a row was read; the finally block has already released the
            // connection by this point.
            return sec13Info;
        }

        /// <summary>
        /// See if we already have the SECFiling in the database.
        /// </summary>
        /// <param name="secFiling">SECFiling</param>
        /// <returns></returns>
        public static bool HaveSECFiling(SECFiling secFiling)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sql = null;

            try
            {
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder strBuilder = new StringBuilder();

                // These four equality tests form the key used across this class to identify one
                // filing: symbol, filing date, accession number and sequence.
                strBuilder.Append("select count(*) from secfilings ");
                strBuilder.Append("where symbol=?symbol ");
                strBuilder.Append("and filing_date=?filing_date ");
                strBuilder.Append("and sec_accession_number=?sec_accession_number ");
                strBuilder.Append("and sequence=?sequence ");

                sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("?symbol", secFiling.Symbol);
                // The date is sent as the string produced by Utility.DateTimeToStringYYYYHMMHDD,
                // the same conversion DeleteSECFiling, InsertSECFiling and the dated GetSECFilings
                // use. This keeps the key comparison consistent across the class.
                mySqlCommand.Parameters.AddWithValue("?filing_date", Utility.DateTimeToStringYYYYHMMHDD(secFiling.FilingDate));
                mySqlCommand.Parameters.AddWithValue("?sec_accession_number", secFiling.SECAccessionNumber);
                mySqlCommand.Parameters.AddWithValue("?sequence", secFiling.Sequence);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlDataReader = mySqlCommand.ExecuteReader();

                // count(*) with no group by returns one row, so this branch acts only as a guard.
                if (!mySqlDataReader.Read())
                    return false;

                int count = mySqlDataReader.GetInt32(0);
                // Any count of one or more means the filing is present; two duplicate rows also
                // give true.
                return count > 0 ? true : false;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // A failed lookup reports false, the same as "not present", so the batch writers
                // go on to attempt an insert for that filing.
                return false;
            }

            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// Delete a secFiling from the database.
        /// </summary>
        /// <param name="secFiling"></param>
        /// <param name="sqlTransaction"></param>
        /// <returns></returns>
        public static bool DeleteSECFiling(SECFiling secFiling, MySqlTransaction sqlTransaction)
        {
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            MySqlCommand mySqlCommand = null;
            string sql = null;

            try
            {
                // A connection is created here even when a transaction is passed in. In that case
                // it is only closed in the finally block and never used by the command.
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder strBuilder = new StringBuilder();

                strBuilder.Append("delete from secfilings ");
                strBuilder.Append("where symbol=?symbol ");
                strBuilder.Append("and filing_date=?filing_date ");
                strBuilder.Append("and sec_accession_number=?sec_accession_number ");
                strBuilder.Append("and sequence=?sequence");

                sql = strBuilder.ToString();
                // With a transaction, the delete runs on the transaction's connection and takes
                // part in it. With null, it runs on the new connection outside any transaction.
                mySqlCommand = new MySqlCommand(sql, sqlTransaction != null ? sqlTransaction.Connection : mySqlConnection, sqlTransaction);
                mySqlCommand.Parameters.AddWithValue("?symbol", secFiling.Symbol);
                mySqlCommand.Parameters.AddWithValue("?filing_date", Utility.DateTimeToStringYYYYHMMHDD(secFiling.FilingDate));
                mySqlCommand.Parameters.AddWithValue("?sec_accession_number", secFiling.SECAccessionNumber);
                mySqlCommand.Parameters.AddWithValue("?sequence", secFiling.Sequence);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                // The affected-row count is ignored, so deleting a filing that is not in the table
                // still returns true.
                mySqlCommand.ExecuteNonQuery();
                return true;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // A false result here makes InsertOrUpdateSECFilings return before it reaches
                // Commit.
                return false;
            }

            finally
            {
                if (mySqlCommand != null)
                    mySqlCommand.Dispose();

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// For each element in SECFilings,
        /// first check to see if the element being processed already exists 
        /// in the database. If it does, then do a delete,followed by an insert.
        /// </summary>
        /// <param name="secFilings"></param>
        /// <returns>bool</returns>
        public static bool InsertOrUpdateSECFilings(SECFilings secFilings) 
        {
            MySqlTransaction sqlTransaction = null;
            MySqlConnection mySqlConnection = null;

            try
            {
                // Distinct's result replaces the argument, so duplicates within the batch, as
                // Distinct defines them, are dropped before any database work begins.
                secFilings = secFilings.Distinct();

                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // All deletes of this call share this ReadCommitted transaction, and Commit is
                // reached only at the end.
                sqlTransaction = mySqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                for (int i = 0; i < secFilings.Count; i++)
                {
                    SECFiling secFiling = secFilings[i];

                    // HaveSECFiling opens its own connection outside this transaction, so it sees
                    // only committed rows. A delete is attempted only for a filing it reports as
                    // present, and a failed delete ends the batch without committing.
                    if (HaveSECFiling(secFiling) && !DeleteSECFiling(secFiling, sqlTransaction))
                        return false;

                    // A false return from InsertSECFiling ends the batch uncommitted, so it rolls
                    // back when the transaction is disposed.
                    if (!InsertSECFiling(secFiling, mySqlConnection, sqlTransaction))
                        return false;
                }

                // Commit runs only after every filing has passed. An empty batch skips the loop,
                // commits nothing and returns true.
                sqlTransaction.Commit();
                return true;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // Any exception, including one from Distinct or BeginTransaction, ends here with
                // false and without a commit.
                return false;
            }

            finally
            {
                // The transaction is disposed before its connection is closed, and this happens on
                // the success path as well as on early returns.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                    sqlTransaction = null;
                }

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }
            }
        }


        /// <summary>
        /// For each element in SECFilings,
        /// first check to see if the element being processed already exists 
        /// in the database. If it does, then skip it, otherwise insert it.
        /// </summary>
        /// <param name="secFilings"></param>
        /// <returns>bool</returns>
        public static bool InsertSECFilings(SECFilings secFilings)
        {
            MySqlTransaction sqlTransaction = null;
            MySqlConnection mySqlConnection = null;

            try
            {
                // The same Distinct step as in InsertOrUpdateSECFilings runs before the connection
                // is opened.
                secFilings = secFilings.Distinct();

                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = mySqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                for (int i = 0; i < secFilings.Count; i++)
                {
                    SECFiling secFiling = secFilings[i];

                    // Existing filings are left untouched, unlike InsertOrUpdateSECFilings, which
                    // replaces them. For example, a batch of five where two already exist attempts
                    // three inserts.
                    if (HaveSECFiling(secFiling))
                    { 
                        continue;
                    }

                    // The first failed insert returns false before Commit is reached, and the
                    // remaining filings are not attempted.
                    if (!InsertSECFiling(secFiling, mySqlConnection, sqlTransaction))
                        return false;
                }

                // Commit is reached only when every filing was either skipped or inserted.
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
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                    sqlTransaction = null;
                }

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }
            }
        }

        /// <summary>
        /// Insert the SECFiling into the Database.
        /// </summary>
        /// <param name="secFiling"></param>
        /// <returns></returns> 
        private static bool InsertSECFiling(SECFiling secFiling, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // The connection belongs to the caller and is not closed here; only the command this
            // method creates is disposed.
            MySqlCommand mySqlCommand = null;

            try
            {
                StringBuilder strBuilder = new StringBuilder();
                mySqlCommand = new MySqlCommand();

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlCommand.Connection = sqlConnection;

                // The placeholders are bound by name, so the order in which parameters are added
                // below does not need to match the column list. For example, ?sequence is added
                // last but fills the second column.
                strBuilder.Append("insert into secfilings(sec_accession_number,sequence,symbol,filing_date,form,form_text,description,sec_filing_url)");
                strBuilder.Append(" values(?sec_accession_number,?sequence,?symbol,?filing_date,?form,?form_text,?description,?secFilingUrl);");

                // The declared sizes are 50 for the accession number, 15 for the symbol, 25 for
                // the form, 128 for the description and 255 for the URL.
                MySqlParameter param_sec_accession_number = new MySqlParameter("?sec_accession_number", MySqlDbType.VarChar, 50);
                MySqlParameter param_sequence = new MySqlParameter("?sequence", MySqlDbType.Int32);
                MySqlParameter param_symbol = new MySqlParameter("?symbol", MySqlDbType.VarChar, 15);
                MySqlParameter param_filing_date = new MySqlParameter("?filing_date", MySqlDbType.DateTime);
                MySqlParameter param_form = new MySqlParameter("?form", MySqlDbType.VarChar, 25);
                // Reading secFiling.FormText.Length here means a null FormText throws, which the
                // catch turns into false.
                MySqlParameter param_form_text = new MySqlParameter("?form_text", MySqlDbType.Blob, secFiling.FormText.Length);
                MySqlParameter param_description = new MySqlParameter("?description", MySqlDbType.VarChar, 128);
                MySqlParameter param_secFilingUrl = new MySqlParameter("?secFilingUrl", MySqlDbType.VarChar, 255);

                param_sec_accession_number.Value = secFiling.SECAccessionNumber;
                param_sequence.Value = secFiling.Sequence;
                param_symbol.Value = secFiling.Symbol;
                // The date uses the same string conversion as HaveSECFiling and DeleteSECFiling,
                // so later lookups by this key match the stored row.
                param_filing_date.Value = Utility.DateTimeToStringYYYYHMMHDD(secFiling.FilingDate);
                param_form.Value = secFiling.Form;
                // The form text is stored compressed; GetSECFilings reverses this with
                // Utility.Decompress.
                param_form_text.Value = Utility.Compress(secFiling.FormText);
                param_description.Value = secFiling.Description;
                param_secFilingUrl.Value = secFiling.SecFilingUrl;

                mySqlCommand.Parameters.Add(param_sec_accession_number);
                mySqlCommand.Parameters.Add(param_symbol);
                mySqlCommand.Parameters.Add(param_filing_date);
                mySqlCommand.Parameters.Add(param_form);
                mySqlCommand.Parameters.Add(param_form_text);
                mySqlCommand.Parameters.Add(param_description);
                mySqlCommand.Parameters.Add(param_secFilingUrl);
                mySqlCommand.Parameters.Add(param_sequence);
                mySqlCommand.CommandText = strBuilder.ToString();
                mySqlCommand.ExecuteNonQuery();
                return true;
            }

            catch (Exception e)
            {
                // A false result makes both batch methods return before Commit.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }

            finally
            {
                if (mySqlCommand != null)
                {
                    mySqlCommand.Dispose();
                    mySqlCommand = null;
                }
            }
        }

        /// <summary>
        /// Get all the SEC Filings for a Symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public static SECFilings GetSECFilings(string symbol)
        {
            MySqlCommand mySqlCommand = null;
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            // A symbol with no rows yields this empty collection, while a failure returns null
            // instead.
            SECFilings secFilings = new SECFilings();

            try
            {
                StringBuilder strBuilder = new StringBuilder();
                mySqlCommand = null;
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The select order fixes the reader indices below: 0 symbol, 1 filing_date, 2
                // form, 3 length(form_text), 4 form_text, 5 description, 6 sec_filing_url, 7
                // sequence, 8 sec_accession_number. length(form_text) gives the stored byte count,
                // so the buffer can be sized before the blob is read.
                strBuilder.Append("select symbol,filing_date,form,length(form_text),form_text,description,sec_filing_url,sequence,sec_accession_number from secfilings ");
                strBuilder.Append("where symbol=?symbol order by filing_date desc");

                string sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("?symbol", symbol);

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlDataReader = mySqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    SECFiling secFiling = new SECFiling();
                    secFiling.Symbol = mySqlDataReader.GetString(0);
                    secFiling.FilingDate = mySqlDataReader.GetDateTime(1);
                    secFiling.Form = mySqlDataReader.GetString(2);

                    // For example, a stored blob of 2048 bytes gives a length of 2048, and
                    // GetBytes copies all 2048 bytes from offset 0 into the new buffer.
                    int length = mySqlDataReader.GetInt32(3);
                    byte[] formTextByteArray = new byte[length];
                    mySqlDataReader.GetBytes(4, 0, formTextByteArray, 0, length);

                    // Decompress reverses the Compress step applied in InsertSECFiling, turning
                    // the stored bytes back into the form text.
                    secFiling.FormText = Utility.Decompress(formTextByteArray) ;
                    // GetString throws on a NULL column, which ends the whole read in the catch
                    // with null rather than skipping that row.
                    secFiling.Description = mySqlDataReader.GetString(5);
                    secFiling.SecFilingUrl = mySqlDataReader.GetString(6);
                    secFiling.Sequence = mySqlDataReader.GetInt32(7);
                    secFiling.SECAccessionNumber = mySqlDataReader.GetString(8);
                    secFilings.Add(secFiling);
                }

                return secFilings;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // A failure while reading any row discards the rows read so far and returns null.
                return null;
            }

            finally
            {

                // The connection, command and reader are released on every path, including the
                // null return from the catch.
                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlCommand != null)
                {
                    mySqlCommand.Dispose();
                    mySqlCommand = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

        /// <summary>
        /// Get all the SEC Filings for a Symbol on a particular date
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="filingDate"></param>
        /// <returns></returns>
        public static SECFilings GetSECFilings(string symbol, System.DateTime filingDate)
        {
            MySqlCommand mySqlCommand = null;
            MySqlConnection mySqlConnection = null;
            MySqlDataReader mySqlDataReader = null;
            // The same rule applies as in the symbol-only overload: an empty collection means no
            // rows, and null means a failure.
            SECFilings secFilings = new SECFilings();

            try
            {
                StringBuilder strBuilder = new StringBuilder();
                mySqlCommand = null;
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                strBuilder.Append("select symbol,filing_date,form,length(form_text),form_text,description,sec_filing_url,sequence,sec_accession_number from secfilings ");
                // Filtering on a single day means all returned rows share filing_date, so the
                // order by does not fix their order among themselves.
                strBuilder.Append("where symbol=?symbol");
                strBuilder.Append(" and filing_date=?filing_date");
                strBuilder.Append(" order by filing_date desc");

                string sql = strBuilder.ToString();
                mySqlCommand = new MySqlCommand(sql, mySqlConnection);
                mySqlCommand.Parameters.AddWithValue("?symbol", symbol);
                // The date goes through the same conversion used on insert, so it matches rows
                // stored for that day.
                mySqlCommand.Parameters.AddWithValue("?filing_date", Utility.DateTimeToStringYYYYHMMHDD(filingDate));

                mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                mySqlDataReader = mySqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    SECFiling secFiling = new SECFiling();
                    secFiling.Symbol = mySqlDataReader.GetString(0);
                    secFiling.FilingDate = mySqlDataReader.GetDateTime(1);
                    secFiling.Form = mySqlDataReader.GetString(2);

                    // The blob is read in the same way as in the symbol-only overload, with its
                    // size taken from column 3 and its bytes from column 4.
                    int length = mySqlDataReader.GetInt32(3);
                    byte[] formTextByteArray = new byte[length];
                    mySqlDataReader.GetBytes(4, 0, formTextByteArray, 0, length);

                    secFiling.FormText = Utility.Decompress(formTextByteArray);
                    secFiling.Description = mySqlDataReader.GetString(5);
                    secFiling.SecFilingUrl = mySqlDataReader.GetString(6);
                    secFiling.Sequence = mySqlDataReader.GetInt32(7);
                    secFiling.SECAccessionNumber = mySqlDataReader.GetString(8);
                    secFilings.Add(secFiling);
                }

                return secFilings;
            }

            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // Logging and the null result follow the same rule as the other readers.
                return null;
            }

            finally
            {

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection = null;
                }

                if (mySqlCommand != null)
                {
                    mySqlCommand.Dispose();
                    mySqlCommand = null;
                }

                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
            }
        }

    }
}
