/*
 * Stores and reads fundamental snapshots of a symbol in the market_data source. The three
 * single-snapshot getters differ only in their SQL and all go through ReadFundamental, which maps
 * columns to properties by position, so the COLUMNS list, the read indexes and the insert's value
 * array must keep one order. GetEPS runs its own grouped query, and InsertFundamental replaces a
 * snapshot through a delete and an insert in one transaction. Each call opens and closes its own
 * connection, logs any exception at DEBUG and answers null or false instead of throwing.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Data access for the fundamentals table: one snapshot per symbol and as-of date. A NULL figure reads as NaN
    /// and a NaN figure is written as NULL; modified holds the day the row was stored.
    /// </summary>
    public class FundamentalDA
    {
        /// <summary>
        /// Positions matter: 0 symbol, 1 asof, 2 source, 3 next_earnings_date and 7 volume are read
        /// with their own types, and 4 to 30 as doubles; InsertFundamental lists its values in this
        /// order and appends modified as a 32nd value. Adding a column means changing this list,
        /// the values array, and the figures array size and loop bound together.
        /// </summary>
        private static readonly string COLUMNS = "symbol,asof,source,next_earnings_date,beta,low52,high52,volume,market_cap,pe,eps,peg,return_on_assets,return_on_equity,total_cash,total_debt,shares_outstanding,revenue,revenue_per_share,qtrly_revenue_growth,gross_profit,ebitda,net_income_available_to_common,book_value_per_share,operating_cashflow,leveraged_free_cashflow,equity,trailing_pe,enterprise_value,ebit,debt_to_equity";

        private FundamentalDA()
        {
        }

        /// <summary>
        /// The newest snapshot of the symbol, or null.
        /// </summary>
        public static Fundamental GetFundamental(string symbol)
        {
            // DateTime.MaxValue.Date as the upper bound leaves every as-of date in range.
            return GetFundamentalMaxDate(symbol, DateTime.MaxValue.Date);
        }

        /// <summary>
        /// The newest snapshot of the symbol dated on or before maxDate, or null.
        /// </summary>
        public static Fundamental GetFundamentalMaxDate(string symbol, DateTime maxDate)
        {
            // ReadFundamental binds maxDate, date part only, as @date.
            return ReadFundamental("select " + COLUMNS + " from fundamentals where symbol=@symbol and asof<=@date order by asof desc limit 1", symbol, maxDate);
        }

        /// <summary>
        /// The newest snapshot of the symbol stored on the day of modified, or null.
        /// </summary>
        public static Fundamental GetFundamental(string symbol, DateTime modified)
        {
            // The same @date parameter is compared with modified here; when several snapshots were
            // stored that day, the newest as-of date wins.
            return ReadFundamental("select " + COLUMNS + " from fundamentals where symbol=@symbol and modified=@date order by asof desc limit 1", symbol, modified);
        }

        /// <summary>
        /// Whether a snapshot of the symbol was stored on the day of modified.
        /// </summary>
        public static bool CheckFundamentalModifiedOn(string symbol, DateTime modified)
        {
            // Any read error also comes back as null, so it shows up here as false.
            return null != GetFundamental(symbol, modified);
        }

        /// <summary>
        /// The symbol's reported EPS up to asOf, newest first: one element per distinct EPS, dated at the last
        /// snapshot that carried it. Null on error.
        /// </summary>
        public static TimeSeriesCollection GetEPS(string symbol, DateTime asOf)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            TimeSeriesCollection timeSeries = new TimeSeriesCollection();

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Grouping by eps folds snapshots with the same EPS into one row dated at
                // max(asof). With 1.20 on Jan 10 and Feb 10 and 1.50 on Mar 10, the result is Mar
                // 10 1.50 then Feb 10 1.20; if 1.20 returns later, both periods merge into the
                // later date.
                sqlCommand = new MySqlCommand("select max(asof),eps from fundamentals where symbol=@symbol and asof<=@date and eps is not null group by eps order by 1 desc", sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.Parameters.AddWithValue("@date", asOf.Date);
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    TimeSeriesElement element = new TimeSeriesElement();
                    element.Symbol = symbol;
                    element.AsOf = sqlReader.GetDateTime(0);
                    element.Type = TimeSeriesElement.ElementType.EPS;
                    // No NULL check is needed here because the query excludes rows with a NULL
                    // eps.
                    element.Value = sqlReader.GetDouble(1);
                    timeSeries.Add(element);
                }
                // No matching rows give an empty collection; null means an error.
                return timeSeries;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        /// <summary>
        /// Stores the snapshot, replacing a stored one of the same symbol and as-of date.
        /// </summary>
        public static bool InsertFundamental(Fundamental fundamental)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;

            try
            {
                // The order follows COLUMNS, so values[0] and values[1] are the symbol and as-of
                // date the delete keys on; the last value, today's date, fills modified.
                object[] values = { fundamental.Symbol, fundamental.AsOf.Date, fundamental.Source, fundamental.NextEarningsDate.Date, fundamental.Beta, fundamental.Low52, fundamental.High52,
                    fundamental.Volume, fundamental.MarketCap, fundamental.PE, fundamental.EPS, fundamental.PEG, fundamental.ReturnOnAssets, fundamental.ReturnOnEquity, fundamental.TotalCash,
                    fundamental.TotalDebt, fundamental.SharesOutstanding, fundamental.Revenue, fundamental.RevenuePerShare, fundamental.QtrlyRevenueGrowth, fundamental.GrossProfit, fundamental.EBITDA,
                    fundamental.NetIncomeAvailableToCommon, fundamental.BookValuePerShare, fundamental.OperatingCashflow, fundamental.LeveragedFreeCashflow, fundamental.Equity, fundamental.TrailingPE,
                    fundamental.EnterpriseValue, fundamental.EBIT, fundamental.DebtToEquity, DateTime.Now.Date };
                string[] parameters = new string[values.Length];
                // Names @p0 to @p31 line up with the 32 values by index.
                for (int index = 0; index < values.Length; index++) parameters[index] = "@p" + index;

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted, "");
                // Both statements get all 32 parameters, though the delete refers only to @p0 and
                // @p1; the delete and the insert share the transaction.
                foreach (string sql in new string[] { "delete from fundamentals where symbol=@p0 and asof=@p1",
                                                      "insert into fundamentals (" + COLUMNS + ",modified) values(" + String.Join(",", parameters) + ")" })
                {
                    using (MySqlCommand sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction))
                    {
                        sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                        for (int index = 0; index < values.Length; index++)
                        {
                            // Only a boxed double that is NaN turns into NULL; values of other
                            // types pass as they are.
                            sqlCommand.Parameters.AddWithValue(parameters[index], (values[index] is double && double.IsNaN((double)values[index])) ? DBNull.Value : values[index]);
                        }
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return false;
            }
            finally
            {
                // An uncommitted transaction rolls back on Dispose, so a failed insert restores
                // any deleted snapshot.
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }

        private static Fundamental ReadFundamental(string sql, string symbol, DateTime date)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;

            try
            {
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.Parameters.AddWithValue("@date", date.Date);
                sqlReader = sqlCommand.ExecuteReader();
                if (!sqlReader.Read()) return null;

                Fundamental fundamental = new Fundamental();
                fundamental.Symbol = sqlReader.GetString(0);
                fundamental.AsOf = sqlReader.GetDateTime(1);
                if (!sqlReader.IsDBNull(2)) fundamental.Source = sqlReader.GetString(2);
                // A NULL next earnings date becomes Utility.Epoch rather than staying at the
                // default.
                fundamental.NextEarningsDate = sqlReader.IsDBNull(3) ? Utility.Epoch : sqlReader.GetDateTime(3);
                // Volume is read as a 64-bit integer and stays at its default when NULL; the loop
                // below skips index 7 for this reason.
                if (!sqlReader.IsDBNull(7)) fundamental.Volume = sqlReader.GetInt64(7);
                // Sized 31 so an index equals the column position; slots 0 to 3 and 7 stay unused.
                double[] figures = new double[31];
                // NULL figures become NaN, the same convention InsertFundamental reverses on
                // write.
                for (int index = 4; index < 31; index++) if (7 != index) figures[index] = sqlReader.IsDBNull(index) ? double.NaN : sqlReader.GetDouble(index);
                fundamental.Beta = figures[4];
                fundamental.Low52 = figures[5];
                fundamental.High52 = figures[6];
                fundamental.MarketCap = figures[8];
                fundamental.PE = figures[9];
                fundamental.EPS = figures[10];
                fundamental.PEG = figures[11];
                fundamental.ReturnOnAssets = figures[12];
                fundamental.ReturnOnEquity = figures[13];
                fundamental.TotalCash = figures[14];
                fundamental.TotalDebt = figures[15];
                fundamental.SharesOutstanding = figures[16];
                fundamental.Revenue = figures[17];
                fundamental.RevenuePerShare = figures[18];
                fundamental.QtrlyRevenueGrowth = figures[19];
                fundamental.GrossProfit = figures[20];
                fundamental.EBITDA = figures[21];
                fundamental.NetIncomeAvailableToCommon = figures[22];
                fundamental.BookValuePerShare = figures[23];
                fundamental.OperatingCashflow = figures[24];
                fundamental.LeveragedFreeCashflow = figures[25];
                fundamental.Equity = figures[26];
                fundamental.TrailingPE = figures[27];
                fundamental.EnterpriseValue = figures[28];
                fundamental.EBIT = figures[29];
                fundamental.DebtToEquity = figures[30];
                return fundamental;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        }
    }
}
