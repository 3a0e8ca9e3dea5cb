/*
 * Reads and writes the MySQL dictionary table, where each row pairs a word with a part of speech,
 * through the "market_data" data source. Each public method that talks to the database opens its
 * own connection, builds one SQL statement per element, and closes the connection in a finally
 * block. Failures are written to the debug trace and reported as false or null instead of being
 * thrown. Batch insert and update run inside one read-committed transaction and call
 * ContainsDictionaryElement, which uses a separate connection, before writing each element. The
 * single-element insert and update wrap their argument in a collection and pass it to the batch
 * methods.
 */
using MarketData.MarketDataModel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Text;
using MarketData.Utils;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Holds only static members, and each call gets its own connection from SqlUtils, so calls
    /// share no connection or transaction except where a caller hands one to the private delete
    /// helpers.
    /// </summary>
    public class DictionaryDA
    {
        /// <summary>
        /// The private constructor stops instances from being created; all access goes through the
        /// static methods.
        /// </summary>
        private DictionaryDA()
        {
        }

        /// <summary>
        /// Empties the whole dictionary table with one statement. Returns true when it ran, or
        /// false after logging the exception and the SQL text.
        /// </summary>
        public static bool TruncateDictionary()
        {
            MySqlConnection myConnection = null;
            MySqlTransaction myTransaction = null;
            MySqlCommand myCommand = null;
            string sSQL = null;
            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                myTransaction = myConnection.BeginTransaction
                 (System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb_Sql = new StringBuilder();

                // In MySQL, truncate commits on its own, so the Commit below does not make the
                // removal reversible.
                sb_Sql.Append("truncate table dictionary");

                sSQL = sb_Sql.ToString();

                myCommand = new MySqlCommand(sSQL,
                                        myConnection, myTransaction);

                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myCommand.ExecuteNonQuery();

                myTransaction.Commit();
                return true;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");
                return false;
            }
            finally
            {
                myCommand?.Dispose();
                myTransaction?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Gives a single element the same duplicate checks as a batch, so an element whose word
        /// and part of speech are already stored is skipped and true is still returned.
        /// </summary>
        public static bool InsertDictionaryElement(DictionaryElement dictionaryElement)
        {
            DictionaryCollection dictionaryCollection = new DictionaryCollection();
            dictionaryCollection.Add(dictionaryElement);
            // The result of the collection insert is returned to the caller.
            return InsertDictionaryCollection(dictionaryCollection);
        }

        /// <summary>
        /// Inserts each element that neither repeats an earlier element of the collection nor is
        /// already stored, all in one transaction committed after the loop. An empty collection
        /// commits nothing and returns true. Any exception ends the loop before Commit, logs the
        /// last statement built, and returns false, so the rows inserted earlier in this call are
        /// not committed.
        /// </summary>
        public static bool InsertDictionaryCollection(DictionaryCollection dictionaryCollection)
        {
            MySqlConnection myConnection = null;
            MySqlTransaction myTransaction = null;
            MySqlCommand myCommand = null;
            string sSQL = null;
            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                myTransaction = myConnection.BeginTransaction
                 (System.Data.IsolationLevel.ReadCommitted, "");

                StringBuilder sb_Sql = new StringBuilder();
                DateTime localTime = DateTime.Now;

                DateTime curUtcTime = localTime;
                // Keys pair the word with the part of speech, with null keyed as an empty string.
                // For ("buy","verb"), ("buy","verb"), ("buy",null), the second is skipped here,
                // while the third has the key ("buy", empty) and goes on to the database check.
                HashSet<Tuple<string, string>> insertedElements = new HashSet<Tuple<string, string>>();

                foreach (DictionaryElement dictionaryElement in dictionaryCollection)
                {
                    sb_Sql = new StringBuilder();

                    // The existence check runs on its own new connection outside this transaction,
                    // so it does not see rows inserted earlier in this same loop; elements already
                    // inserted in this loop are tracked locally and skipped.
                    if (!insertedElements.Add(Tuple.Create(dictionaryElement.Word, dictionaryElement.PartOfSpeech ?? "")) || ContainsDictionaryElement(dictionaryElement))
                    {
                        continue;
                    }

                    sb_Sql.Append("insert into dictionary (word,part_of_speech) ");

                    sb_Sql.Append("values(");

                    sb_Sql.Append(SqlUtils.ToSqlString(dictionaryElement.Word)).Append(",");
                    // The word is written into the SQL text through SqlUtils.ToSqlString, while
                    // the part of speech goes in as a parameter. A null part of speech is sent as
                    // an empty string, the same value used in the lookup key and in
                    // ContainsDictionaryElement.
                    sb_Sql.Append("@partOfSpeech");

                    sb_Sql.Append(")");

                    sSQL = sb_Sql.ToString();

                    // A new command is built for each element because each one carries its own SQL
                    // text and parameter value.
                    myCommand = new MySqlCommand(sSQL,
                                        myConnection, myTransaction);
                    myCommand.Parameters.AddWithValue("@partOfSpeech", dictionaryElement.PartOfSpeech ?? "");

                    myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    myCommand.ExecuteNonQuery();
                }

                // Commit is reached only when every element was either skipped or inserted without
                // error.
                myTransaction.Commit();
                return true;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");
                return false;
            }
            finally
            {
                myCommand?.Dispose();
                myTransaction?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Counts the rows whose word and part of speech both match the element, with a null part
        /// of speech matched as an empty string, and returns true for any count above zero; for
        /// example, a count of 2 gives true. It runs on its own connection outside any transaction.
        /// An exception is logged and returns false, which the insert and update loops treat as not
        /// present.
        /// </summary>
        public static bool ContainsDictionaryElement(DictionaryElement dictionaryElement)
        {
            MySqlConnection myConnection = null;
            MySqlDataReader myDataReader = null;
            MySqlCommand myCommand = null;
            string sSQL = null;
            int numDictionaries = 0;
            try
            {
                StringBuilder sb_Sql = new StringBuilder();
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));

                sb_Sql.Append("select count(*) from dictionary where word=").Append(SqlUtils.ToSqlString(dictionaryElement.Word));
                sb_Sql.Append(" and part_of_speech=@partOfSpeech");

                sSQL = sb_Sql.ToString();
                myCommand = new MySqlCommand(sSQL, myConnection);
                myCommand.Parameters.AddWithValue("@partOfSpeech", dictionaryElement.PartOfSpeech ?? "");
                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myDataReader = myCommand.ExecuteReader();

                if (myDataReader.Read())
                {
                    // The query yields one count row; a null in it leaves the count at zero and
                    // the result false.
                    if (!myDataReader.IsDBNull(0))
                        numDictionaries = myDataReader.GetInt32(0);
                }
                myCommand.Dispose();

                return numDictionaries == 0 ? false : true;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                return false;
            }
            finally
            {
                myCommand?.Dispose();
                myDataReader?.Close();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Wraps one element in a collection and returns the batch result, as
        /// InsertDictionaryElement does.
        /// </summary>
        public static bool UpdateDictionaryElement(DictionaryElement dictionaryElement)
        {
            DictionaryCollection dictionaryCollection = new DictionaryCollection();
            dictionaryCollection.Add(dictionaryElement);

            return UpdateDictionaryElements(dictionaryCollection);
        }

        /// <summary>
        /// Writes each element's part of speech onto a stored row of the same word, inside one
        /// transaction committed after the loop. An exception logs the last statement and returns
        /// false before Commit is reached.
        /// </summary>
        public static bool UpdateDictionaryElements(DictionaryCollection dictionaryCollection)
        {
            MySqlConnection myConnection = null;
            MySqlTransaction myTransaction = null;
            MySqlCommand myCommand = null;
            string sSQL = null;
            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                myTransaction = myConnection.BeginTransaction
                 (System.Data.IsolationLevel.ReadCommitted, "");

                foreach (DictionaryElement dictionaryElement in dictionaryCollection)
                {
                    // The existence check matches word and part of speech together; an element whose
                    // part of speech is already stored needs no change and is skipped, and a word
                    // with no rows is left untouched by the update below.
                    if (ContainsDictionaryElement(dictionaryElement))
                    {
                        continue;
                    }

                    // Elements with a null or empty part of speech are skipped, so this method
                    // never stores an empty part of speech.
                    if (dictionaryElement.PartOfSpeech == null || dictionaryElement.PartOfSpeech.Length == 0)
                    {
                        continue;
                    }

                    StringBuilder sb_Sql = new StringBuilder();
                    DateTime localTime = DateTime.Now;

                    // For a stored row ("run","noun") and the element ("run","verb"), the
                    // existence check finds no match and the part of speech is not empty, so the
                    // statement sets that row's part of speech to "verb".
                    sb_Sql.Append("update dictionary set ");

                    sb_Sql.Append("part_of_speech=").Append("@partOfSpeech");

                    // Only one row of the word takes the new part of speech, so a word stored with
                    // several parts of speech keeps the others and gets no identical rows.
                    sb_Sql.Append(" where word=").Append(SqlUtils.ToSqlString(dictionaryElement.Word)).Append(" limit 1");

                    sSQL = sb_Sql.ToString();

                    myCommand = new MySqlCommand(sSQL,
                                        myConnection, myTransaction);
                    myCommand.Parameters.AddWithValue("@partOfSpeech", dictionaryElement.PartOfSpeech);

                    myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                    myCommand.ExecuteNonQuery();
                }

                myTransaction.Commit();
                return true;

            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");

                return false;
            }
            finally
            {
                myCommand?.Dispose();
                myTransaction?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Returns every row stored for exactly this word as a new collection. No matches give an
        /// empty collection, while an exception is logged and gives null, so callers must tell the
        /// two apart.
        /// </summary>
        public static DictionaryCollection GetWord(string word)
        {
            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            MySqlDataReader myDataReader = null;
            DictionaryCollection dictionaryCollection = new DictionaryCollection();
            string sSQL = null;

            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sb_Sql = new StringBuilder();
                DateTime localTime = DateTime.Now;

                sb_Sql.Append("select word,part_of_speech from dictionary ");
                // Only the word filters the rows, so every part of speech stored for it comes
                // back.
                sb_Sql.Append(" where word=").Append(SqlUtils.ToSqlString(word));
                sb_Sql.Append(" order by word desc");

                sSQL = sb_Sql.ToString();
                myCommand = new MySqlCommand(sSQL, myConnection);

                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myDataReader = myCommand.ExecuteReader();

                while (myDataReader.Read())
                {
                    DictionaryElement de = new DictionaryElement();

                    de.Word = myDataReader.GetString(0);
                    // A null part_of_speech column leaves the element's PartOfSpeech unassigned.
                    if (!myDataReader.IsDBNull(1))
                        de.PartOfSpeech = myDataReader.GetString(1);


                    dictionaryCollection.Add(de);
                }

                return dictionaryCollection;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");

                return null;
            }
            finally
            {
                myCommand?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Returns all words stored with the given part of speech, in descending word order. A null
        /// argument is sent as an empty string, so it matches rows inserted from elements whose
        /// part of speech was null. No matches give an empty collection, and an exception gives
        /// null.
        /// </summary>
        public static DictionaryCollection GetPartsOfSpeech(string partOfSpeech)
        {
            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            MySqlDataReader myDataReader = null;
            DictionaryCollection dictionaryCollection = new DictionaryCollection();
            string sSQL = null;

            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sb_Sql = new StringBuilder();
                DateTime localTime = DateTime.Now;

                sb_Sql.Append("select word,part_of_speech from dictionary ");
                sb_Sql.Append(" where part_of_speech=@partOfSpeech");
                sb_Sql.Append(" order by word desc");

                sSQL = sb_Sql.ToString();
                myCommand = new MySqlCommand(sSQL, myConnection);
                myCommand.Parameters.AddWithValue("@partOfSpeech", partOfSpeech ?? "");

                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myDataReader = myCommand.ExecuteReader();

                while (myDataReader.Read())
                {
                    DictionaryElement de = new DictionaryElement();

                    de.Word = myDataReader.GetString(0);
                    if (!myDataReader.IsDBNull(1))
                        de.PartOfSpeech = myDataReader.GetString(1);


                    dictionaryCollection.Add(de);
                }

                return dictionaryCollection;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");

                return null;
            }
            finally
            {
                myCommand?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Loads the whole table into one collection in descending word order. Any exception while
        /// reading, including one raised while converting a row, is logged and yields null rather
        /// than a partial collection.
        /// </summary>
        public static DictionaryCollection GetDictionaryCollection()
        {
            MySqlConnection myConnection = null;
            MySqlCommand myCommand = null;
            MySqlDataReader myDataReader = null;
            DictionaryCollection dictionaryCollection = new DictionaryCollection();
            string sSQL = null;

            try
            {
                myConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder sb_Sql = new StringBuilder();
                DateTime localTime = DateTime.Now;

                sb_Sql.Append("select word,part_of_speech from dictionary ");
                sb_Sql.Append(" order by word desc");

                sSQL = sb_Sql.ToString();
                myCommand = new MySqlCommand(sSQL, myConnection);

                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myDataReader = myCommand.ExecuteReader();

                while (myDataReader.Read())
                {
                    DictionaryElement de = new DictionaryElement();

                    de.Word = myDataReader.GetString(0);

                    de.PartOfSpeech = myDataReader.GetString(1);

                    dictionaryCollection.Add(de);
                }

                return dictionaryCollection;
            }
            catch (Exception E)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, E);
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sSQL + "'");

                return null;
            }
            finally
            {
                myCommand?.Dispose();
                myConnection?.Close();
            }
        }

        /// <summary>
        /// Deletes each element's rows on the caller's connection and transaction, so the caller
        /// decides when to commit. Returns true once every element has been tried, whatever each
        /// delete returned.
        /// </summary>
        private static bool DeleteDictionaryCollection(DictionaryCollection dictionaryCollection, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            foreach (DictionaryElement dictionaryElement in dictionaryCollection)
                DeleteDictionaryElement(dictionaryElement, sqlConnection, sqlTransaction);

            return true;
        }

        /// <summary>
        /// Removes every row of the element's word, whatever its part of speech, because only the
        /// word is in the condition. On an exception it rolls back, logs the statement if one was
        /// built, and returns false.
        /// </summary>
        private static bool DeleteDictionaryElement(DictionaryElement dictionaryElement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            StringBuilder sbSql = new StringBuilder();
            string sSQL = null;

            try
            {
                sbSql.Append("delete from dictionary where ");
                sbSql.Append("word=").Append(SqlUtils.ToSqlString(dictionaryElement.Word));

                sSQL = sbSql.ToString();

                MySqlCommand myCommand = new MySqlCommand(sSQL,
                                        sqlConnection, sqlTransaction);
                myCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                return true;
            }
            catch (Exception E)
            {
                // The rollback acts on the transaction the caller passed in, undoing every
                // statement run in it so far, not just this delete.
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, E);

                if (sSQL != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + sSQL);

                return false;
            }
            finally
            {
            }
        }
    }
}
