/*
 * Reads and replaces price index rows in the PriceIndex table of the "market_data" data source
 * through static methods, since the private constructor stops instances being made from outside
 * the class. Each read opens its own connection and maps rows into strings or PriceIndex objects.
 * A read returns null instead of throwing when anything fails, so null means failure and an empty
 * result means no rows. Writing goes through InsertUpdatePriceIndices, which opens one connection
 * and transaction, deletes the rows matching each element's code and date with DeletePriceIndex,
 * then adds all elements in one batch with InsertPriceIndices. The two private helpers share that
 * one command and transaction and never commit it themselves.
 */
using System;
using System.Data.Common;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using MarketData.Utils;
using MarketData.MarketDataModel;
using System.Collections.Generic;

namespace MarketData.DataAccess
{
    public class ConsumerPriceIndexDA
    {
        #region construcotrs
        /// <summary>
        /// Private so the class is used only through its static methods.
        /// </summary>
        private ConsumerPriceIndexDA()
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns each distinct index code in upper case, sorted descending by the stored value,
        /// or null on any error.
        /// </summary>
        public static List< string> GetDistinctIndices()
        {


            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader mySqlDataReader = null;
            List<string> distinctCodes = new List<string>();

            try
            {
                sqlConnection=SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlCommand=sqlConnection.CreateCommand();
                StringBuilder queryString = new StringBuilder();

                queryString.Append("select distinct(index_code) from PriceIndex ");
                queryString.Append("ORDER BY 1 desc");

                sqlCommand.CommandText=queryString.ToString();
                mySqlDataReader=sqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    // GetString(0) runs without a DBNull check, so a NULL index_code throws and
                    // the whole call returns null through the catch.
                    distinctCodes.Add(mySqlDataReader.GetString(0).ToUpper());

                }

                // Resources are released here on success. The finally block still runs after this
                // return and closes the same objects again, and it is what releases them when an
                // exception skips these lines.
                mySqlDataReader.Close();
                mySqlDataReader.Dispose();
                sqlCommand.Dispose();
                sqlConnection.Close();
                sqlConnection.Dispose();
                return distinctCodes;
                


            }
            catch (System.Exception ex)
            {
                // The error is only logged at DEBUG level; callers see null and no exception.
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}",ex.ToString()));
                return null;
            }
            finally
            {
                if (mySqlDataReader!=null)
                {
                    mySqlDataReader.Close(); mySqlDataReader.Dispose();
                    
                }
                if (sqlCommand!=null)
                {
                    sqlCommand.Dispose();
                    
                }
                if (sqlConnection!=null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }


        /// <summary>
        /// Returns every row for one code as a PriceIndices collection, newest as_of first. An
        /// unknown code gives an empty collection and an error gives null.
        /// </summary>
        public static PriceIndices GetConsumerPriceIndex(string indexCode)
        {


            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader mySqlDataReader = null;
            PriceIndices priceIndices = new PriceIndices();

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlCommand = sqlConnection.CreateCommand();
                StringBuilder queryString = new StringBuilder();

                queryString.Append("select index_code, index_name, index_value, as_of, source from PriceIndex ");
                queryString.Append("where index_code=@indexCode ");
                queryString.Append("ORDER BY as_of desc");

                sqlCommand.CommandText = queryString.ToString();
                // The code is bound as a parameter, so its text is never spliced into the SQL
                // string.
                sqlCommand.Parameters.AddWithValue("@indexCode", indexCode);
                mySqlDataReader = sqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    PriceIndex priceIndex = new PriceIndex();

                    // Each column is read only when it is not NULL; a NULL leaves the property at
                    // whatever value a new PriceIndex holds.
                    if (!mySqlDataReader.IsDBNull(0))
                        priceIndex.Code = mySqlDataReader.GetString(0);

                    if (!mySqlDataReader.IsDBNull(1))
                        priceIndex.Name = mySqlDataReader.GetString(1);

                    if (!mySqlDataReader.IsDBNull(2))
                        priceIndex.Value = mySqlDataReader.GetDouble(2);

                    if (!mySqlDataReader.IsDBNull(3))
                        priceIndex.AsOf = mySqlDataReader.GetDateTime(3);

                    if (!mySqlDataReader.IsDBNull(4))
                        priceIndex.Source = mySqlDataReader.GetString(4);


                    priceIndices.Add(priceIndex);

                }

                mySqlDataReader.Close();
                mySqlDataReader.Dispose();
                sqlCommand.Dispose();
                sqlConnection.Close();
                sqlConnection.Dispose();
                return priceIndices;

            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return null;
            }
            finally
            {
                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close(); mySqlDataReader.Dispose();

                }
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();

                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as GetConsumerPriceIndex but for all codes at once. Rows of
        /// different codes come interleaved, because the order is by as_of alone.
        /// </summary>
        public static PriceIndices GetConsumerPriceIndices()
        {


            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader mySqlDataReader = null;
            PriceIndices priceIndices = new PriceIndices();

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlCommand = sqlConnection.CreateCommand();
                StringBuilder queryString = new StringBuilder();

                queryString.Append("select index_code, index_name, index_value, as_of, source from PriceIndex ");
                queryString.Append("ORDER BY as_of desc");

                sqlCommand.CommandText = queryString.ToString();
                mySqlDataReader = sqlCommand.ExecuteReader();

                while (mySqlDataReader.Read())
                {
                    PriceIndex priceIndex = new PriceIndex();

                    if (!mySqlDataReader.IsDBNull(0))
                        priceIndex.Code = mySqlDataReader.GetString(0);

                    if (!mySqlDataReader.IsDBNull(1))
                        priceIndex.Name = mySqlDataReader.GetString(1);

                    if (!mySqlDataReader.IsDBNull(2))
                        priceIndex.Value = mySqlDataReader.GetDouble(2);

                    if (!mySqlDataReader.IsDBNull(3))
                        priceIndex.AsOf = mySqlDataReader.GetDateTime(3);

                    if (!mySqlDataReader.IsDBNull(4))
                        priceIndex.Source = mySqlDataReader.GetString(4);


                    priceIndices.Add(priceIndex);

                }

                mySqlDataReader.Close();
                mySqlDataReader.Dispose();
                sqlCommand.Dispose();
                sqlConnection.Close();
                sqlConnection.Dispose();
                return priceIndices;

            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return null;
            }
            finally
            {
                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close(); mySqlDataReader.Dispose();

                }
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();

                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
        }


        /// <summary>
        /// Replaces stored rows with the given elements in one transaction: the rows with each
        /// element's code and as_of are deleted, then all elements are inserted. Returns true after
        /// commit, and false when the insert fails or any exception is thrown. An empty collection
        /// commits nothing and returns true; a null one throws inside the try and returns false.
        /// </summary>
        public static bool InsertUpdatePriceIndices(PriceIndices priceIndices)
        {


            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlTransaction sqlTransaction = null;

            try
            {
                sqlConnection= SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The single command created next carries this transaction and is shared by both
                // helpers, which set its text and parameters in turn.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted, "");   
                sqlCommand = sqlConnection.CreateCommand();
                sqlCommand.Transaction = sqlTransaction;

                foreach (PriceIndex priceIndex in priceIndices)
                {
                    // DeletePriceIndex logs and returns false on error, but its result is not read
                    // here, so the insert still runs. Two elements with the same code and date
                    // each issue the same delete, and both are then inserted.
                    DeletePriceIndex(priceIndex.Code, priceIndex.AsOf, sqlCommand, sqlTransaction);
                }

                // If the insert fails the transaction is rolled back, so the deletes are undone
                // and false is returned. An empty list has nothing to insert.
                if (priceIndices.Count > 0 && !InsertPriceIndices(priceIndices, sqlCommand, sqlTransaction))
                {
                    sqlTransaction.Rollback();
                    return false;
                }

                sqlTransaction.Commit();
                sqlTransaction.Dispose();
                sqlCommand.Dispose();
                sqlConnection.Close();
                sqlConnection.Dispose();

                // Clearing the references after a successful commit keeps the finally block from
                // closing and disposing them a second time.
                sqlConnection = null;
                sqlCommand = null;
                sqlTransaction = null;

                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return false;
            }
            finally
            {
                // References are still set here only when an exception or the rollback return
                // skipped the cleanup above; on those paths the transaction is disposed without a
                // commit.
                if (sqlConnection!=null)
                {
                    sqlConnection.Close(); sqlConnection.Dispose();
                    
                }
                if (sqlCommand!=null)
                {
                    sqlCommand.Dispose();
                    
                }
                if (sqlTransaction!=null)
                {
                    sqlTransaction.Dispose();
                }

            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Deletes all rows with the given code and as_of, using the caller's command, which must
        /// already carry the open transaction; the transaction argument itself is not used. Returns
        /// false after logging on error.
        /// </summary>
        private static bool DeletePriceIndex(string indexCode, DateTime asOf,
            MySqlCommand sqlCommand, MySqlTransaction sqlTransaction)
        {
            string queryString=null;
            try
            {
				StringBuilder sbqueryString = new StringBuilder();
				sbqueryString.Append("delete from PriceIndex ").Append(" where ");
				sbqueryString.Append("index_code=").Append("@indexCode").Append(" and ");
				// The code goes in as a parameter, while the date is written into the text by
				// SqlUtils.SqlDate.
				sbqueryString.Append("as_of= ").Append(SqlUtils.SqlDate(asOf, true));
				queryString = sbqueryString.ToString();

                sqlCommand.CommandText = queryString;
                // The command is reused for every element, so the previous call's parameter must
                // be cleared before @indexCode is added again.
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.AddWithValue("@indexCode", indexCode);
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}, query was {1}", ex.ToString(), queryString));
                return false;
            }
        }

        /// <summary>
        /// Builds one text of several insert statements, each ending with a semicolon, and runs it
        /// as a single command. For two elements the text is insert ...values(...);insert
        /// ...values(...);. An error at any statement returns false, and the caller then rolls back
        /// the transaction.
        /// </summary>
        private static bool InsertPriceIndices(PriceIndices priceIndices,
            MySqlCommand sqlCommand, MySqlTransaction sqlTransaction)
        {
            // Taken once before the loop, so every row of one batch gets the same modified time.
            DateTime modified=DateTime.Now;
            string queryString = null;
            try
            {
                StringBuilder sb = new StringBuilder();



                foreach (PriceIndex priceIndex in priceIndices)
                {
                    sb.Append("insert into PriceIndex(index_code,index_name,index_value,as_of,source,modified)values(");
                    sb.Append(SqlUtils.ToSqlString(priceIndex.Code)).Append(",");
                    sb.Append(SqlUtils.ToSqlString(priceIndex.Name)).Append(",");
                    // The value is appended with the invariant number format, so the decimal
                    // separator is always a point whatever the current culture.
                    sb.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", priceIndex.Value)).Append(",");
                    sb.Append(SqlUtils.SqlDate(priceIndex.AsOf, true)).Append(",");
                    sb.Append(SqlUtils.ToSqlString(priceIndex.Source)).Append(",");
                    sb.Append(SqlUtils.SqlDate(modified, true));
                    sb.Append(");");
                }


                queryString = sb.ToString();
                sqlCommand.CommandText = sb.ToString();
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (System.Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return false;
            }
        }

    }
        #endregion
}
