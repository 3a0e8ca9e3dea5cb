/*
 * Reads and writes rows of the market_data balancesheet table, one row per symbol, balance-sheet
 * date (asof) and period flag. Readers return the latest sheet on or before a date, the latest
 * sheet overall, the sheet for an exact date, a list of dates, or one column as a time series.
 * Several readers first look up a date with a separate query and connection, then fetch the row
 * stored on that date. Period is always written and matched as 0 for Annual and 1 for any other
 * value. Each public method catches its own errors, logs them at DEBUG and returns a sentinel such
 * as null, NaN, false or an empty list.
 */
namespace MarketData.DataAccess
{
	using System;
	using System.Data;
	using System.Text;
	using System.Globalization;
	using System.Collections.Generic;

	using MySql.Data.MySqlClient;

	using MarketData.MarketDataModel;
	using MarketData.Utils;

	/// <summary>
	/// Stateless static gateway: each method opens its own connection, runs its own commands and
	/// closes everything in its finally block, so calls share no connection or reader state.
	/// </summary>
	public class BalanceSheetDA
	{
		#region Private Constructor
		/// <summary>
		/// Private so the class is used only through its static methods and never instantiated.
		/// </summary>
		private BalanceSheetDA()
		{
		}
		#endregion

		#region Public Methods

		#region GetMaxDateFromBalanceSheet
		/// <summary>
		/// Returns the newest asof for the symbol and period that does not exceed the given date,
		/// or null when there is none or the query fails. For example, with quarterly rows ending
		/// in March, June and September and an asof in August, the June date is returned. The
		/// OnOrBefore readers below use this as their first step.
		/// </summary>
		public static DateTime? GetMaxDateFromBalanceSheet(string symbol, DateTime asof, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;
			DateTime? result = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				// A fresh connection per call; the finally block closes it whatever path the
				// method takes.
				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select asof from balancesheet where symbol=");
				queryStr.Append("@symbol").Append(" ");
				// The date is embedded as a quoted literal formatted by
				// Utility.DateTimeToStringYYYYHMMHDD, so the comparison is on that formatted
				// value; "<=" keeps a sheet dated exactly on asof.
				queryStr.Append("and asof<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("' ");
				// Period encoding shared by every query here: Annual becomes 0 and any other value
				// becomes 1.
				queryStr.Append("and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" ");
				// Descending order plus limit 1 picks the single latest qualifying date instead of
				// reading every match.
				queryStr.Append(" order by asof desc ");
				queryStr.Append(" limit 1").Append(";");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				// Only the symbol is bound as a parameter; the date and period are already part of
				// the query text.
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				// No qualifying row means no balance sheet on or before asof, reported as null.
				if (sqlDataReader.Read() == false)
				{
					return null;
				}

				// A null asof in the matched row leaves result as null, the same answer as no row.
				if (sqlDataReader.IsDBNull(0) == false) result = sqlDataReader.GetDateTime(0);

				return result;
			}
			catch (Exception Ex)
			{
				// Errors are logged and turned into a null result, so callers cannot tell a
				// failure from a missing row.
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				// Runs on every path, including the early returns, so the command, reader and
				// connection are always released.
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetTotalStockHolderEquityOnOrBefore
		/// <summary>
		/// Two-step lookup: finds the latest date on or before asof via GetMaxDateFromBalanceSheet,
		/// then reads total_stockholder_equity from the row stored on that date. Returns NaN when
		/// there is no such date, no row, a null column value or any error.
		/// </summary>
		public static double GetTotalStockHolderEquityOnOrBefore(string symbol, DateTime asof, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;
			double result = Double.NaN;

			try
			{
				// The first call opens and closes its own connection before this method opens a
				// second one.
				DateTime? maxDate = BalanceSheetDA.GetMaxDateFromBalanceSheet(symbol, asof, periodType);
				if (maxDate == null) return Double.NaN;

				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select total_stockholder_equity from balancesheet where symbol=");
				queryStr.Append("@symbol").Append(" ");
				queryStr.Append("and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" ");
				// Exact match on the date found above, so this returns the same row
				// GetMaxDateFromBalanceSheet selected.
				queryStr.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate.Value)).Append("'");
				queryStr.Append(" limit 1").Append(";");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read() == false)
				{
					return Double.NaN;
				}

				// Because result starts as NaN, a null equity value comes back as NaN instead of
				// 0.
				if (sqlDataReader.IsDBNull(0) == false) result = sqlDataReader.GetDouble(0);

				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return Double.NaN;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetBalanceSheetOnOrBefore
		/// <summary>
		/// Returns the full balance sheet for the latest date on or before asof, or null when none
		/// exists or the query fails. It finds the date with GetMaxDateFromBalanceSheet, then loads
		/// that row with the same column mapping used by both GetBalanceSheet overloads.
		/// </summary>
		public static BalanceSheet GetBalanceSheetOnOrBefore(string symbol, DateTime asof, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				DateTime? maxDate = BalanceSheetDA.GetMaxDateFromBalanceSheet(symbol, asof, periodType);
				if (maxDate == null) return null;

				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// The reads below use column positions, so this select list must keep this exact
				// order: index 0 is symbol, 1 is asof, 13 is period and 19 is modified.
				queryStr.Append("select symbol,asof,long_term_debt,other_liabilities,deferred_long_term_liabilities,minority_interest,negative_goodwill,total_stockholder_equity,inventory,property_plant_and_equipment,intangible_assets,accumulated_amortization,goodwill,period,total_assets,total_current_assets,total_liabilities,total_current_liabilities,cash_and_cash_equivalents,modified from balancesheet where symbol=");
				queryStr.Append("@symbol").Append(" ");
				queryStr.Append("and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" ");
				queryStr.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(maxDate.Value)).Append("'");
				queryStr.Append(" limit 1").Append(";");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read() == false)
				{
					return null;
				}

				BalanceSheet balanceSheet = new BalanceSheet();

				// Symbol and AsOf are read without a null check; if either is null the read throws
				// and the catch returns null.
				balanceSheet.Symbol = sqlDataReader.GetString(0);
				balanceSheet.AsOf = sqlDataReader.GetDateTime(1);

				// A null column leaves the matching property at whatever value the BalanceSheet
				// constructor gave it.
				if (sqlDataReader.IsDBNull(2) == false) balanceSheet.LongTermDebt = sqlDataReader.GetDouble(2);
				if (sqlDataReader.IsDBNull(3) == false) balanceSheet.OtherLiabilities = sqlDataReader.GetDouble(3);
				if (sqlDataReader.IsDBNull(4) == false) balanceSheet.DeferredLongTermLiabilities = sqlDataReader.GetDouble(4);
				if (sqlDataReader.IsDBNull(5) == false) balanceSheet.MinorityInterest = sqlDataReader.GetDouble(5);
				if (sqlDataReader.IsDBNull(6) == false) balanceSheet.NegativeGoodwill = sqlDataReader.GetDouble(6);
				if (sqlDataReader.IsDBNull(7) == false) balanceSheet.TotalStockHolderEquity = sqlDataReader.GetDouble(7);
				if (sqlDataReader.IsDBNull(8) == false) balanceSheet.Inventory = sqlDataReader.GetDouble(8);
				if (sqlDataReader.IsDBNull(9) == false) balanceSheet.PropertyPlantAndEquipment = sqlDataReader.GetDouble(9);
				if (sqlDataReader.IsDBNull(10) == false) balanceSheet.IntangibleAssets = sqlDataReader.GetDouble(10);
				if (sqlDataReader.IsDBNull(11) == false) balanceSheet.AccumulatedAmortization = sqlDataReader.GetDouble(11);
				if (sqlDataReader.IsDBNull(12) == false) balanceSheet.Goodwill = sqlDataReader.GetDouble(12);
				// Reverses the write encoding: 0 maps to Annual and any other stored number maps
				// to Quarterly.
				if (sqlDataReader.IsDBNull(13) == false) balanceSheet.Period = (sqlDataReader.GetInt32(13) == 0 ? BalanceSheet.PeriodType.Annual : BalanceSheet.PeriodType.Quarterly);
				if (sqlDataReader.IsDBNull(14) == false) balanceSheet.TotalAssets = sqlDataReader.GetDouble(14);
				if (sqlDataReader.IsDBNull(15) == false) balanceSheet.TotalCurrentAssets = sqlDataReader.GetDouble(15);
				if (sqlDataReader.IsDBNull(16) == false) balanceSheet.TotalLiabilities = sqlDataReader.GetDouble(16);
				if (sqlDataReader.IsDBNull(17) == false) balanceSheet.TotalCurrentLiabilities = sqlDataReader.GetDouble(17);
				if (sqlDataReader.IsDBNull(18) == false) balanceSheet.CashAndCashEquivalents = sqlDataReader.GetDouble(18);
				if (sqlDataReader.IsDBNull(19) == false) balanceSheet.Modified = sqlDataReader.GetDateTime(19);

				return balanceSheet;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region CheckBalanceSheetModifiedOn
		/// <summary>
		/// Reports whether any row for the symbol and period has a modified value equal to the
		/// given date after formatting with Utility.DateTimeToStringYYYYHMMHDD. A count of 2 gives
		/// true, a count of 0 gives false, and errors also give false.
		/// </summary>
		public static bool CheckBalanceSheetModifiedOn(string symbol, DateTime modified, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;
			DateTime? result = Convert.ToDateTime("01-01-0001");

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select count(*) from balancesheet");
				queryStr.Append(" where symbol=@symbol").Append(" ");
				queryStr.Append(" and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append("").Append(" ");
				// InsertBalanceSheets writes modified with the same formatter, so a date passed
				// here matches rows stamped by an insert that produced the same formatted text.
				queryStr.Append("and modified='").Append(Utility.DateTimeToStringYYYYHMMHDD(modified)).Append("'");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				// count(*) yields exactly one row even when nothing matches, so the Read result is
				// not checked before reading column 0.
				sqlDataReader.Read();
				int count = sqlDataReader.GetInt32(0);
				return (count == 0 ? false : true);
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return false;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetBalanceSheetDates
		/// <summary>
		/// Lists every asof stored for the symbol and period in ascending order. On an error the
		/// dates read so far are returned, so a failure midway yields a shorter list, not null.
		/// </summary>
		public static List<DateTime> GetBalanceSheetDates(string symbol, BalanceSheet.PeriodType periodType)
		{
			List<DateTime> result = new List<DateTime>();
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select asof from balancesheet where symbol=@symbol").Append(" ");
				// The period is compared against a quoted '0' or '1' here, unlike the unquoted
				// number used in the other queries.
				queryStr.Append("and period='").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append("'");
				// "order by 1" sorts by the first selected column, asof, oldest first.
				queryStr.Append(" order by 1 asc;");
				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					DateTime date = sqlDataReader.GetDateTime(0);
					result.Add(date);
				}

				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				// Returns the possibly partly filled list; it starts empty, so an early failure
				// yields an empty list.
				return result;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetLatestBalanceSheetDate
		/// <summary>
		/// Returns the largest asof stored for the symbol and period, or null when no row matches.
		/// Unlike GetMaxDateFromBalanceSheet it applies no upper date bound.
		/// </summary>
		public static DateTime? GetLatestBalanceSheetDate(string symbol, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;
			DateTime? result = Convert.ToDateTime("01-01-0001");

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// An aggregate without GROUP BY returns one row; when no rows match, that row
				// holds NULL.
				queryStr.Append("select max(asof) from balancesheet");
				queryStr.Append(" where symbol=@symbol").Append(" ");
				queryStr.Append(" and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1));

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read())
				{
					// The NULL from max() over zero rows becomes a null result, telling the caller
					// there is no sheet.
					if (sqlDataReader.IsDBNull(0)) result = null;
					else result = sqlDataReader.GetDateTime(0);
				}
				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return result;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetBalanceSheet
		/// <summary>
		/// Returns the most recent balance sheet for the symbol and period, found by taking the
		/// date from GetLatestBalanceSheetDate and then loading the row at that date. Returns null
		/// when there is no date, no row or any error.
		/// </summary>
		public static BalanceSheet GetBalanceSheet(string symbol, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();
				// Looked up before the connection below is opened, so this method holds at most
				// one of its own connections at a time.
				DateTime? latestDate = BalanceSheetDA.GetLatestBalanceSheetDate(symbol, periodType);
				if (latestDate == null) return null;

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select symbol,asof,long_term_debt,other_liabilities,deferred_long_term_liabilities,minority_interest,negative_goodwill,total_stockholder_equity,inventory,property_plant_and_equipment,intangible_assets,accumulated_amortization,goodwill,period,total_assets,total_current_assets,total_liabilities,total_current_liabilities,cash_and_cash_equivalents,modified from balancesheet where symbol=");
				queryStr.Append("@symbol").Append(" ");
				queryStr.Append("and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" ");
				// No limit clause here; only the first returned row is read if more than one share
				// this date.
				queryStr.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD((DateTime)latestDate)).Append("'").Append(";");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read() == false)
				{
					return null;
				}

				BalanceSheet balanceSheet = new BalanceSheet();

				balanceSheet.Symbol = sqlDataReader.GetString(0);
				balanceSheet.AsOf = sqlDataReader.GetDateTime(1);

				if (sqlDataReader.IsDBNull(2) == false) balanceSheet.LongTermDebt = sqlDataReader.GetDouble(2);
				if (sqlDataReader.IsDBNull(3) == false) balanceSheet.OtherLiabilities = sqlDataReader.GetDouble(3);
				if (sqlDataReader.IsDBNull(4) == false) balanceSheet.DeferredLongTermLiabilities = sqlDataReader.GetDouble(4);
				if (sqlDataReader.IsDBNull(5) == false) balanceSheet.MinorityInterest = sqlDataReader.GetDouble(5);
				if (sqlDataReader.IsDBNull(6) == false) balanceSheet.NegativeGoodwill = sqlDataReader.GetDouble(6);
				if (sqlDataReader.IsDBNull(7) == false) balanceSheet.TotalStockHolderEquity = sqlDataReader.GetDouble(7);
				if (sqlDataReader.IsDBNull(8) == false) balanceSheet.Inventory = sqlDataReader.GetDouble(8);
				if (sqlDataReader.IsDBNull(9) == false) balanceSheet.PropertyPlantAndEquipment = sqlDataReader.GetDouble(9);
				if (sqlDataReader.IsDBNull(10) == false) balanceSheet.IntangibleAssets = sqlDataReader.GetDouble(10);
				if (sqlDataReader.IsDBNull(11) == false) balanceSheet.AccumulatedAmortization = sqlDataReader.GetDouble(11);
				if (sqlDataReader.IsDBNull(12) == false) balanceSheet.Goodwill = sqlDataReader.GetDouble(12);
				if (sqlDataReader.IsDBNull(13) == false) balanceSheet.Period = (sqlDataReader.GetInt32(13) == 0 ? BalanceSheet.PeriodType.Annual : BalanceSheet.PeriodType.Quarterly);
				if (sqlDataReader.IsDBNull(14) == false) balanceSheet.TotalAssets = sqlDataReader.GetDouble(14);
				if (sqlDataReader.IsDBNull(15) == false) balanceSheet.TotalCurrentAssets = sqlDataReader.GetDouble(15);
				if (sqlDataReader.IsDBNull(16) == false) balanceSheet.TotalLiabilities = sqlDataReader.GetDouble(16);
				if (sqlDataReader.IsDBNull(17) == false) balanceSheet.TotalCurrentLiabilities = sqlDataReader.GetDouble(17);
				if (sqlDataReader.IsDBNull(18) == false) balanceSheet.CashAndCashEquivalents = sqlDataReader.GetDouble(18);
				if (sqlDataReader.IsDBNull(19) == false) balanceSheet.Modified = sqlDataReader.GetDateTime(19);

				return balanceSheet;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetBalanceSheet
		/// <summary>
		/// Loads the balance sheet stored on exactly the given asof, with no fallback to an earlier
		/// date; null when no row carries that date or the query fails.
		/// </summary>
		public static BalanceSheet GetBalanceSheet(string symbol, DateTime asof, BalanceSheet.PeriodType periodType)
		{
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select symbol,asof,long_term_debt,other_liabilities,deferred_long_term_liabilities,minority_interest,negative_goodwill,total_stockholder_equity,inventory,property_plant_and_equipment,intangible_assets,accumulated_amortization,goodwill,period,total_assets,total_current_assets,total_liabilities,total_current_liabilities,cash_and_cash_equivalents,modified from balancesheet where symbol=");
				queryStr.Append("@symbol").Append(" ");
				queryStr.Append("and period=").Append((periodType.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" ");
				// Equality on the formatted date, so asof must match the stored value exactly as
				// produced by the formatter.
				queryStr.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("'").Append(";");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				if (sqlDataReader.Read() == false)
				{
					return null;
				}

				BalanceSheet balanceSheet = new BalanceSheet();

				balanceSheet.Symbol = sqlDataReader.GetString(0);
				balanceSheet.AsOf = sqlDataReader.GetDateTime(1);

				if (sqlDataReader.IsDBNull(2) == false) balanceSheet.LongTermDebt = sqlDataReader.GetDouble(2);
				if (sqlDataReader.IsDBNull(3) == false) balanceSheet.OtherLiabilities = sqlDataReader.GetDouble(3);
				if (sqlDataReader.IsDBNull(4) == false) balanceSheet.DeferredLongTermLiabilities = sqlDataReader.GetDouble(4);
				if (sqlDataReader.IsDBNull(5) == false) balanceSheet.MinorityInterest = sqlDataReader.GetDouble(5);
				if (sqlDataReader.IsDBNull(6) == false) balanceSheet.NegativeGoodwill = sqlDataReader.GetDouble(6);
				if (sqlDataReader.IsDBNull(7) == false) balanceSheet.TotalStockHolderEquity = sqlDataReader.GetDouble(7);
				if (sqlDataReader.IsDBNull(8) == false) balanceSheet.Inventory = sqlDataReader.GetDouble(8);
				if (sqlDataReader.IsDBNull(9) == false) balanceSheet.PropertyPlantAndEquipment = sqlDataReader.GetDouble(9);
				if (sqlDataReader.IsDBNull(10) == false) balanceSheet.IntangibleAssets = sqlDataReader.GetDouble(10);
				if (sqlDataReader.IsDBNull(11) == false) balanceSheet.AccumulatedAmortization = sqlDataReader.GetDouble(11);
				if (sqlDataReader.IsDBNull(12) == false) balanceSheet.Goodwill = sqlDataReader.GetDouble(12);
				if (sqlDataReader.IsDBNull(13) == false) balanceSheet.Period = (sqlDataReader.GetInt32(13) == 0 ? BalanceSheet.PeriodType.Annual : BalanceSheet.PeriodType.Quarterly);
				if (sqlDataReader.IsDBNull(14) == false) balanceSheet.TotalAssets = sqlDataReader.GetDouble(14);
				if (sqlDataReader.IsDBNull(15) == false) balanceSheet.TotalCurrentAssets = sqlDataReader.GetDouble(15);
				if (sqlDataReader.IsDBNull(16) == false) balanceSheet.TotalLiabilities = sqlDataReader.GetDouble(16);
				if (sqlDataReader.IsDBNull(17) == false) balanceSheet.TotalCurrentLiabilities = sqlDataReader.GetDouble(17);
				if (sqlDataReader.IsDBNull(18) == false) balanceSheet.CashAndCashEquivalents = sqlDataReader.GetDouble(18);
				if (sqlDataReader.IsDBNull(19) == false) balanceSheet.Modified = sqlDataReader.GetDateTime(19);

				return balanceSheet;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetInventory
		/// <summary>
		/// Returns inventory values for the symbol and period as a time series, newest first. Rows
		/// with a null inventory are omitted, and any error returns null instead of a partial
		/// collection.
		/// </summary>
		public static TimeSeriesCollection GetInventory(string symbol, BalanceSheet.PeriodType period)
		{
			TimeSeriesCollection result = new TimeSeriesCollection();
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select symbol,asof,inventory from balancesheet where symbol=@symbol").Append(" ");
				// Descending asof order, so element 0 of the collection is the latest sheet.
				queryStr.Append(" and period=").Append((period.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" order by asof desc;");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					TimeSeriesElement timeSeriesElement = new TimeSeriesElement();
					timeSeriesElement.Symbol = sqlDataReader.GetString(0);
					timeSeriesElement.AsOf = sqlDataReader.GetDateTime(1);
					// Quarterly data is tagged QIn; every other period value is tagged Inventory.
					timeSeriesElement.Type = (period.Equals(BalanceSheet.PeriodType.Quarterly) ? TimeSeriesElement.ElementType.QIn : TimeSeriesElement.ElementType.Inventory);
					// continue skips adding the element, so a null inventory value leaves a gap in
					// the series instead of a zero or NaN entry.
					if (sqlDataReader.IsDBNull(2) == false) timeSeriesElement.Value = sqlDataReader.GetDouble(2); else continue;
					result.Add(timeSeriesElement);
				}

				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				// Unlike GetBalanceSheetDates, a failure here discards rows already read and
				// returns null.
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetGoodwill
		/// <summary>
		/// Returns goodwill values for the symbol and period as a time series, newest first,
		/// skipping null values and returning null on error.
		/// </summary>
		public static TimeSeriesCollection GetGoodwill(string symbol, BalanceSheet.PeriodType period)
		{
			TimeSeriesCollection result = new TimeSeriesCollection();
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select symbol,asof,goodwill from balancesheet where symbol=@symbol").Append(" ");
				queryStr.Append(" and period=").Append((period.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" order by asof desc;");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					TimeSeriesElement timeSeriesElement = new TimeSeriesElement();
					timeSeriesElement.Symbol = sqlDataReader.GetString(0);
					timeSeriesElement.AsOf = sqlDataReader.GetDateTime(1);
					// The enum has no goodwill type, so the element is tagged as OTHER with its name.
					timeSeriesElement.Type = TimeSeriesElement.ElementType.OTHER;
					timeSeriesElement.OtherType = "Goodwill";
					// Null goodwill rows are dropped from the series by skipping the Add.
					if (sqlDataReader.IsDBNull(2) == false) timeSeriesElement.Value = sqlDataReader.GetDouble(2); else continue;
					result.Add(timeSeriesElement);
				}

				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region GetTotalStockholderEquity
		/// <summary>
		/// Returns total stockholder equity values for the symbol and period as a time series,
		/// newest first, skipping nulls and returning null on error.
		/// </summary>
		public static TimeSeriesCollection GetTotalStockholderEquity(string symbol, BalanceSheet.PeriodType period)
		{
			TimeSeriesCollection result = new TimeSeriesCollection();
			MySqlConnection sqlConnection = null;
			MySqlDataReader sqlDataReader = null;
			MySqlCommand sqlCommand = null;
			string query = null;

			try
			{
				StringBuilder queryStr = new StringBuilder();

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				queryStr.Append("select symbol,asof,total_stockholder_equity from balancesheet where symbol=@symbol").Append(" ");
				queryStr.Append(" and period=").Append((period.Equals(BalanceSheet.PeriodType.Annual) ? 0 : 1)).Append(" order by asof desc;");

				query = queryStr.ToString();
				sqlCommand = new MySqlCommand(query, sqlConnection);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", symbol);

				sqlDataReader = sqlCommand.ExecuteReader();
				while (sqlDataReader.Read())
				{
					TimeSeriesElement timeSeriesElement = new TimeSeriesElement();
					timeSeriesElement.Symbol = sqlDataReader.GetString(0);
					timeSeriesElement.AsOf = sqlDataReader.GetDateTime(1);
					timeSeriesElement.Type = TimeSeriesElement.ElementType.OTHER;
					// Tagged OTHER with this name, since consumers must read OtherType to
					// recognise the series.
					timeSeriesElement.OtherType = "TotalStockholderEquity";
					if (sqlDataReader.IsDBNull(2) == false) timeSeriesElement.Value = sqlDataReader.GetDouble(2); else continue;
					result.Add(timeSeriesElement);
				}

				return result;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				return null;
			}
			finally
			{
				if (sqlCommand != null) sqlCommand.Dispose();
				if (sqlDataReader != null) sqlDataReader.Close();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion

		#region InsertBalanceSheets
		/// <summary>
		/// Replaces the stored rows for each given sheet inside one transaction: every matching row
		/// is deleted first, then each sheet is inserted with a shared modified stamp. Returns
		/// false for a null list or on any error, true after the commit; an empty list commits
		/// nothing and returns true.
		/// </summary>
		public static bool InsertBalanceSheets(List<BalanceSheet> balanceSheets)
		{
			MySqlConnection sqlConnection = null;
			MySqlTransaction sqlTransaction = null;
			string query = null;

			try
			{
				// A null list is rejected before any connection is opened.
				if (balanceSheets == null) return false;
				// Taken once, so every row written by this call carries the same modified value
				// and can be found together by CheckBalanceSheetModifiedOn.
				DateTime modified = DateTime.Now;

				sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
				// All deletes and inserts below run on this one transaction, so they become
				// visible together only at the commit.
				sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

				// Deleting rows with the same symbol, asof and period first means the inserts
				// replace existing sheets instead of adding duplicates.
				DeleteBalanceSheets(balanceSheets, sqlConnection, sqlTransaction);
				for (int i = 0; i < balanceSheets.Count; i++)
				{
					BalanceSheet balanceSheet = balanceSheets[i];

					StringBuilder queryStr = new StringBuilder();
					queryStr.Append("insert into balancesheet (symbol,asof,long_term_debt,other_liabilities,deferred_long_term_liabilities,minority_interest,negative_goodwill,total_stockholder_equity,inventory,property_plant_and_equipment,intangible_assets,accumulated_amortization,goodwill,period,total_assets,total_current_assets,total_liabilities,total_current_liabilities,cash_and_cash_equivalents,modified) ");
					queryStr.Append("values(");
					queryStr.Append("@symbol").Append(",");
					queryStr.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(balanceSheet.AsOf)).Append("'").Append(",");

					// NaN marks a missing value and is written as SQL null; other values use the
					// invariant culture so 1234.5 becomes "1234.5" and not "1234,5" under a
					// comma-decimal culture.
					if (Double.IsNaN(balanceSheet.LongTermDebt) == false) queryStr.Append(balanceSheet.LongTermDebt.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.OtherLiabilities) == false) queryStr.Append(balanceSheet.OtherLiabilities.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.DeferredLongTermLiabilities) == false) queryStr.Append(balanceSheet.DeferredLongTermLiabilities.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.MinorityInterest) == false) queryStr.Append(balanceSheet.MinorityInterest.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.NegativeGoodwill) == false) queryStr.Append(balanceSheet.NegativeGoodwill.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.TotalStockHolderEquity) == false) queryStr.Append(balanceSheet.TotalStockHolderEquity.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.Inventory) == false) queryStr.Append(balanceSheet.Inventory.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.PropertyPlantAndEquipment) == false) queryStr.Append(balanceSheet.PropertyPlantAndEquipment.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.IntangibleAssets) == false) queryStr.Append(balanceSheet.IntangibleAssets.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.AccumulatedAmortization) == false) queryStr.Append(balanceSheet.AccumulatedAmortization.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.Goodwill) == false) queryStr.Append(balanceSheet.Goodwill.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");

					// Same period encoding as the readers: Annual is 0 and anything else is 1.
					queryStr.Append(BalanceSheet.PeriodType.Annual.Equals(balanceSheet.Period) ? 0 : 1).Append(",");

					if (Double.IsNaN(balanceSheet.TotalAssets) == false) queryStr.Append(balanceSheet.TotalAssets.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.TotalCurrentAssets) == false) queryStr.Append(balanceSheet.TotalCurrentAssets.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.TotalLiabilities) == false) queryStr.Append(balanceSheet.TotalLiabilities.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.TotalCurrentLiabilities) == false) queryStr.Append(balanceSheet.TotalCurrentLiabilities.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");
					if (Double.IsNaN(balanceSheet.CashAndCashEquivalents) == false) queryStr.Append(balanceSheet.CashAndCashEquivalents.ToString(CultureInfo.InvariantCulture)).Append(","); else queryStr.Append("null").Append(",");

					// The shared stamp from the start of the call, formatted with the same helper
					// used by CheckBalanceSheetModifiedOn.
					queryStr.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(modified)).Append("'");
					queryStr.Append(")");

					query = queryStr.ToString();
					// Each insert is bound to the open transaction; the command is disposed right
					// after it runs.
					MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
					sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
					sqlCommand.Parameters.AddWithValue("@symbol", balanceSheet.Symbol);
					sqlCommand.ExecuteNonQuery();
					sqlCommand.Dispose();
				}

				// Reached only when every delete and insert call returned without throwing.
				sqlTransaction.Commit();
				return true;
			}
			catch (Exception Ex)
			{
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				// The last built statement is logged to help trace which row failed.
				MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + query + "'");
				return false;
			}
			finally
			{
				// Disposing an uncommitted transaction discards its work, so a failure before the
				// commit leaves the table as it was.
				if (sqlTransaction != null) sqlTransaction.Dispose();
				if (sqlConnection != null) sqlConnection.Close();
			}
		}
		#endregion
		#endregion

		#region Private Methods

		#region DeleteBalanceSheets
		/// <summary>
		/// Deletes the stored row for each sheet in order, using the caller's connection and
		/// transaction; it returns true regardless of each delete's result.
		/// </summary>
		private static bool DeleteBalanceSheets(List<BalanceSheet> balanceSheets, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			for (int i = 0; i < balanceSheets.Count; i++)
			{
				DeleteBalanceSheet(balanceSheets[i], sqlConnection, sqlTransaction);
			}

			return true;
		}
		#endregion

		#region DeleteBalanceSheet
		/// <summary>
		/// Deletes the row matching the sheet's symbol, asof and period on the shared transaction.
		/// On failure it rolls back that transaction, logs the error and query, and returns false
		/// instead of throwing.
		/// </summary>
		private static bool DeleteBalanceSheet(BalanceSheet balanceSheet, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
		{
			StringBuilder sqlBuilder = new StringBuilder();
			string query = null;

			try
			{
				sqlBuilder.Append("delete from balancesheet where ");
				sqlBuilder.Append("symbol=@symbol");
				sqlBuilder.Append(" and ");
				sqlBuilder.Append("asof='").Append(Utility.DateTimeToStringYYYYHMMHDD(balanceSheet.AsOf)).Append("'");
				// Uses the same 0/1 period encoding as the insert, so the delete targets exactly
				// the row the insert will recreate.
				sqlBuilder.Append(" and period=").Append(BalanceSheet.PeriodType.Annual.Equals(balanceSheet.Period) ? 0 : 1);
				query = sqlBuilder.ToString();

				MySqlCommand sqlCommand = new MySqlCommand(query, sqlConnection, sqlTransaction);
				sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
				sqlCommand.Parameters.AddWithValue("@symbol", balanceSheet.Symbol);
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
				return true;
			}
			catch (Exception Ex)
			{
				// Rolls back the caller's whole transaction, undoing earlier deletes from the same
				// batch.
				sqlTransaction.Rollback();
				MDTrace.WriteLine(LogLevel.DEBUG, Ex);
				if (query != null) MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + query);
				return false;
			}
			finally { }
		}
		#endregion

		#endregion
	}
}
