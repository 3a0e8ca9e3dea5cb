/*
 * Reads and writes cash flow statements in the cashflowstatement table of the market_data source,
 * keyed by symbol, as-of date and period. Period is stored as 0 for Annual and 1 for any other
 * PeriodType. The read methods each open their own connection and map the thirteen selected
 * columns onto a CashflowStatement, skipping any nullable column that is NULL.
 * GetCashflowStatement(symbol, periodType) first asks GetLatestCashflowStatementDate for the
 * newest date, then reads the row at exactly that date. InsertCashflowStatement replaces rows
 * inside one transaction: it deletes every matching key, then inserts each statement stamped with
 * the current time as modified. Errors are logged at debug level and become null, false, a
 * possibly partial list or a preset date.
 */
using HtmlAgilityPack;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace MarketData.DataAccess
{
    public class CashflowStatementDA
    {
        /// <summary>
        /// The class has only static members, and the private constructor stops it from being
        /// instantiated.
        /// </summary>
        private CashflowStatementDA()
        {
        }

        /// <summary>
        /// Returns the newest statement of the given period whose as-of date is on or before asof.
        /// It returns null when none exists or the query fails. Example: with rows at dates D1 &lt;
        /// D2, an asof between them returns the D1 row, and an asof equal to D2 returns the D2 row.
        /// </summary>
        public static CashflowStatement GetCashflowStatementOnOrBefore(string symbol, DateTime asof, CashflowStatement.PeriodType periodType)
        {

            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select symbol,asof,depreciation_and_amortization,deferred_income_taxes,stock_based_compensation,accounts_receivable,inventory,accounts_payable,accrued_liabilities,operating_cashflow,free_cashflow,period,modified from cashflowstatement where symbol=");
                sb.Append("@symbol").Append(" ");
                // Period is written into the SQL as a literal: 0 for Annual and 1 for every other
                // PeriodType, the same mapping InsertCashflowStatement uses when storing.
                sb.Append("and period=").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append(" ");
                // The date is embedded as a quoted string from Utility.DateTimeToStringYYYYHMMHDD.
                // Only the symbol is a bound parameter, and a null symbol binds as NULL and
                // matches nothing.
                sb.Append("and asof<=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("'");
                // Descending order with limit 1 keeps only the closest date that is on or before
                // asof.
                sb.Append(" order by asof desc");
                sb.Append(" limit 1").Append(";");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // No matching row gives null rather than an empty statement.
                if (!sqlReader.Read())
                    return null;
                // Symbol and AsOf are read without a NULL check. Columns 2 to 12 are assigned only
                // when not NULL, so a NULL leaves the field at whatever CashflowStatement starts
                // with.
                CashflowStatement cashflowStatement = new CashflowStatement();
                cashflowStatement.Symbol = sqlReader.GetString(0);
                cashflowStatement.AsOf = sqlReader.GetDateTime(1);
                if (!sqlReader.IsDBNull(2))
                    cashflowStatement.DepreciationAndAmortization = sqlReader.GetDouble(2);
                if (!sqlReader.IsDBNull(3))
                    cashflowStatement.DeferredIncomeTaxes = sqlReader.GetDouble(3);
                if (!sqlReader.IsDBNull(4))
                    cashflowStatement.StockBasedCompensation = sqlReader.GetDouble(4);
                if (!sqlReader.IsDBNull(5))
                    cashflowStatement.AccountsReceivable = sqlReader.GetDouble(5);
                if (!sqlReader.IsDBNull(6))
                    cashflowStatement.Inventory = sqlReader.GetDouble(6);
                if (!sqlReader.IsDBNull(7))
                    cashflowStatement.AccountsPayable = sqlReader.GetDouble(7);
                if (!sqlReader.IsDBNull(8))
                    cashflowStatement.AccruedLiabilities = sqlReader.GetDouble(8);
                if (!sqlReader.IsDBNull(9))
                    cashflowStatement.OperatingCashflow = sqlReader.GetDouble(9);
                if (!sqlReader.IsDBNull(10))
                    cashflowStatement.FreeCashflow = sqlReader.GetDouble(10);
                // Any stored period other than 0 reads back as Quarterly.
                if (!sqlReader.IsDBNull(11))
                    cashflowStatement.Period = sqlReader.GetInt32(11) == 0 ? CashflowStatement.PeriodType.Annual : CashflowStatement.PeriodType.Quarterly;
                if (!sqlReader.IsDBNull(12))
                    cashflowStatement.Modified = sqlReader.GetDateTime(12);
                return cashflowStatement;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }

        }

        /// <summary>
        /// Returns true when at least one row for the symbol and period has modified equal to the
        /// formatted date. It returns false on no match and also on any error.
        /// InsertCashflowStatement stamps modified through the same formatter, so a value taken
        /// from an insert's timestamp compares in the same form.
        /// </summary>
        public static bool CheckCashflowStatementModifiedOn(string symbol, DateTime modified, CashflowStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select count(*) from cashflowstatement");
                sb.Append(" where symbol=@symbol").Append(" ");
                sb.Append(" and period=").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append("").Append(" ");
                sb.Append("and modified='").Append(Utility.DateTimeToStringYYYYHMMHDD(modified)).Append("'");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // count(*) always yields exactly one row, so the result of Read is not checked
                // before GetInt32.
                sqlReader.Read();
                int result = sqlReader.GetInt32(0);
                return result != 0;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the as-of dates of every stored statement for the symbol and period, oldest
        /// first, or an empty list when there are none. If an error occurs partway, the list holds
        /// the dates read before it.
        /// </summary>
        public static List<DateTime> GetCashflowStatementDates(string symbol, CashflowStatement.PeriodType periodType)
        {
            List<DateTime> result = new List<DateTime>();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select asof from cashflowstatement where symbol=@symbol ");
                // Unlike the other queries, the period number is written inside quotes here.
                sb.Append("and period='").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append("'");
                // order by 1 sorts on the first selected column, asof.
                sb.Append(" order by 1 asc;");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    DateTime date = sqlReader.GetDateTime(0);
                    result.Add(date);
                }
                return result;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return result;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the newest as-of date for the symbol and period, or null when there is none. If
        /// the query throws, the date parsed at the start is returned instead of null, and
        /// GetCashflowStatement then goes on to query for that date.
        /// </summary>
        public static DateTime? GetLatestCashflowStatementDate(string symbol, CashflowStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            // Survives as the result only when the query throws, because max() always produces a
            // row that replaces it.
            DateTime? lastdate = DateTime.Parse("01-01-0001");
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select max(asof) from cashflowstatement");
                sb.Append(" where symbol=@symbol ");
                sb.Append(" and period=").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1);
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // With no matching rows, max() still returns one row, holding NULL, which is
                // mapped to null below.
                if (sqlReader.Read())
                {
                    if (sqlReader.IsDBNull(0))
                        lastdate = null;
                    else
                        lastdate = sqlReader.GetDateTime(0);
                }
                return lastdate;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return lastdate;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the newest statement for the symbol and period in two steps.
        /// GetLatestCashflowStatementDate finds the date, then a second query on its own connection
        /// reads the row with that exact asof. It returns null when there is no date, no row or an
        /// error.
        /// </summary>
        public static CashflowStatement GetCashflowStatement(string symbol, CashflowStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                var latestDate = GetLatestCashflowStatementDate(symbol, periodType);
                // Returning here happens before any connection opens, so the finally block finds
                // every resource still null and does nothing.
                if (!(latestDate.HasValue))
                    return null;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select symbol,asof,depreciation_and_amortization,deferred_income_taxes,stock_based_compensation,accounts_receivable,inventory,accounts_payable,accrued_liabilities,operating_cashflow,free_cashflow,period,modified from cashflowstatement where symbol=");
                sb.Append("@symbol").Append(" ");
                sb.Append("and period=").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append(" ");
                // The row is matched exactly on the formatted form of the date returned by the
                // first query.
                sb.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(latestDate.Value)).Append("'").Append(";");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (!sqlReader.Read())
                    return null;
                // Uses the same column-to-field mapping as GetCashflowStatementOnOrBefore: NULL
                // columns from index 2 on are skipped.
                CashflowStatement cashflowStatement = new CashflowStatement();
                cashflowStatement.Symbol = sqlReader.GetString(0);
                cashflowStatement.AsOf = sqlReader.GetDateTime(1);
                if (!sqlReader.IsDBNull(2))
                    cashflowStatement.DepreciationAndAmortization = sqlReader.GetDouble(2);
                if (!sqlReader.IsDBNull(3))
                    cashflowStatement.DeferredIncomeTaxes = sqlReader.GetDouble(3);
                if (!sqlReader.IsDBNull(4))
                    cashflowStatement.StockBasedCompensation = sqlReader.GetDouble(4);
                if (!sqlReader.IsDBNull(5))
                    cashflowStatement.AccountsReceivable = sqlReader.GetDouble(5);
                if (!sqlReader.IsDBNull(6))
                    cashflowStatement.Inventory = sqlReader.GetDouble(6);
                if (!sqlReader.IsDBNull(7))
                    cashflowStatement.AccountsPayable = sqlReader.GetDouble(7);
                if (!sqlReader.IsDBNull(8))
                    cashflowStatement.AccruedLiabilities = sqlReader.GetDouble(8);
                if (!sqlReader.IsDBNull(9))
                    cashflowStatement.OperatingCashflow = sqlReader.GetDouble(9);
                if (!sqlReader.IsDBNull(10))
                    cashflowStatement.FreeCashflow = sqlReader.GetDouble(10);
                if (!sqlReader.IsDBNull(11))
                    cashflowStatement.Period = sqlReader.GetInt32(11) == 0 ? CashflowStatement.PeriodType.Annual : CashflowStatement.PeriodType.Quarterly;
                if (!sqlReader.IsDBNull(12))
                    cashflowStatement.Modified = sqlReader.GetDateTime(12);
                return cashflowStatement;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Returns the statement whose as-of date equals asof once formatted, for the given period.
        /// It returns null when no row matches or the query fails. Delete and insert format the
        /// date the same way, so a date used to store a row finds that row again.
        /// </summary>
        public static CashflowStatement GetCashflowStatement(string symbol, DateTime asof, CashflowStatement.PeriodType periodType)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            String sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sb.Append("select symbol,asof,depreciation_and_amortization,deferred_income_taxes,stock_based_compensation,accounts_receivable,inventory,accounts_payable,accrued_liabilities,operating_cashflow,free_cashflow,period,modified from cashflowstatement where symbol=");
                sb.Append("@symbol").Append(" ");
                sb.Append("and period=").Append(periodType.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append(" ");
                sb.Append("and asof=").Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(asof)).Append("'").Append(";");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (!sqlReader.Read())
                    return null;
                // Uses the same column-to-field mapping as the other readers, with Symbol and AsOf
                // read unconditionally.
                CashflowStatement cashflowStatement = new CashflowStatement();
                cashflowStatement.Symbol = sqlReader.GetString(0);
                cashflowStatement.AsOf = sqlReader.GetDateTime(1);
                if (!sqlReader.IsDBNull(2))
                    cashflowStatement.DepreciationAndAmortization = sqlReader.GetDouble(2);
                if (!sqlReader.IsDBNull(3))
                    cashflowStatement.DeferredIncomeTaxes = sqlReader.GetDouble(3);
                if (!sqlReader.IsDBNull(4))
                    cashflowStatement.StockBasedCompensation = sqlReader.GetDouble(4);
                if (!sqlReader.IsDBNull(5))
                    cashflowStatement.AccountsReceivable = sqlReader.GetDouble(5);
                if (!sqlReader.IsDBNull(6))
                    cashflowStatement.Inventory = sqlReader.GetDouble(6);
                if (!sqlReader.IsDBNull(7))
                    cashflowStatement.AccountsPayable = sqlReader.GetDouble(7);
                if (!sqlReader.IsDBNull(8))
                    cashflowStatement.AccruedLiabilities = sqlReader.GetDouble(8);
                if (!sqlReader.IsDBNull(9))
                    cashflowStatement.OperatingCashflow = sqlReader.GetDouble(9);
                if (!sqlReader.IsDBNull(10))
                    cashflowStatement.FreeCashflow = sqlReader.GetDouble(10);
                if (!sqlReader.IsDBNull(11))
                    cashflowStatement.Period = sqlReader.GetInt32(11) == 0 ? CashflowStatement.PeriodType.Annual : CashflowStatement.PeriodType.Quarterly;
                if (!sqlReader.IsDBNull(12))
                    cashflowStatement.Modified = sqlReader.GetDateTime(12);
                return cashflowStatement;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();
                if (sqlReader != null)
                    sqlReader.Close();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Replaces the given statements in one ReadCommitted transaction: all matching keys are
        /// deleted first, then each statement is inserted, and the whole batch commits together. It
        /// returns true after the commit. If any step throws, it returns false and the last SQL
        /// built is logged. An empty list commits an empty transaction and returns true, and a null
        /// list throws inside the try and gives false.
        /// </summary>
        public static bool InsertCashflowStatement(List<CashflowStatement> cashflowStatements)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            String sqlStatement = null;
            try
            {
                // The timestamp is taken once before the loop, so every row in this batch gets the
                // same modified value.
                DateTime currentDateTime = DateTime.Now;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
                // Deleting first means storing a statement again replaces its row for that symbol,
                // date and period instead of adding a second one. DeleteCashflowStatement handles
                // its own errors by rolling back the shared transaction. Nothing here removes
                // duplicate keys within the list itself.
                DeleteCashflowStatements(cashflowStatements, sqlConnection, sqlTransaction);
                for (int i = 0; i < cashflowStatements.Count; i++)
                {
                    CashflowStatement cashflowStatement = cashflowStatements[i];
                    StringBuilder sb = new StringBuilder();
                    sb.Append("insert into cashflowstatement (symbol,asof,depreciation_and_amortization,deferred_income_taxes,stock_based_compensation,accounts_receivable,inventory,accounts_payable,accrued_liabilities,operating_cashflow,free_cashflow,period,modified) ");
                    sb.Append("values(");
                    sb.Append("@symbol").Append(",");
                    // The as-of date is embedded as a quoted formatted string, and the symbol is
                    // the only bound parameter.
                    sb.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(cashflowStatement.AsOf)).Append("'").Append(",");
                    // A NaN field is written as SQL NULL. Other values are formatted with the
                    // invariant culture so the decimal separator is '.' whatever the machine's
                    // locale. Example: 1234.5 is written as 1234.5, not 1234,5 under a
                    // comma-decimal culture. The same rule applies to each numeric field below.
                    if (!Double.IsNaN(cashflowStatement.DepreciationAndAmortization))
                        sb.Append(cashflowStatement.DepreciationAndAmortization.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.DeferredIncomeTaxes))
                        sb.Append(cashflowStatement.DeferredIncomeTaxes.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.StockBasedCompensation))
                        sb.Append(cashflowStatement.StockBasedCompensation.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.AccountsReceivable))
                        sb.Append(cashflowStatement.AccountsReceivable.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.Inventory))
                        sb.Append(cashflowStatement.Inventory.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.AccountsPayable))
                        sb.Append(cashflowStatement.AccountsPayable.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.AccruedLiabilities))
                        sb.Append(cashflowStatement.AccruedLiabilities.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.OperatingCashflow))
                        sb.Append(cashflowStatement.OperatingCashflow.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    if (!Double.IsNaN(cashflowStatement.FreeCashflow))
                        sb.Append(cashflowStatement.FreeCashflow.ToString(CultureInfo.InvariantCulture)).Append(",");
                    else
                        sb.Append("null").Append(",");
                    // Period is written as 0 for Annual and 1 otherwise, followed by the batch
                    // timestamp as modified.
                    sb.Append(cashflowStatement.Period.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1).Append(",");
                    sb.Append("'").Append(Utility.DateTimeToStringYYYYHMMHDD(currentDateTime)).Append("'");
                    sb.Append(")");
                    sqlStatement = sb.ToString();
                    // Each insert gets its own command enlisted in the shared transaction, and the
                    // command is disposed right after it runs.
                    MySqlCommand sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                    sqlCommand.Parameters.AddWithValue("@symbol", (object)cashflowStatement.Symbol ?? DBNull.Value);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }
                // The deletes and the inserts become visible together here.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                // The logged SQL is the last insert statement built. It is empty text if the error
                // came before any insert was built.
                MDTrace.WriteLine(LogLevel.DEBUG, "Query was '" + sqlStatement + "'");
                return false;
            }
            finally
            {
                // Disposing a transaction that was never committed discards its uncommitted work.
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Runs DeleteCashflowStatement for each item on the caller's connection and transaction.
        /// It returns true whatever the individual deletes return.
        /// </summary>
        private static bool DeleteCashflowStatements(List<CashflowStatement> cashflowStatements, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            for (int i = 0; i < cashflowStatements.Count; i++)
            {
                DeleteCashflowStatement(cashflowStatements[i], sqlConnection, sqlTransaction);
            }
            return true;
        }

        /// <summary>
        /// Deletes the row matching the statement's symbol, as-of date and period inside the
        /// caller's transaction, then returns true. On error it rolls back that whole transaction,
        /// logs the exception and the SQL, and returns false.
        /// </summary>
        private static bool DeleteCashflowStatement(CashflowStatement cashflowStatement, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            StringBuilder sb = new StringBuilder();
            String sqlStatement = null;
            try
            {
                sb.Append("delete from cashflowstatement where ");
                sb.Append("symbol=@symbol");
                sb.Append(" and ");
                sb.Append("asof='").Append(Utility.DateTimeToStringYYYYHMMHDD(cashflowStatement.AsOf)).Append("'");
                sb.Append(" and period=").Append(cashflowStatement.Period.Equals(CashflowStatement.PeriodType.Annual) ? 0 : 1);
                sqlStatement = sb.ToString();
                MySqlCommand sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)cashflowStatement.Symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();
                return true;
            }
            catch (Exception e)
            {
                // The rollback covers all work done so far in the shared transaction, not just
                // this delete.
                sqlTransaction.Rollback();
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                if (sqlStatement != null)
                    MDTrace.WriteLine(LogLevel.DEBUG, "Query was " + sqlStatement);
                return false;
            }
            finally
            {
            }
        }
    }
}
