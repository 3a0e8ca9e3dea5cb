/*
 * Maps a ticker symbol to a stored security identifier in the mstarsecurityid table of the
 * market_data data source. Lookups first ask HasSecurityId whether the symbol has a row, and each
 * of these calls opens its own connection. PutSecurityId uses the same check to choose between
 * inserting a new row and updating an existing one. Errors are logged at debug level and become
 * null, false or nothing, never exceptions.
 */
using System;
using System.Text;
using System.Data;
using MarketData.Utils;
using MySql.Data.MySqlClient;

namespace MarketData.DataAccess
{
	/// <summary>
	/// Data access for security identifiers by symbol
	/// </summary>
	public class MStarSecurityDA
	{
		/// <summary>
		/// The private constructor allows only static use of the class.
		/// </summary>
		private MStarSecurityDA()
		{
		}


		/// <summary>
		/// Returns the Security id given a symbol
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static string GetSecurityId(string symbol)
		{
			MySqlConnection sqlCon = null;
			MySqlDataReader sqlReader = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			string retval = null;
			try
			{
				// If the count query finds no row or fails, null is returned without running the
				// select.
				if (HasSecurityId(symbol) == false)
					return null;
				StringBuilder sb = new StringBuilder();
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				sb.Append("select security_identifier from mstarsecurityid");
				sb.Append(" where symbol=@symbol");
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCmd.Parameters.AddWithValue("@symbol", symbol);
				sqlReader = sqlCmd.ExecuteReader();
				if (sqlReader.Read() == true)
				{
					// Only the first matching row is read; with no row after the check, retval
					// stays null.
					retval = sqlReader.GetString(0);
				}
				return retval;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				return null;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlReader != null) sqlReader.Close();
				if (sqlCon != null) sqlCon.Close();
			}
		} // GetSecurityId


		/// <summary>
		/// Stores the symbol and security id in the table, inserting or updating as needed
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="securityId"></param>
		public static void PutSecurityId(string symbol, string securityId)
		{
			MySqlConnection sqlCon = null;
			MySqlTransaction sqlTran = null;
			try
			{
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				// The choice between insert and update follows from the count query, which runs on
				// its own connection.
				if (HasSecurityId(symbol) == false)
					InsertSecurityId(symbol, securityId, sqlCon, sqlTran);
				else
					UpdateSecurityId(symbol, securityId, sqlCon, sqlTran);
				sqlTran = sqlCon.BeginTransaction();
				sqlTran.Commit();
			}
			catch (Exception e)
			{
				// Errors are only logged; the method gives the caller no result to check.
				MDTrace.WriteLine(LogLevel.DEBUG, e);
			}
			finally
			{
				if (sqlTran != null)
				{
					sqlTran.Dispose();
				}
				if (sqlCon != null)
				{
					sqlCon.Close();
					sqlCon.Dispose();
				}
			}
		}	// PutSecurityId


		static bool UpdateSecurityId(string symbol, string securityIdentifier, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			MySqlCommand mySqlCommand = null;
			string query = null;
			try
			{
				// A null symbol or identifier returns false before any SQL is built.
				if (securityIdentifier == null || symbol == null)
					return false;
				StringBuilder sb = new StringBuilder();
				sb.Append("update mstarsecurityid set security_identifier=@security_identifier");
				// primary key symbol
				sb.Append(" where symbol=@symbol");
				query = sb.ToString();
				mySqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
				mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				mySqlCommand.Parameters.AddWithValue("@security_identifier", securityIdentifier);
				mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
				// Rows affected are not checked, so an update that matches no symbol still returns
				// true.
				mySqlCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was '{0}'", query));
				return false;
			}
			finally
			{
				if (mySqlCommand != null) mySqlCommand.Dispose();
			}
		} // UpdateSecurityId


		static bool InsertSecurityId(string symbol, string securityIdentifier, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			MySqlCommand mySqlCommand = null;
			string query = null;
			try
			{
				// A null symbol or identifier makes this return false with no insert attempted.
				if (securityIdentifier == null || symbol == null)
					return false;
				StringBuilder sb = new StringBuilder();
				// current time
				System.DateTime dateTime = System.DateTime.Now;
				sb.Append("insert into mstarsecurityid(symbol,security_identifier,modified) values(");
				sb.Append("@symbol").Append(",");
				sb.Append("@security_identifier").Append(",");
				// The modified time is inserted as a quoted literal built from local time, while
				// symbol and identifier are bound parameters; updates leave this column unchanged.
				sb.Append(SqlUtils.AddQuotes(SqlUtils.ToSqlDateTime(dateTime, false)));
				sb.Append(")");
				query = sb.ToString();
				mySqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
				mySqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				mySqlCommand.Parameters.AddWithValue("@symbol", symbol);
				mySqlCommand.Parameters.AddWithValue("@security_identifier", securityIdentifier);
				mySqlCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Query was '{0}'", query));
				return false;
			}
			finally
			{
				if (mySqlCommand != null) mySqlCommand.Dispose();
			}
		} // InsertSecurityId


		public static bool HasSecurityId(string symbol)
		{
			MySqlConnection sqlCon = null;
			MySqlDataReader sqlReader = null;
			MySqlCommand sqlCmd = null;
			string query = null;
			int recordsreturned = 0;
			try
			{
				StringBuilder sb = new StringBuilder();
				sqlCon = SqlUtils.CreateMySqlConnection(
					MainDataSource.Instance.LocateDataSource("market_data")
				);
				sb.Append("select count(*) from mstarsecurityid where symbol=");
				sb.Append("@symbol");
				query = sb.ToString();
				sqlCmd = new MySqlCommand(query, sqlCon);
				sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCmd.Parameters.AddWithValue("@symbol", symbol);
				sqlReader = sqlCmd.ExecuteReader();
				// count(*) always returns one row, so the reader is advanced once and column 0 is
				// read directly.
				sqlReader.Read();
				recordsreturned = sqlReader.GetInt32(0);
				return (recordsreturned > 0 ? true : false);
			}
			catch (Exception e)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, e);
				// A failing query reports false, so GetSecurityId returns null and PutSecurityId
				// chooses the insert path.
				return false;
			}
			finally
			{
				if (sqlCmd != null) sqlCmd.Dispose();
				if (sqlReader != null) sqlReader.Close();
				if (sqlCon != null) sqlCon.Close();
			}
		}  // HasSecurityId


	} // class Security Id
} // MarketData.DataAccess
