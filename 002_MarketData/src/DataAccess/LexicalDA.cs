/*
 * Reads and writes rows of the lexicon table, keyed on word and sentiment with an optional part of
 * speech, through the market_data data source. Each public method opens its own connection. The
 * insert and update methods run their writes in one ReadCommitted transaction and commit only
 * after the whole collection is processed. Both call ContainsLexicalElement per element, and that
 * check runs on a separate connection outside the transaction. Failures are logged at debug level
 * and turned into a false or null result instead of being thrown. The delete helpers take a
 * connection and transaction from their caller and never commit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MySql.Data.MySqlClient;
using MarketData.MarketDataModel;
using MarketData.Utils;
namespace MarketData.DataAccess
{
	/// <summary>
	/// Class Lexical DataAccess
	/// </summary>
	public class LexicalDA
	{
		//private constructor can't be instantiated
		private LexicalDA() {
		}


		/// <summary>
		/// Truncates the lexicon.
		/// </summary>
		/// <returns></returns>
		public static bool TruncateLexicon()
		{
			// These are declared outside the try so the finally block can release whatever was
			// created before a failure; query is kept so the catch can log the statement.
			MySqlConnection sqlCon = null;
			MySqlTransaction sqlTran = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				sqlTran = sqlCon.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
				StringBuilder sb = new StringBuilder();
				sb.Append("truncate table lexicon");
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon, sqlTran);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCmd.ExecuteNonQuery();
				sqlTran.Commit();
				return true;
			}
			catch (Exception e)
			{
				// A failure is logged and reported as false, so the caller must check the result
				// rather than expect an exception.
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return false;
			}
			finally
			{
				// Each release is guarded because the failure may happen before that object
				// exists; disposing a transaction that was never committed rolls it back.
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlTran != null) sqlTran.Dispose();
				if (sqlCon != null) sqlCon.Close();
			}
		}


		/// <summary>
		/// Insert a single lexical element into the table
		/// </summary>
		/// <param name="lexicalElement"></param>
		/// <returns></returns>
		public static bool InsertLexicalElement(LexicalElement lexicalElement)
		{
			// Wrapping the single element lets it go through the same duplicate checks and
			// transaction as a batch insert.
			LexicalCollection lexicalCollection = new LexicalCollection();
			lexicalCollection.Add(lexicalElement);
			// The result of the collection insert is returned, so a failed insert yields false.
			return LexicalDA.InsertLexicalCollection(lexicalCollection);
		}


		/// <summary>
		/// InsertLexicalCollection
		/// </summary>
		/// <param name="lexicalCollection"></param>
		/// <returns></returns>
		public static bool InsertLexicalCollection(LexicalCollection lexicalCollection)
		{
			MySqlConnection sqlCon = null;
			MySqlTransaction sqlTran = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				sqlTran = sqlCon.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
				StringBuilder sb = new StringBuilder();
				// current time
				DateTime dateTime = DateTime.Now;
				DateTime sqlTime = dateTime;
				// The key is only (Word, Sentiment), and Tuple compares by value, so
				// ("gain","positive","noun") followed by ("gain","positive","verb") inserts only
				// the first.
				HashSet<Tuple<string, string>> insertedElements = new HashSet<Tuple<string, string>>();
				// Each element is checked on its own connection outside this transaction, so it
				// does not see uncommitted rows here; elements already inserted in this loop are
				// tracked locally and skipped.
				foreach (LexicalElement le in lexicalCollection)
				{
					// A fresh builder per element keeps one element's SQL from being appended to
					// the previous one.
					sb = new StringBuilder();
					// HashSet.Add returns false for a pair already seen, and the short-circuit
					// then skips the database lookup; ContainsLexicalElement also returns false on
					// a query error, in which case the insert is attempted.
					if (!insertedElements.Add(Tuple.Create(le.Word, le.Sentiment)) || LexicalDA.ContainsLexicalElement(le) == true)
					{
						// already there 
					}
					else
					{
						// When PartOfSpeech is null the column gets a literal null and no
						// @part_of_speech parameter is added, so the SQL text and the parameter
						// list always agree.
						sb.Append("insert into lexicon (word,sentiment,part_of_speech) ");
						sb.Append("values(");
						// word
						sb.Append("@word").Append(",");
						// sentiment
						sb.Append("@sentiment").Append(",");
						// part of speech may be null
						if (le.PartOfSpeech != null)
							sb.Append("@part_of_speech");
						else sb.Append("" + "null" + "");
						sb.Append(")");
						query = sb.ToString();
						sqlCmd = new MySqlCommand(query, sqlCon, sqlTran);
						sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
						sqlCmd.Parameters.AddWithValue("@word", le.Word);
						sqlCmd.Parameters.AddWithValue("@sentiment", le.Sentiment);
						if (le.PartOfSpeech != null)
							sqlCmd.Parameters.AddWithValue("@part_of_speech", le.PartOfSpeech);
						// Any exception here leaves the loop before Commit, so the rows already
						// inserted in this call are discarded together with the failing one.
						sqlCmd.ExecuteNonQuery();
					}
				} // end foreach

				// An empty collection reaches this point with no statements run and still returns
				// true.
				sqlTran.Commit();
				return true;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				// query holds the last statement built, which is the failing insert, or null if
				// the failure came before any insert.
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return false;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlTran != null) sqlTran.Dispose();
				if (sqlCon != null) sqlCon.Close();
			}
		}	// InsertLexicalCollection


		/// <summary>
		/// ContainsLexicalElement
		/// </summary>
		/// <param name="lexicalElement"></param>
		/// <returns></returns>
		public static bool ContainsLexicalElement(LexicalElement lexicalElement)
		{
			MySqlConnection sqlCon = null;
			MySqlDataReader sqlReader = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			int recordsreturned = 0;
			try
			{
				StringBuilder sb = new StringBuilder();
				// This runs without a transaction on its own connection, so it sees only committed
				// rows, not those pending in a caller's transaction.
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				// word,sentiment,part_of_speech
				sb.Append("select count(*) from lexicon where word=@word ");
				sb.Append("and sentiment=@sentiment ");
				// Only word and sentiment are matched, the same pair that update and delete use as
				// the key; part_of_speech has no effect on the result.
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCmd.Parameters.AddWithValue("@word", lexicalElement.Word);
				sqlCmd.Parameters.AddWithValue("@sentiment", lexicalElement.Sentiment);
				sqlReader = sqlCmd.ExecuteReader();
				if (sqlReader.Read() == true)
				{
					// count(*) yields exactly one row, so only the first row is read, and it is
					// guarded against NULL.
					if (!sqlReader.IsDBNull(0))
						recordsreturned = sqlReader.GetInt32(0);
				}
				sqlCmd.Dispose();
				// Any count above zero counts as present, for example 1 gives true and 0 gives
				// false.
				return (recordsreturned == 0 ? false : true);
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				// A failed lookup returns false, the same result as "not present".
				return false;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlReader != null) sqlReader.Close();
				if (sqlCon != null) sqlCon.Close();
			}
		} // ContainsLexicalElement


		/// <summary>
		/// Updates a single lexical element in the table
		/// </summary>
		/// <param name="lexicalElement"></param>
		/// <returns></returns>
		public static bool UpdateLexicalElement(LexicalElement lexicalElement)
		{
			// A single update is run as a collection of one so it shares the batch logic and
			// transaction.
			LexicalCollection lexicalCollection = new LexicalCollection();
			lexicalCollection.Add(lexicalElement);
			return LexicalDA.UpdateLexicalElements(lexicalCollection);
		}


		/// <summary>
		/// UpdateLexicalElements
		/// </summary>
		/// <param name="lexicalCollection"></param>
		/// <returns></returns>
		public static bool UpdateLexicalElements(LexicalCollection lexicalCollection)
		{
			MySqlConnection sqlCon = null;
			MySqlTransaction sqlTran = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				sqlTran = sqlCon.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
				// Only elements that already exist and have a non-empty part of speech are
				// changed; all others are skipped without error.
				foreach (LexicalElement le in lexicalCollection)
				{
					// check if exists
					if (LexicalDA.ContainsLexicalElement(le) == false)
					{
					}
					else
					{
						// must have pos
						if (le.PartOfSpeech == null || le.PartOfSpeech.Length == 0)
						{
							continue;
						}
						StringBuilder sb = new StringBuilder();
						// current time
						DateTime dateTime = DateTime.Now;
						// Word and sentiment identify the row, so part_of_speech is the only
						// column that can change here.
						sb.Append("update lexicon set ");
						sb.Append("part_of_speech=").Append("@part_of_speech");
						sb.Append(" where word=@word").Append(" and ");
						sb.Append("sentiment=@sentiment");
						query = sb.ToString();
						sqlCmd = new MySqlCommand(query, sqlCon, sqlTran);
						sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
						sqlCmd.Parameters.AddWithValue("@part_of_speech", le.PartOfSpeech);
						sqlCmd.Parameters.AddWithValue("@word", le.Word);
						sqlCmd.Parameters.AddWithValue("@sentiment", le.Sentiment);
						// The affected-row count is not inspected, so a row removed after the
						// existence check still yields true.
						sqlCmd.ExecuteNonQuery();
					}
				}
				// Commit happens once after the loop, so a failure on any element discards every
				// update from this call.
				sqlTran.Commit();
				return true;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return false;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlTran != null) sqlTran.Dispose();
				if (sqlCon != null) sqlCon.Close();
			}
		}	// UpdateLexicalCollection



		/// <summary>
		/// GetLexicalCollection
		/// </summary>
		/// <param name="sentiment"></param>
		/// <returns></returns>
		public static LexicalCollection GetLexicalCollection(string sentiment)
		{
			MySqlConnection sqlCon = null;
			MySqlCommand sqlCmd = null;
			MySqlDataReader sqlReader = null;
			LexicalCollection lexicalCollection = new LexicalCollection();
			string query = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				StringBuilder sb = new StringBuilder();
				// current time
				DateTime dateTime = DateTime.Now;
				// Rows come back sorted by word descending, for example "zeal" before "apple".
				sb.Append("select word,sentiment,part_of_speech from lexicon ");
				sb.Append(" where sentiment=@sentiment");
				sb.Append(" order by word desc");
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCmd.Parameters.AddWithValue("@sentiment", sentiment);
				sqlReader = sqlCmd.ExecuteReader();
				while (sqlReader.Read() == true)
				{
					LexicalElement le = new LexicalElement();
					// Word and sentiment are read directly as strings; only part_of_speech is
					// checked for NULL and otherwise keeps the element's default.
					le.Word = sqlReader.GetString(0);
					le.Sentiment = sqlReader.GetString(1);
					if (!sqlReader.IsDBNull(2))
						le.PartOfSpeech = sqlReader.GetString(2);
					lexicalCollection.Add(le);
				} // while
				// No matching rows gives an empty collection, while a failure gives null, so
				// callers can tell the two apart.
				return lexicalCollection;
			}
			catch (MySqlException mse)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, mse);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return null;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return null;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlCon != null) sqlCon.Close();
			}
		} // GetLexicalCollection


		/// <summary>
		/// GetLexicalCollection
		/// </summary>
		/// <returns></returns>
		public static LexicalCollection GetLexicalCollection()
		{
			MySqlConnection sqlCon = null;
			MySqlCommand sqlCmd = null;
			MySqlDataReader sqlReader = null;
			LexicalCollection lexicalCollection = new LexicalCollection();
			string query = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				StringBuilder sb = new StringBuilder();
				// current time
				DateTime dateTime = DateTime.Now;
				// This is the same mapping as the filtered overload, without the sentiment
				// condition.
				sb.Append("select word,sentiment,part_of_speech from lexicon ");
				sb.Append(" order by word desc");
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlReader = sqlCmd.ExecuteReader();
				while (sqlReader.Read() == true)
				{
					LexicalElement le = new LexicalElement();
					le.Word = sqlReader.GetString(0);
					le.Sentiment = sqlReader.GetString(1);
					if (!sqlReader.IsDBNull(2))
						le.PartOfSpeech = sqlReader.GetString(2);
					lexicalCollection.Add(le);
				} // while
				// An empty table gives an empty collection; null is returned only on failure.
				return lexicalCollection;
			}
			catch (MySqlException mse)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, mse);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return null;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return null;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlCon != null) sqlCon.Close();
			}
		} // GetLexicalCollection


		/// <summary>
		/// DeleteLexicalCollection
		/// </summary>
		/// <param name="lexicalCollection"></param>
		/// <param name="sqlConnection"></param>
		/// <param name="sqlTransaction"></param>
		/// <returns></returns>
		static bool DeleteLexicalCollection(LexicalCollection lexicalCollection, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			// The result is true whatever each element's delete returns.
			foreach (LexicalElement le in lexicalCollection)
				LexicalDA.DeleteLexicalElement(le, sqlConnection, sqlTransaction);
			return true;
		}   // DeleteLexicalCollection


		/// <summary>
		/// DeleteLexicalElement
		/// </summary>
		/// <param name="lexicalElement"></param>
		/// <param name="sqlConnection"></param>
		/// <param name="sqlTransaction"></param>
		/// <returns></returns>
		static bool DeleteLexicalElement(LexicalElement lexicalElement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			// The caller supplies both the connection and the transaction; this method only adds a
			// statement to them.
			StringBuilder sb = new StringBuilder();
			string query = null;
			try
			{
				sb.Append("delete from lexicon where ");
				// by the primary key
				sb.Append("word=@word");
				sb.Append(" and ");
				sb.Append("sentiment=@sentiment");
				query = sb.ToString();
				MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@word", lexicalElement.Word);
				sqlCommand.Parameters.AddWithValue("@sentiment", lexicalElement.Sentiment);
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
				// it is the callers responsibility to create, commit and dispose the transaction
				return true;
			}
			catch (Exception e)
			{
				// On failure the caller's transaction is rolled back here, which also undoes
				// earlier deletes made in it.
				sqlTransaction.Rollback();
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				if (query != null)
					MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);
				return false;
			}
			finally
			{
			}
		}	// DeleteLexicalElement



	}	// class Lexical Data Access
}
