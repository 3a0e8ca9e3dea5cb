/*
 * Reads and writes stock split records in the market_data database's splits table, where one row
 * is keyed by symbol and effective date. Each public method opens its own connection through
 * SqlUtils, and the write methods wrap their statements in a read-committed transaction.
 * InsertSplits and UpdateSplit call ContainsSplit first, and it runs on a separate connection of
 * its own. The three read methods build each Split from the same eight columns in the same order.
 * Read methods return null when the database call throws, and write methods return false.
 */
using System;
using MySql.Data.MySqlClient;
using System.Text;
using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Database access object for splits
    /// </summary>
    public class SplitsDA
    {
        /// <summary>
        /// Private so the class cannot be instantiated; every member is static and gets its
        /// connection per call.
        /// </summary>
        private SplitsDA()
        {
        }

        /// <summary>
        /// Inserts a split into the splits
        /// table in the database
        /// </summary>
        /// <param name="split">the split to insert</param>
        /// <returns>always true</returns>
        public static bool InsertSplit(Split split)
        {
            // Wraps the single split in a one-item collection so the batch insert's duplicate
            // check and epoch-date handling apply to it as well.
            Splits splits = new Splits();
            splits.Add(split);
            // The bool returned by InsertSplits is discarded, so a failed or skipped insert still
            // leads this method to report true.
            InsertSplits(splits);

            return (true);
        }

        /// <summary>
        /// Checks if the database contains the specified database split
        /// </summary>
        /// <param name="split">the searched for split</param>
        /// <returns>true if present, otherwise false</returns>
        public static bool ContainsSplit(Split split)
        {
            // Declared outside the try so the finally block can release whichever of these objects
            // was created before any failure.
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;
            int count = 0;

            try
            {
                StringBuilder queryBuilder = new StringBuilder();

                // Opens a fresh connection per call, so when a batch insert runs this check, it
                // cannot see rows written but not yet committed by that batch's transaction.
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                // A row matches on symbol plus effective date; the symbol is bound as a parameter,
                // while the date is formatted by SqlUtils.SqlDate and embedded inside quotes.
                queryBuilder.Append("select count(*) from splits where symbol=@symbol ");
                queryBuilder.Append("and effective_date='").Append(SqlUtils.SqlDate(split.EffectiveDate,false)).Append("' ");
                sqlQuery = queryBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", split.Symbol);
                
                sqlReader = sqlCommand.ExecuteReader();

                // count(*) yields a single row; count stays 0 if no row is read or the value is
                // DBNull, which makes the method answer false.
                if (sqlReader.Read())
                {
                    if (!sqlReader.IsDBNull(0))
                        count = sqlReader.GetInt32(0);
                }
                sqlCommand.Dispose();
                // Any non-zero count means present, e.g. a count of 1 or 2 both give true.
                return (count != 0 ? true : false);
            }
            catch (Exception e)
            {
                // A failed query is logged and reported as "not present", so a caller cannot tell
                // an error apart from a missing row.
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return(false);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Updates a split if present in the database on its symbol and effectivedate
        /// Used to update a split when a split has been applied.
        /// </summary>
        /// <param name="split">the value to update</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool UpdateSplit(Split split)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                // Only an existing row can be updated; a missing symbol and date pair returns
                // false before any connection or transaction is opened here.
                if (!ContainsSplit(split)) return(false);

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The update runs in its own read-committed transaction and is committed only
                // after the single statement succeeds.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder queryBuilder = new StringBuilder();
                DateTime now = DateTime.Now;

                // An applied split must carry both applied dates; if either is still the epoch
                // (unset) value the update is refused rather than writing a placeholder date.
                if (split.Applied && (Utility.IsEpoch(split.AppliedLeastRecent) || Utility.IsEpoch(split.AppliedMostRecent)))
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "Applied split requires AppliedRecent and AppliedMostRecent dates.");
                    return (false);
                }

                // Only marking a split as applied is supported; a split whose Applied flag is
                // false is never written back, so this method cannot reset the flag.
                if (!split.Applied) return (false);

                queryBuilder.Append("update splits set ");
                // StringBuilder renders the bool as True or False, which MySQL accepts as boolean
                // literals for the applied column.
                queryBuilder.Append("applied=").Append(split.Applied).Append(", ");
                queryBuilder.Append("applied_least_recent='").Append(SqlUtils.SqlDate(split.AppliedLeastRecent, false)).Append("'").Append(", ");
                queryBuilder.Append("applied_most_recent='").Append(SqlUtils.SqlDate(split.AppliedMostRecent, false)).Append("'").Append(", ");
                // The modified stamp is taken from the local clock at the moment of the call, not
                // from the split object.
                queryBuilder.Append("modified='").Append(SqlUtils.SqlDate(now,false)).Append("'").Append(" ");
                // The WHERE clause uses the same symbol and effective-date key that ContainsSplit
                // checked.
                queryBuilder.Append(" where symbol=@symbol").Append(" and ");
                queryBuilder.Append("effective_date='").Append(SqlUtils.SqlDate(split.EffectiveDate,false)).Append("'");

                sqlQuery = queryBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", split.Symbol);
                
                sqlCommand.ExecuteNonQuery();

                // Reached only if ExecuteNonQuery did not throw; on an exception the transaction
                // is disposed in the finally block without being committed.
                sqlTransaction.Commit();
                return(true);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // The query text is logged to help diagnose failures; it is null if the exception
                // came before the query was built.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");
                return (false);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Retrieves all splits in the database thats not adjusted with the splits
        /// </summary>
        /// <returns>a list of retrieved splits</returns>
        public static Splits GetUnappliedSplits()
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader sqlReader = null;
            string sqlQuery = null;


            // Created before the try so an empty collection, not null, is returned when the query
            // succeeds with no rows.
            Splits splits = new Splits();
            try
            {

            sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
            StringBuilder queryBuilder = new StringBuilder();

            // The sub-select on securitymaster limits the result to symbols listed there, and
            // applied=0 keeps only splits not yet marked as applied.
            queryBuilder.Append("select symbol,effective_date,ratio,applied,applied_least_recent,applied_most_recent,modified,created from splits where Symbol in");
            // Results are grouped by symbol with the newest effective date first, e.g. splits from
            // two different dates for one symbol come back later date first.
            queryBuilder.Append("(select symbol from securitymaster) and applied=0 order by symbol,effective_date desc");

            sqlQuery = queryBuilder.ToString();
            sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
            sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

            sqlReader = sqlCommand.ExecuteReader();


                while (sqlReader.Read())
                {
                    Split split = new Split();

                    split.Symbol = sqlReader.GetString(0);
                    split.EffectiveDate = sqlReader.GetDateTime(1);
                    split.StrRatio = sqlReader.GetString(2);
                    // The applied column is read as an integer and any non-zero value maps to
                    // true.
                    split.Applied = sqlReader.GetInt32(3) == 0 ? false : true;

                    // Columns 4 to 7 may be NULL; in that case the Split property keeps whatever
                    // default the Split type gives it.
                    if (!sqlReader.IsDBNull(4))
                        split.AppliedLeastRecent = sqlReader.GetDateTime(4);
                    if (!sqlReader.IsDBNull(5))
                        split.AppliedMostRecent = sqlReader.GetDateTime(5);

                    if (!sqlReader.IsDBNull(6))
                        split.Modified = sqlReader.GetDateTime(6);
                    if (!sqlReader.IsDBNull(7))
                        split.Created = sqlReader.GetDateTime(7);


                     splits.Add(split);
                }
                return(splits);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");
                // Returning null on failure means callers must check for null as well as for an
                // empty collection.
                return(null);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Retrieves all available splits for the provided symbol
        /// </summary>
        /// <param name="symbol">the symbol to retrieve splits for</param>
        /// <returns>a list of retrieved splits</returns>
        public static Splits GetSplits(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader sqlReader = null;
            string sqlQuery = null;

            Splits splits = new Splits();
            try
            {

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder queryBuilder = new StringBuilder();

                // Uses the same column list and order as the other readers, so the index-based
                // mapping below stays valid only while all three queries agree.
                queryBuilder.Append("select symbol,effective_date,ratio,applied,applied_least_recent,applied_most_recent,modified,created from splits ");
                queryBuilder.Append(" where symbol=@symbol");
                queryBuilder.Append(" order by symbol,effective_date desc");

                sqlQuery = queryBuilder.ToString(); 
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The symbol is bound as a parameter; an unknown symbol gives an empty collection,
                // not null.
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);

                sqlReader = sqlCommand.ExecuteReader();


                while (sqlReader.Read())
                {
                    Split split = new Split();

                    split.Symbol = sqlReader.GetString(0);
                    split.EffectiveDate = sqlReader.GetDateTime(1);
                    split.StrRatio = sqlReader.GetString(2);
                    // Same int-to-bool mapping as the other readers: zero is false and anything
                    // else is true.
                    split.Applied = sqlReader.GetInt32(3) == 0 ? false : true;

                    if (!sqlReader.IsDBNull(4))
                        split.AppliedLeastRecent = sqlReader.GetDateTime(4);
                    if (!sqlReader.IsDBNull(5))
                        split.AppliedMostRecent = sqlReader.GetDateTime(5);

                    if (!sqlReader.IsDBNull(6))
                        split.Modified = sqlReader.GetDateTime(6);
                    if (!sqlReader.IsDBNull(7))
                        split.Created = sqlReader.GetDateTime(7);


                    splits.Add(split);
                }
                return (splits);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");
                return (null);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Retrieves all available splits in the database
        /// </summary>
        /// <returns>a list of retrieved split</returns>
        public static Splits GetSplits()
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlDataReader sqlReader = null;
            string sqlQuery = null;

            Splits splits = new Splits();
            try
            {

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder queryBuilder = new StringBuilder();

                // No filter, so every row is loaded into memory at once; ordering matches the
                // per-symbol overload.
                queryBuilder.Append("select symbol,effective_date,ratio,applied,applied_least_recent,applied_most_recent,modified,created from splits");
                queryBuilder.Append(" order by symbol,effective_date desc");

                sqlQuery = queryBuilder.ToString();
                sqlCommand = new MySqlCommand(sqlQuery, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlReader = sqlCommand.ExecuteReader();


                while (sqlReader.Read())
                {
                    Split split = new Split();

                    split.Symbol = sqlReader.GetString(0);
                    split.EffectiveDate = sqlReader.GetDateTime(1);
                    split.StrRatio = sqlReader.GetString(2);
                    // The ratio column is read as text into StrRatio, the same property
                    // InsertSplits binds as @ratio.
                    split.Applied = sqlReader.GetInt32(3) == 0 ? false : true;

                    if (!sqlReader.IsDBNull(4))
                        split.AppliedLeastRecent = sqlReader.GetDateTime(4);
                    if (!sqlReader.IsDBNull(5))
                        split.AppliedMostRecent = sqlReader.GetDateTime(5);

                    if (!sqlReader.IsDBNull(6))
                        split.Modified = sqlReader.GetDateTime(6);
                    if (!sqlReader.IsDBNull(7))
                        split.Created = sqlReader.GetDateTime(7);


                    splits.Add(split);
                }
                return (splits);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");
                return (null);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Inserts one or more splits into the splits table in the database
        /// Checks for duplicates and skips them it they are present in the database
        /// </summary>
        /// <param name="splits">the splitss to insert</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool InsertSplits(Splits splits)
        {
            // One connection and one transaction are shared by every insert in the batch.
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlQuery = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder queryBuilder = new StringBuilder();
                // Taken once, so every row inserted by this call gets the same modified and
                // created timestamp.
                DateTime now = DateTime.Now;
                

                foreach (Split split in splits)
                {
                    // A new builder for each split, so text from a skipped or earlier split never
                    // carries into the next statement.
                    queryBuilder = new StringBuilder();

                    // Splits already stored under the same symbol and effective date are skipped
                    // silently; this check runs on ContainsSplit's own connection, outside this
                    // transaction.
                    if (ContainsSplit(split))
                    {
                        continue;
                    }

                    queryBuilder.Append("insert into splits (symbol,effective_date,ratio,applied,applied_least_recent,applied_most_recent,modified,created) ");
                    queryBuilder.Append("values(");
                    queryBuilder.Append("@symbol").Append(",");
                    queryBuilder.Append("'").Append(SqlUtils.SqlDate(split.EffectiveDate,false)).Append("'").Append(",");
                    queryBuilder.Append("@ratio").Append(",");
                    // The empty strings add nothing; this appends the bool as True or False.
                    queryBuilder.Append("").Append(split.Applied).Append("").Append(",");

                    // An applied split that lacks either applied date is logged and not inserted,
                    // and the loop moves on to the next split; the method can still return true.
                    if (split.Applied && (Utility.IsEpoch(split.AppliedLeastRecent) || Utility.IsEpoch(split.AppliedMostRecent)))
                    {
                        MDTrace.WriteLine(LogLevel.DEBUG, "Applied split requires LeastRecentDate and MostRecentDate to be set.");
                    }
                    else
                    {
                        // An epoch date means unset and is written as SQL null; any other date is
                        // formatted and quoted.
                        if (!Utility.IsEpoch(split.AppliedLeastRecent))
                            queryBuilder.Append("'").Append(SqlUtils.SqlDate(split.AppliedLeastRecent, false)).Append("'").Append(",");
                        else
                            queryBuilder.Append("null,");
                        if (!Utility.IsEpoch(split.AppliedMostRecent))
                            queryBuilder.Append("'").Append(SqlUtils.SqlDate(split.AppliedMostRecent, false)).Append("'").Append(",");
                        else
                            queryBuilder.Append("null,");
                        // modified and created both receive the batch timestamp taken before the
                        // loop.
                        queryBuilder.Append("'").Append(SqlUtils.SqlDate(now,false)).Append("'").Append(",");
                        queryBuilder.Append("'").Append(SqlUtils.SqlDate(now,false)).Append("'").Append("");
                        queryBuilder.Append(")");

                        sqlQuery = queryBuilder.ToString();

                        // Each statement is enlisted in the shared transaction so that nothing in
                        // the batch becomes visible until the Commit after the loop.
                        sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                        sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                        sqlCommand.Parameters.AddWithValue("@symbol", split.Symbol);
                        // Symbol and ratio are bound as parameters, while dates and the applied
                        // flag are written into the statement text.
                        sqlCommand.Parameters.AddWithValue("@ratio", split.StrRatio);

                        sqlCommand.ExecuteNonQuery();
                    }

                }

                // Commits every insert that ran; an exception before this point leaves the
                // transaction uncommitted when it is disposed in finally.
                sqlTransaction.Commit();
                return (true);
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // sqlQuery holds the last statement built, which is the one that failed if the
                // failure was in ExecuteNonQuery.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlQuery + "'");
                return (false);
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }


        /// <summary>
        /// Deletes one or more splits
        /// </summary>
        /// <param name="splits">the splits to delete</param>
        /// <returns>true if successful, otherwise false</returns>
        private static bool DeleteSplits(Splits splits, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            // The caller supplies and owns the connection and transaction, and commits them; each
            // split is deleted by its symbol and effective date.
            foreach (Split split in splits)
                DeleteSplit(split, sqlConnection, sqlTransaction);

            // Results from DeleteSplit are not checked, so true is returned even when an
            // individual delete fails.
            return (true);
        }

        /// <summary>
        /// Deletes a split in the database
        /// </summary>
        /// <param name="split">the splits to delete</param>
        /// <returns>true if successful, otherwise false</returns>
        private static bool DeleteSplit(Split split, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            StringBuilder queryBuilder = new StringBuilder();
            string sqlQuery = null;

            try
            {
                // Deletes by the same symbol and effective-date key used by ContainsSplit and
                // UpdateSplit; no matching row simply deletes nothing.
                queryBuilder.Append("delete from splits where ");
                queryBuilder.Append("symbol=@symbol");
                queryBuilder.Append(" and ");
                queryBuilder.Append("effective_date='").Append(SqlUtils.SqlDate(split.EffectiveDate,false)).Append("'");
                sqlQuery = queryBuilder.ToString();

                MySqlCommand sqlCommand = new MySqlCommand(sqlQuery, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", split.Symbol);
                
                // Runs inside the caller's transaction, so the delete stays pending until that
                // caller commits.
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();

                return (true);
            }
            catch (Exception e)
            {
                // A failure rolls back the caller's whole shared transaction, undoing earlier
                // deletes made under it, before logging and returning false.
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                if (sqlQuery != null) MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + sqlQuery);
                return (false);
            }
            finally
            {
            }
        }
    }


}
