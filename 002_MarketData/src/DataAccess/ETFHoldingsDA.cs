/*
 * Reads and writes the etfholdings table of the "market_data" data source through static methods
 * that each open their own connection from SqlUtils and close it in a finally block. The readers
 * return the distinct ETF symbols, or ETFHolding rows matched by exact ETF symbol, by a substring
 * of the holding symbol, or by a substring of the company name, ordered by percentage of assets
 * from largest to smallest. InsertOrUpdate replaces an ETF's holdings inside one transaction: it
 * deletes the existing rows of each ETF symbol named by the input, then inserts every holding with
 * one shared modified timestamp, and commits only at the end. Failures are logged at DEBUG level
 * and reported as null or false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MarketData.Utils;
using MarketData.MarketDataModel;
using MySql.Data.MySqlClient;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Holds only static methods; the private constructor keeps callers from creating instances.
    /// </summary>
    public class ETFHoldingsDA
    {
        private ETFHoldingsDA()
        { 
        }

        /// <summary>
        /// Returns each distinct etf_symbol once, sorted ascending. An empty table gives an empty
        /// list, while any exception gives null, so callers must tell the two apart.
        /// </summary>
        public static List<string> GetETFSymbols()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            List<string> ret = new List<string>();
            string sqlString = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select distinct(etf_symbol) from etfholdings ");
                // "order by 1" sorts on the first selected column, which is the symbol itself.
                stringBuilder.Append(" order by 1 asc");
                sqlString = stringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    ret.Add(sqlDataReader.GetString(0));
                }

                return ret;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                // Runs whether the query succeeded or threw; each null check covers a failure that
                // happened before that object was created.
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Reports whether any row exists for the symbol by counting them. A null symbol, an empty
        /// result or an exception all read as false. It opens its own connection, so it runs
        /// outside any transaction the caller holds.
        /// </summary>
        static private bool HaveETFHoldings(string etfSymbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            ETFHoldings etfHoldings = new ETFHoldings();
            string sqlString = null;

            try
            {
                if (etfSymbol == null) return false;
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select count(*) from etfholdings ");
                stringBuilder.Append("where etf_symbol=@etf_symbol");
                sqlString = stringBuilder.ToString();

                MySqlCommand sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@etf_symbol", etfSymbol);
                sqlDataReader = sqlCommand.ExecuteReader();

                if (!sqlDataReader.Read()) return false;
                int ret = sqlDataReader.GetInt32(0);
                sqlCommand.Dispose();
                // count(*) yields one row; any nonzero count, for example 3, gives true, and 0
                // gives false.
                return (ret == 0 ? false : true);

            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Deletes every row for the symbol on the caller's connection and transaction, so the
        /// delete only takes effect if the caller commits. A null symbol is bound as an empty
        /// string. On an exception it logs and returns false, and the transaction is left open for
        /// the caller to deal with.
        /// </summary>
        static private bool DeleteETFHoldings(string etfSymbol, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            string sqlString = null;
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("delete from etfholdings ");
                stringBuilder.Append("where etf_symbol=@etf_symbol");
                sqlString = stringBuilder.ToString();

                MySqlCommand sqlCommand = new MySqlCommand(sqlString, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@etf_symbol", etfSymbol ?? "");
                sqlCommand.ExecuteNonQuery();
                sqlCommand.Dispose();
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Replaces the stored holdings of each ETF named in the input with the input rows; rows of
        /// ETFs not named in the input are left as they are. Null or empty input returns false
        /// before any connection is opened.
        /// </summary>
        static public bool InsertOrUpdate(ETFHoldings etfHoldings)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            string sqlString = null;

            try
            {
                if (etfHoldings == null || etfHoldings.Count == 0) return false;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The deletes and inserts below all run in this ReadCommitted transaction, so
                // their effect depends on the Commit at the end.
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");

                // The symbols returned by the collection decide which ETFs have their existing
                // rows cleared before the inserts.
                List<string> etfSymbols = etfHoldings.GetETFSymbols();
                // Taken once before the loop so every inserted row gets the same modified value.
                DateTime currentDateTime = DateTime.Now;

                foreach (string etfSymbol in etfSymbols)
                {
                    // The existence check runs on a separate connection; the delete itself runs
                    // inside the transaction. A failed delete abandons the whole update.
                    if (HaveETFHoldings(etfSymbol) && !DeleteETFHoldings(etfSymbol, sqlConnection, sqlTransaction)) return false;

                }

                // Each holding is inserted with its own command in the same transaction. Any
                // exception jumps to the catch before Commit, so Commit runs only after every
                // insert has succeeded.
                for (int ii = 0; ii < etfHoldings.Count; ++ii)
                {
                    ETFHolding etfHolding = etfHoldings[ii];
                    StringBuilder stringBuilder = new StringBuilder();
                    // Values are written into the SQL text as literals, with strings formatted by
                    // SqlUtils.ToSqlString, rather than bound as parameters.
                    stringBuilder.Append("insert into ETFHoldings(etf_symbol,holding_symbol,holding_symbol_sc,pcnt_of_assets,company,modified)values(");
                    stringBuilder.Append(SqlUtils.ToSqlString(etfHolding.ETFSymbol)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(etfHolding.HoldingSymbol)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(etfHolding.HoldingSymbolShareClass)).Append(",");
                    // The percentage is appended with invariant culture formatting.
                    stringBuilder.Append(etfHolding.PercentOfAssets.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(etfHolding.HoldingCompanyName)).Append(",");
                    // The modified column receives the shared timestamp formatted by
                    // Utility.DateTimeToStringYYYYHMMHDD.
                    stringBuilder.Append(SqlUtils.ToSqlString(Utility.DateTimeToStringYYYYHMMHDD(currentDateTime)));
                    stringBuilder.Append(")");
                    sqlString = stringBuilder.ToString();

                    MySqlCommand sqlCommand = new MySqlCommand(sqlString, sqlConnection, sqlTransaction);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                    sqlCommand.Dispose();
                }

                // Only reached after all deletes and inserts have run without an exception or a
                // false return.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception e0)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e0);
                return false;
            }
            finally
            {
                // If Commit was not reached, nothing here commits the pending work.
                if (sqlConnection != null) sqlConnection.Close();
                if (sqlTransaction != null) sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Loads all holdings of one ETF, largest pcnt_of_assets first. A null symbol is bound as
        /// an empty string. No match gives an empty collection, and an exception gives null.
        /// </summary>
        static public ETFHoldings GetETFHoldings(string etfSymbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            ETFHoldings etfHoldings = new ETFHoldings();
            string sqlString = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select etf_symbol,holding_symbol,holding_symbol_sc,pcnt_of_assets,company,modified from etfholdings ");
                stringBuilder.Append("where etf_symbol=@etf_symbol");
                stringBuilder.Append(" order by pcnt_of_assets desc");
                sqlString = stringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@etf_symbol", etfSymbol ?? "");
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    ETFHolding etfHolding = new ETFHolding();
                    // The ordinals 0 to 5 follow the order of the select list, so the select and
                    // these reads must change together.
                    etfHolding.ETFSymbol = sqlDataReader.GetString(0);
                    etfHolding.HoldingSymbol = sqlDataReader.GetString(1);
                    etfHolding.HoldingSymbolShareClass = sqlDataReader.GetString(2);
                    etfHolding.PercentOfAssets = sqlDataReader.GetDouble(3);
                    etfHolding.HoldingCompanyName = sqlDataReader.GetString(4);
                    etfHolding.Modified = sqlDataReader.GetDateTime(5);
                    etfHoldings.Add(etfHolding);
                }

                return etfHoldings;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }


        /// <summary>
        /// Finds holdings whose holding_symbol contains the argument anywhere, across all ETFs,
        /// largest pcnt_of_assets first. No match gives an empty collection, and an exception gives
        /// null.
        /// </summary>
        static public ETFHoldings GetETFHoldingsWithExposureToSymbolLike(string holdingSymbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            ETFHoldings etfHoldings = new ETFHoldings();
            string sqlString = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select etf_symbol,holding_symbol,holding_symbol_sc,pcnt_of_assets,company,modified from etfholdings ");
                stringBuilder.Append("where holding_symbol like @holding_symbol");
                stringBuilder.Append(" order by pcnt_of_assets desc");
                sqlString = stringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // The value is wrapped in % wildcards, so "AA" becomes "%AA%" and matches both
                // "AA" and "AAPL". A null argument concatenates as empty, giving "%%", which
                // matches every non-null symbol. Any % or _ inside the argument also acts as a
                // LIKE wildcard.
                sqlCommand.Parameters.AddWithValue("@holding_symbol", "%" + holdingSymbol + "%");
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    ETFHolding etfHolding = new ETFHolding();
                    etfHolding.ETFSymbol = sqlDataReader.GetString(0);
                    etfHolding.HoldingSymbol = sqlDataReader.GetString(1);
                    etfHolding.HoldingSymbolShareClass = sqlDataReader.GetString(2);
                    etfHolding.PercentOfAssets = sqlDataReader.GetDouble(3);
                    etfHolding.HoldingCompanyName = sqlDataReader.GetString(4);
                    etfHolding.Modified = sqlDataReader.GetDateTime(5);
                    etfHoldings.Add(etfHolding);
                }

                return etfHoldings;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }


        /// <summary>
        /// Same search as the holding-symbol version, but it matches the company column, so a
        /// partial company name finds every ETF holding that company.
        /// </summary>
        static public ETFHoldings GetETFHoldingsWithExposureToCompanyLike(string searchValue)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            ETFHoldings etfHoldings = new ETFHoldings();
            string sqlString = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select etf_symbol,holding_symbol,holding_symbol_sc,pcnt_of_assets,company,modified from etfholdings ");
                stringBuilder.Append("where company like @company");
                stringBuilder.Append(" order by pcnt_of_assets desc");
                sqlString = stringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                // "Apple" becomes "%Apple%"; a null value becomes "%%" and matches every non-null
                // company.
                sqlCommand.Parameters.AddWithValue("@company", "%" + searchValue + "%");
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    ETFHolding etfHolding = new ETFHolding();
                    etfHolding.ETFSymbol = sqlDataReader.GetString(0);
                    etfHolding.HoldingSymbol = sqlDataReader.GetString(1);
                    etfHolding.HoldingSymbolShareClass = sqlDataReader.GetString(2);
                    etfHolding.PercentOfAssets = sqlDataReader.GetDouble(3);
                    etfHolding.HoldingCompanyName = sqlDataReader.GetString(4);
                    etfHolding.Modified = sqlDataReader.GetDateTime(5);
                    etfHoldings.Add(etfHolding);
                }

                return etfHoldings;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }
    }
}
