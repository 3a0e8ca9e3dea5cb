/*
 * Reads and writes insider-transaction rows in the "market_data" MySQL source through static
 * methods that each open their own connection and close it in a finally block. The read methods
 * map each row to a model object, turning NULL amounts and prices into double.NaN, and return null
 * on any exception instead of throwing. InsertInsiderTransactions first calls the private
 * DeleteInsiderTransactions on the same connection to remove rows matching the incoming batch,
 * then inserts the batch in a second transaction, skipping in-batch duplicates.
 * DeleteInsiderTransactionsYearsGreaterEqual separately removes a symbol's rows from a given
 * filing year onward.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using MarketData.Utils;
using MarketData.MarketDataModel;
using MySql.Data.MySqlClient;

namespace MarketData.DataAccess
{
    public class InsiderTransactionDA
    {
        /// <summary>
        /// The private constructor leaves the static methods as the only way to use the class.
        /// </summary>
        private InsiderTransactionDA()
        {
        }

        /// <summary>
        /// Returns one summary per distinct transaction_date for the symbol, newest date first,
        /// each holding the SQL sum of number_or_value_acquired_disposed on that date. For example,
        /// rows of 100 and -40 on one date and 25 on an earlier date give two summaries, 60 then
        /// 25. A null minDate means no lower date bound; no matching rows gives an empty
        /// collection, while any exception gives null.
        /// </summary>
        public static InsiderTransactionSummaries GetInsiderTransactionSummaries(String symbol, DateTime? minDate)
        {
            MySqlConnection connection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            InsiderTransactionSummaries insiderTransactionSummaries = new InsiderTransactionSummaries();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The query is built in pieces so that the minDate condition is added only when a
                // bound was passed; the parameter is then added under the same condition, so the
                // two must stay in step.
                sb.Append("select transaction_date,sum(number_or_value_acquired_disposed) from InsiderTransaction where ");
                sb.Append(" symbol=@symbol ");

                if(minDate != null)
                    sb.Append(" and transaction_date>=@minDate");

                // Rows whose amount is NULL are filtered out here.
                sb.Append(" and number_or_value_acquired_disposed is not null group by transaction_date order by transaction_date desc  ");
          
                query = sb.ToString();
                
                sqlCommand = new MySqlCommand(query, connection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                if(minDate != null)
                    sqlCommand.Parameters.AddWithValue("@minDate", Utility.DateTimeToStringYYYYHMMHDD(minDate.Value));
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                
                while (sqlReader.Read())
                {
                    InsiderTransactionSummary insiderTransactionSummary = new InsiderTransactionSummary();
                    insiderTransactionSummary.Symbol = symbol;
                    insiderTransactionSummary.TransactionDate = sqlReader.GetDateTime(0);
                    // The symbol is taken from the argument rather than from the row, since every
                    // row already matched it.
                    insiderTransactionSummary.NumberOfSharesAcquiredDisposed = sqlReader.GetDouble(1);
                     insiderTransactionSummaries.Add(insiderTransactionSummary);
                }

                return insiderTransactionSummaries;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetInsiderTransactionSummaries Exception: {0}", exception.ToString()));
                return null;
            }
            finally
            {
                // Cleanup runs on success, on exception and after the return value is chosen; each
                // object is checked for null because the exception may occur before it was
                // created.
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (sqlReader != null)
                    sqlReader.Close();

                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Returns every transaction, across all symbols, whose transaction_date equals the latest
        /// transaction_date that is not after the database server's current time. Future-dated rows
        /// are therefore ignored when choosing the date. If the table holds no such rows the
        /// subquery yields NULL, nothing matches, and an empty collection comes back; any exception
        /// returns null.
        /// </summary>
        public static InsiderTransactions GetLatestInsiderTransactions()
        {
            MySqlConnection connection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            InsiderTransactions insiderTransactions = new InsiderTransactions();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The column order in this select fixes the ordinals read below (0 for symbol
                // through 12 for modified), so a change here must be mirrored in the GetString and
                // GetDateTime calls.
                sb.Append("SELECT symbol,filing_date,transaction_date,insider_name,ownership_type,securities,nature_of_transaction,number_or_value_acquired_disposed,price,form,sec_accession_number,form_row_number,modified FROM insidertransaction WHERE TRANSACTION_DATE=");
                sb.Append("(SELECT MAX(TRANSACTION_DATE) FROM insidertransaction WHERE TRANSACTION_DATE<=NOW() LIMIT 1)");
              
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, connection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while (sqlReader.Read())
                {
                    InsiderTransaction insiderTransaction = new InsiderTransaction();
                    // These columns are read without a null check, so a NULL in any of them raises
                    // an exception and the whole method returns null.
                    insiderTransaction.Symbol = sqlReader.GetString(0);
                    insiderTransaction.FilingDate = sqlReader.GetDateTime(1);
                    insiderTransaction.TransactionDate = sqlReader.GetDateTime(2);
                    insiderTransaction.InsiderName = sqlReader.GetString(3);
                    insiderTransaction.OwnershipType = sqlReader.GetString(4);
                    insiderTransaction.Securities = sqlReader.GetString(5);
                    insiderTransaction.NatureOfTransaction = sqlReader.GetString(6);

                    // A NULL amount or price becomes double.NaN, the same marker
                    // InsertInsiderTransactions turns back into DBNull when writing.
                    if (!sqlReader.IsDBNull(7))
                        insiderTransaction.NumberOrValueAcquiredDisposed = sqlReader.GetDouble(7);
                    else
                        insiderTransaction.NumberOrValueAcquiredDisposed = double.NaN;

                    if (!sqlReader.IsDBNull(8))
                        insiderTransaction.Price = sqlReader.GetDouble(8);
                    else
                        insiderTransaction.Price = double.NaN;

                    insiderTransaction.Form = sqlReader.GetString(9);
                    insiderTransaction.SECAccessionNumber = sqlReader.GetString(10);
                    insiderTransaction.FormRowNumber = sqlReader.GetString(11);
                    insiderTransaction.Modified = sqlReader.GetDateTime(12);
                    insiderTransactions.Add(insiderTransaction);
                }

                return insiderTransactions;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetLatestInsiderTransactions Exception: {0}", exception.ToString()));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (sqlReader != null)
                    sqlReader.Close();

                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Returns all transactions for one symbol ordered by filing_date, newest first, using the
        /// same column layout and NULL-to-NaN mapping as GetLatestInsiderTransactions. No matches
        /// give an empty collection; any exception gives null.
        /// </summary>
        public static InsiderTransactions GetInsiderTransactions(String symbol)
        {
            MySqlConnection connection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            InsiderTransactions insiderTransactions = new InsiderTransactions();
            string query = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The symbol is bound as the @symbol parameter rather than written into the SQL
                // text.
                sb.Append("select symbol,filing_date,transaction_date,insider_name,ownership_type,securities,nature_of_transaction,number_or_value_acquired_disposed,price,form,sec_accession_number,form_row_number,modified from InsiderTransaction where symbol=");
                sb.Append("@symbol").Append(" order by filing_date desc");
              
                query = sb.ToString();
                sqlCommand = new MySqlCommand(query, connection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();

                while (sqlReader.Read())
                {
                    InsiderTransaction insiderTransaction = new InsiderTransaction();
                    insiderTransaction.Symbol = sqlReader.GetString(0);
                    insiderTransaction.FilingDate = sqlReader.GetDateTime(1);
                    insiderTransaction.TransactionDate = sqlReader.GetDateTime(2);
                    insiderTransaction.InsiderName = sqlReader.GetString(3);
                    insiderTransaction.OwnershipType = sqlReader.GetString(4);
                    insiderTransaction.Securities = sqlReader.GetString(5);
                    insiderTransaction.NatureOfTransaction = sqlReader.GetString(6);

                    // Ordinals 7 and 8 are the nullable numeric columns; other columns are
                    // expected to be non-null.
                    if(!sqlReader.IsDBNull(7))
                        insiderTransaction.NumberOrValueAcquiredDisposed = sqlReader.GetDouble(7);
                    else
                        insiderTransaction.NumberOrValueAcquiredDisposed = double.NaN;

                    if (!sqlReader.IsDBNull(8))
                        insiderTransaction.Price = sqlReader.GetDouble(8);
                    else
                        insiderTransaction.Price = double.NaN;

                    insiderTransaction.Form = sqlReader.GetString(9);
                    insiderTransaction.SECAccessionNumber = sqlReader.GetString(10);
                    insiderTransaction.FormRowNumber = sqlReader.GetString(11);
                    insiderTransaction.Modified= sqlReader.GetDateTime(12);
                    insiderTransactions.Add(insiderTransaction);
                }

                return insiderTransactions;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("GetInsiderTransactions Exception: {0}", exception.ToString()));
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (sqlReader != null)
                    sqlReader.Close();

                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Replaces stored rows with the given batch: rows matching each item's symbol, form,
        /// accession number and form row number are deleted first, then the batch is inserted.
        /// Returns false if the batch is null, if the delete step fails, or if any insert fails,
        /// and true otherwise, including for an empty batch. Duplicate items within the batch are
        /// logged and skipped rather than treated as errors.
        /// </summary>
        public static Boolean InsertInsiderTransactions(InsiderTransactions insiderTransactions)
        {
            MySqlConnection connection = null;
            MySqlTransaction sqlTransaction = null;
            // Tracks which form/accession/row keys have already been inserted in this call, so
            // only the first item with a given key is written.
            Dictionary<String, InsiderTransaction> encounterDictionary = new Dictionary<string, InsiderTransaction>();
            string query = null;
            // Captured once so every row inserted by this call gets the same modified timestamp.
            DateTime time = DateTime.Now;

            try
            {
                connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // The delete runs and commits in its own transaction on this connection before the
                // insert transaction begins, so a later insert failure does not restore the
                // deleted rows.
                if (!DeleteInsiderTransactions(insiderTransactions, connection))
                    return false;

                // Every insert below is attached to this transaction and nothing becomes permanent
                // until the Commit after the loop; an exception skips that Commit.
                sqlTransaction = connection.BeginTransaction(IsolationLevel.ReadCommitted, ""); 
                
                foreach(InsiderTransaction insiderTransaction in insiderTransactions)
                {
                    //(Form, SECAccessionNumber, FormRowNumber) should be unique
                    string key = insiderTransaction.Form + insiderTransaction.SECAccessionNumber + insiderTransaction.FormRowNumber;

                    // On a duplicate, both the rejected item and the one already inserted are
                    // logged in full and the loop moves on without writing anything.
                    if(encounterDictionary.ContainsKey(key))
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, "*********************************************************************************************************");
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Collection already contains a value for Form:{0} SECAccessionNumber:{1} FormRowNumber:{2}", insiderTransaction.Form, insiderTransaction.SECAccessionNumber, insiderTransaction.FormRowNumber));
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Item attempting to add: Symbol:{0} InsiderName:{1} OwnershipType:{2} Securities:{3} NatureOfTransaction:{4} NumberOrValueAcquiredDisposed:{5} Price:{6} FilingDate:{7} TransactionDate:{8}", insiderTransaction.Symbol, insiderTransaction.InsiderName, insiderTransaction.OwnershipType, insiderTransaction.Securities, insiderTransaction.NatureOfTransaction, insiderTransaction.NumberOrValueAcquiredDisposed, insiderTransaction.Price, Utility.DateTimeToStringMMHDDHYYYY(insiderTransaction.FilingDate), Utility.DateTimeToStringMMSDDSYYYY(insiderTransaction.TransactionDate)));
                        MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Item already in collection: Symbol:{0} InsiderName:{1} OwnershipType:{2} Securities:{3} NatureOfTransaction:{4} NumberOrValueAcquiredDisposed:{5} Price:{6} FilingDate:{7} TransactionDate:{8}", encounterDictionary[key].Symbol, encounterDictionary[key].InsiderName, encounterDictionary[key].OwnershipType, encounterDictionary[key].Securities, encounterDictionary[key].NatureOfTransaction, encounterDictionary[key].NumberOrValueAcquiredDisposed, encounterDictionary[key].Price, Utility.DateTimeToStringMMHDDHYYYY(encounterDictionary[key].FilingDate), Utility.DateTimeToStringMMSDDSYYYY(encounterDictionary[key].TransactionDate)));
                        MDTrace.WriteLine(LogLevel.DEBUG, "*********************************************************************************************************");
                    }
                    else
                    { 
                        StringBuilder sb = new StringBuilder();
                        // The column list and the parameter names below must match one to one;
                        // each parameter is bound with AddWithValue from the current item.
                        sb.Append("insert into InsiderTransaction (symbol,filing_date,transaction_date,insider_name,ownership_type,securities,nature_of_transaction,number_or_value_acquired_disposed,price,form,sec_accession_number,form_row_number,modified) ");
                        sb.Append("values(");
                        sb.Append("@symbol").Append(",");
                        sb.Append("@filing_date").Append(",");
                        sb.Append("@transaction_date").Append(",");
                        sb.Append("@insider_name").Append(",");
                        sb.Append("@ownership_type").Append(",");
                        sb.Append("@securities").Append(",");
                        sb.Append("@nature_of_transaction").Append(",");
                        sb.Append("@number_or_value_acquired_disposed").Append(",");
                        sb.Append("@price").Append(",");
                        sb.Append("@form").Append(",");
                        sb.Append("@sec_accession_number").Append(",");
                        sb.Append("@form_row_number").Append(",");
                        sb.Append("@modified");
                        sb.Append(")");
                        query = sb.ToString();
                        MySqlCommand sqlCommand = new MySqlCommand(query, connection, sqlTransaction);
                        sqlCommand.Parameters.AddWithValue("@symbol", insiderTransaction.Symbol);
                        // Both dates are written as strings from
                        // Utility.DateTimeToStringYYYYHMMHDD, which is the same formatter
                        // GetInsiderTransactionSummaries uses for its date bound.
                        sqlCommand.Parameters.AddWithValue("@filing_date", Utility.DateTimeToStringYYYYHMMHDD(insiderTransaction.FilingDate));
                        sqlCommand.Parameters.AddWithValue("@transaction_date", Utility.DateTimeToStringYYYYHMMHDD(insiderTransaction.TransactionDate));
                        sqlCommand.Parameters.AddWithValue("@insider_name", insiderTransaction.InsiderName);
                        sqlCommand.Parameters.AddWithValue("@ownership_type", insiderTransaction.OwnershipType);
                        sqlCommand.Parameters.AddWithValue("@securities", insiderTransaction.Securities);
                        sqlCommand.Parameters.AddWithValue("@nature_of_transaction", insiderTransaction.NatureOfTransaction);

                        // double.NaN is the in-memory marker for a missing amount or price and is
                        // written as SQL NULL, matching how the readers map NULL to NaN.
                        if(!double.IsNaN(insiderTransaction.NumberOrValueAcquiredDisposed))
                            sqlCommand.Parameters.AddWithValue("@number_or_value_acquired_disposed", insiderTransaction.NumberOrValueAcquiredDisposed);
                        else
                            sqlCommand.Parameters.AddWithValue("@number_or_value_acquired_disposed", DBNull.Value);

                        if (!double.IsNaN(insiderTransaction.Price))
                            sqlCommand.Parameters.AddWithValue("@price", insiderTransaction.Price);
                        else
                            sqlCommand.Parameters.AddWithValue("@price", DBNull.Value);

                        sqlCommand.Parameters.AddWithValue("@form", insiderTransaction.Form);
                        sqlCommand.Parameters.AddWithValue("@sec_accession_number", insiderTransaction.SECAccessionNumber);
                        sqlCommand.Parameters.AddWithValue("@form_row_number", insiderTransaction.FormRowNumber);
                        sqlCommand.Parameters.AddWithValue("@modified", SqlUtils.ToSqlDateTime(time, false));
                        sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                        sqlCommand.ExecuteNonQuery();
                        // The key is recorded only after ExecuteNonQuery returns, and since an
                        // exception there aborts the whole method, a recorded key always means the
                        // row was sent in this transaction.
                        encounterDictionary.Add(key, insiderTransaction);
                        sqlCommand.Dispose(); 
                    }
                }

                // Commit is reached only if every insert succeeded; an exception anywhere in the
                // loop jumps to the catch and the transaction is never committed.
                sqlTransaction.Commit();
                return true;
            }
            catch(Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("InsertInsiderTransactions Exception: {0}", exception.ToString()));
                // query holds the text of the last insert built, which may be null if the failure
                // happened before the first insert.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
                return false;
            }
            finally
            {
                // The connection is closed before the transaction object is disposed; both are
                // null-checked because either may never have been created.
                if (connection != null)
                    connection.Close();

                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Deletes, for each item in the batch, stored rows matching its symbol, form, accession
        /// number and form row number, all inside one transaction on the caller's connection. The
        /// connection is left open for the caller, who owns it. A null batch returns false without
        /// touching the database; an empty batch commits an empty transaction and returns true.
        /// </summary>
        private static Boolean DeleteInsiderTransactions(InsiderTransactions insiderTransactions, MySqlConnection sqlConnection )
        {
            StringBuilder sb = null;
            string query = null;
            MySqlTransaction sqlTransaction = null;

            try
            { 
                if(insiderTransactions == null)
                    return false;

                // The transaction is begun on the caller's connection, so it must be finished
                // here, by Commit or by Dispose in the finally, before the caller can start its
                // own transaction on that connection.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                foreach(InsiderTransaction insiderTransaction in insiderTransactions)
                { 
                    sb = new StringBuilder();
                    // Unlike the in-memory key used for inserts, this match also requires the
                    // symbol to be equal.
                    sb.Append("delete from InsiderTransaction where ");
                    sb.Append("symbol=@symbol").Append(" and ");
                    sb.Append("form=@form").Append(" and ");
                    sb.Append("sec_accession_number=@sec_accession_number").Append(" and ");
                    sb.Append("form_row_number=@form_row_number");

                    query = sb.ToString();
                    MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@symbol", insiderTransaction.Symbol);
                    sqlCommand.Parameters.AddWithValue("@form", insiderTransaction.Form);
                    sqlCommand.Parameters.AddWithValue("@sec_accession_number", insiderTransaction.SECAccessionNumber);
                    sqlCommand.Parameters.AddWithValue("@form_row_number", insiderTransaction.FormRowNumber);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                }

                // All deletes become permanent together; if any one throws, Commit is skipped and
                // the method returns false.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("DeleteInsiderTransactions Exception: {0}", exception.ToString()));
                // query is non-null only once at least one delete statement was built, so the log
                // line is skipped when the failure came earlier.
                if(query!=null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);
                return false;
            }
            finally
            {
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Deletes every row for the symbol whose filing_date falls in the year yearsGreaterEqual
        /// or later, inside one transaction on a new connection. A value of N removes rows with
        /// YEAR(filing_date) of N, N+1 and beyond while earlier years stay. A null symbol returns
        /// false before any connection is opened; success returns true even when no rows matched.
        /// </summary>
        public static Boolean DeleteInsiderTransactionsYearsGreaterEqual(String symbol, int yearsGreaterEqual)
        {
            MySqlConnection connection = null;
            StringBuilder sb = null;
            string query = null;
            MySqlTransaction sqlTransaction = null; 

            try
            {
                if (symbol == null)
                    return false;

                connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = connection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                sb = new StringBuilder();
                sb.Append("DELETE FROM InsiderTransaction WHERE symbol=");
                sb.Append("@symbol");
                // The year is appended directly into the SQL text; because it is an int, only
                // digits and a sign can reach the statement.
                sb.Append(" AND YEAR(filing_date)>=").Append(yearsGreaterEqual);
                query = sb.ToString();

                MySqlCommand sqlCommand = new MySqlCommand(query, connection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                // A single statement is committed here; an exception before this point leaves it
                // uncommitted and the method returns false.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {   
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("DeleteInsiderTransactionsYearsGreaterEqual Exception: {0}", exception.ToString()));

                if(query != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);

                return false;
            }
            finally
            {
                // The transaction is disposed before the connection is closed, the reverse of the
                // order used in InsertInsiderTransactions.
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                    
                if (connection != null)
                    connection.Close();
            }
        }
    }
}
