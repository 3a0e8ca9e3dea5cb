/*
 * Stores and reads dated snapshots of per-symbol valuation metrics in the valuations table of the
 * "market_data" data source. The readers return the distinct valuation dates newest first, the
 * latest date, or every row for one date gathered into a Valuations collection. AddValuations
 * replaces a whole date inside one transaction: RemoveValuation runs first on that same
 * transaction to delete the date's rows, then one insert per Valuation follows, and Commit is
 * reached only if every statement succeeds. Each public method gets its own connection from
 * SqlUtils.CreateMySqlConnection and closes it in finally. Failures are logged to MDTrace at DEBUG
 * and reported through the return value (null, Utility.Epoch or false), not thrown.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Threading;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Stateless static data-access class. Nothing is cached between calls, so every call costs one
    /// connection and one round trip per statement.
    /// </summary>
    public class ValuationDA
    {
        /// <summary>
        /// Private so the class cannot be instantiated; all access goes through the static methods.
        /// </summary>
        private ValuationDA()
        {
        }

        /// <summary>
        /// Returns each distinct valuation_date, newest first. A table with no rows gives an empty
        /// list, but any exception gives null, so callers must treat null as failure and an empty
        /// list as no data.
        /// </summary>
        public static List<DateTime> GetValuationDates()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            List<DateTime> valuationDates = new List<DateTime>();
            String sql = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                // The connection is used straight away without an Open call here, and the finally
                // block closes it on both the success and the failure path.
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select distinct(valuation_date) ");
                stringBuilder.Append("from valuations ");
                // Descending order puts the latest date at index 0, which is the same value
                // GetLatestValuationDate fetches with max().
                stringBuilder.Append("order by valuation_date desc");
                sql = stringBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    valuationDates.Add(sqlDataReader.GetDateTime(0));
                }

                return valuationDates;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                // Runs after either return. Each handle is checked for null because the exception
                // can occur before the command, reader or connection has been assigned.
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the greatest valuation_date. Utility.Epoch is returned both when the query fails
        /// and when no date could be read, so callers cannot tell those two cases apart.
        /// GetValuation treats Epoch as "no date" and returns null, so passing this result straight
        /// into it yields null in either case.
        /// </summary>
        public static DateTime GetLatestValuationDate()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            // Epoch is the sentinel for "no date". It is also what the catch returns, because this
            // variable is assigned only after a successful read.
            DateTime valuationDate = Utility.Epoch;
            String sql = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                stringBuilder.Append("select max(valuation_date) ");
                stringBuilder.Append("from valuations");
                sql = stringBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                // An aggregate with no group by yields exactly one row, so a single Read is
                // enough. On an empty table that row holds NULL, and GetDateTime then throws,
                // which sends control to the catch and returns Epoch.
                if (sqlDataReader.Read())
                    valuationDate = sqlDataReader.GetDateTime(0);

                return valuationDate;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return valuationDate;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Loads every row stored for one valuation date. Epoch input returns null without touching
        /// the database, and any exception also returns null. A date with no rows returns an empty
        /// collection whose ValuationDate is still set.
        /// </summary>
        public static Valuations GetValuation(DateTime valuationDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            Valuations valuations = new Valuations();
            String sql = null;

            try
            {
                // This return sits inside the try, so the finally block still runs. Every handle
                // is still null at this point, so nothing is closed.
                if (Utility.IsEpoch(valuationDate))
                    return null;

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                StringBuilder stringBuilder = new StringBuilder();

                // The order of this column list fixes the ordinal passed to each GetXxx call
                // below. Inserting, removing or reordering a column means renumbering every read
                // after it. The order also differs from the insert column list in AddValuations
                // (roic_slope and roic_dates come much later here), so the two lists cannot be
                // edited by copying one over the other. The date goes into the SQL as a quoted
                // literal, not as a parameter.
                stringBuilder
                    .Append("select valuation_date,symbol,company,next_earnings_date," +
                        "long_term_debt,revenue,debt_load,roic_avg,bvps_dates,avg_equity_growth,avg_equity_growth_2y,avg_equity_growth_4y," +
                        "eps_dates,avg_eps_growth,avg_eps_growth_2y,avg_eps_growth_4y,revenue_dates,avg_revenue_growth,avg_revenue_growth_2y,avg_revenue_growth_4y," +
                        "avg_freecashflow_growth,avg_operating_cashflow,avg_working_capital,bvps,eps,pe,low_pe,trailing_pe,avg_low_trailing,current_stock_estimate_price,price_estimate_10y," +
                        "todays_price_for_required_return,mos,mos_80,intrinsic_value,rgv,latest_price,upside_pcnt,downside_pcnt,mean_target_price,low_target_price," +
                        "high_target_price,bargain_mos,bargain_mos_80,price_to_book,peg,implied_earnings_growth,beta90,beta2y,roic_slope," +
                        "roic_dates,market_cap,earnings_yield,ebit,enterprise_value,tlb_rank_roic,fundamental_value,net_current_asset_value_per_share,roic_latest,sector,industry,debt_to_equity," +
                        "sec_13,sec_13_filing_date,roc_latest,tlb_rank_roc,operating_earnings,am_rank,acquirers_multiple,dividend_yield,operating_cashflow," +
                        "shares_outstanding,modified ")
                    .Append("from valuations where valuation_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(valuationDate)));

                sql = stringBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();
                // ValuationDate comes from the argument, not from column 0. Column 0 is selected
                // but never read.
                valuations.ValuationDate = valuationDate;

                while (sqlDataReader.Read())
                {
                    Valuation valuation = new Valuation();
                    // symbol, company, debt_load (6), eps_dates (12), revenue_dates (16),
                    // bargain_mos (42), bargain_mos_80 (43) and modified (72) are read without an
                    // IsDBNull check. A NULL in any of them, in any row, throws, and the whole
                    // call returns null rather than skipping that row.
                    valuation.Symbol = sqlDataReader.GetString(1);
                    valuation.Company = sqlDataReader.GetString(2);
                    // A NULL date becomes Utility.Epoch. This mirrors AddValuations, which writes
                    // NULL when the date is Epoch, so the value round-trips.
                    if (!sqlDataReader.IsDBNull(3)) valuation.NextEarningsDate = sqlDataReader.GetDateTime(3); else valuation.NextEarningsDate = Utility.Epoch;
                    // For guarded columns, a NULL leaves the property at whatever value the new
                    // Valuation already holds, because no assignment happens.
                    if (!sqlDataReader.IsDBNull(4)) valuation.LongTermDebt = sqlDataReader.GetDouble(4);
                    if (!sqlDataReader.IsDBNull(5)) valuation.Revenue = sqlDataReader.GetDouble(5);
                    valuation.DebtLoad = sqlDataReader.GetString(6);
                    if (!sqlDataReader.IsDBNull(7)) valuation.AverageROIC = sqlDataReader.GetDouble(7);
                    if (!sqlDataReader.IsDBNull(8)) valuation.BVPSDates = sqlDataReader.GetString(8);
                    if (!sqlDataReader.IsDBNull(9)) valuation.AverageEquityGrowth = sqlDataReader.GetDouble(9);
                    if (!sqlDataReader.IsDBNull(10)) valuation.AverageEquityGrowth2Y = sqlDataReader.GetDouble(10);
                    if (!sqlDataReader.IsDBNull(11)) valuation.AverageEquityGrowth4Y = sqlDataReader.GetDouble(11);
                    valuation.EPSDates = sqlDataReader.GetString(12);
                    if (!sqlDataReader.IsDBNull(13)) valuation.AverageEPSGrowth = sqlDataReader.GetDouble(13);
                    if (!sqlDataReader.IsDBNull(14)) valuation.AverageEPSGrowth2Y = sqlDataReader.GetDouble(14);
                    if (!sqlDataReader.IsDBNull(15)) valuation.AverageEPSGrowth4Y = sqlDataReader.GetDouble(15);
                    valuation.RevenueDates = sqlDataReader.GetString(16);
                    if (!sqlDataReader.IsDBNull(17)) valuation.AverageRevenueGrowth = sqlDataReader.GetDouble(17);
                    if (!sqlDataReader.IsDBNull(18)) valuation.AverageRevenueGrowth2Y = sqlDataReader.GetDouble(18);
                    if (!sqlDataReader.IsDBNull(19)) valuation.AverageRevenueGrowth4Y = sqlDataReader.GetDouble(19);
                    if (!sqlDataReader.IsDBNull(20)) valuation.AverageFreeCashflowGrowth = sqlDataReader.GetDouble(20);
                    if (!sqlDataReader.IsDBNull(21)) valuation.AverageOperatingCashflow = sqlDataReader.GetDouble(21);
                    if (!sqlDataReader.IsDBNull(22)) valuation.AverageWorkingCapital = sqlDataReader.GetDouble(22);
                    if (!sqlDataReader.IsDBNull(23)) valuation.BVPS = sqlDataReader.GetDouble(23);
                    if (!sqlDataReader.IsDBNull(24)) valuation.EPS = sqlDataReader.GetDouble(24);
                    if (!sqlDataReader.IsDBNull(25)) valuation.PE = sqlDataReader.GetDouble(25);
                    if (!sqlDataReader.IsDBNull(26)) valuation.LowPE = sqlDataReader.GetDouble(26);
                    if (!sqlDataReader.IsDBNull(27)) valuation.TrailingPE = sqlDataReader.GetDouble(27);
                    if (!sqlDataReader.IsDBNull(28)) valuation.AverageLowTrailing = sqlDataReader.GetDouble(28);
                    if (!sqlDataReader.IsDBNull(29)) valuation.CurrentStockEstimatePrice = sqlDataReader.GetDouble(29);
                    if (!sqlDataReader.IsDBNull(30)) valuation.PriceEstimate10Y = sqlDataReader.GetDouble(30);
                    if (!sqlDataReader.IsDBNull(31)) valuation.TodaysPriceForRequiredReturn = sqlDataReader.GetDouble(31);
                    if (!sqlDataReader.IsDBNull(32)) valuation.MOS = sqlDataReader.GetDouble(32);
                    if (!sqlDataReader.IsDBNull(33)) valuation.MOS80 = sqlDataReader.GetDouble(33);
                    if (!sqlDataReader.IsDBNull(34)) valuation.IntrinsicValue = sqlDataReader.GetDouble(34);
                    if (!sqlDataReader.IsDBNull(35)) valuation.RGV = sqlDataReader.GetDouble(35);
                    if (!sqlDataReader.IsDBNull(36)) valuation.LatestPrice = sqlDataReader.GetDouble(36);
                    if (!sqlDataReader.IsDBNull(37)) valuation.UpsidePcnt = sqlDataReader.GetDouble(37);
                    if (!sqlDataReader.IsDBNull(38)) valuation.DownsidePcnt = sqlDataReader.GetDouble(38);
                    if (!sqlDataReader.IsDBNull(39)) valuation.MeanTargetPrice = sqlDataReader.GetDouble(39);
                    if (!sqlDataReader.IsDBNull(40)) valuation.LowTargetPrice = sqlDataReader.GetDouble(40);
                    if (!sqlDataReader.IsDBNull(41)) valuation.HighTargetPrice = sqlDataReader.GetDouble(41);
                    // Booleans are read from the same column positions that AddValuations writes
                    // as TRUE/FALSE.
                    valuation.Bargain = sqlDataReader.GetBoolean(42);
                    valuation.Bargain80 = sqlDataReader.GetBoolean(43);
                    if (!sqlDataReader.IsDBNull(44)) valuation.PBVPS = sqlDataReader.GetDouble(44);
                    if (!sqlDataReader.IsDBNull(45)) valuation.PEG = sqlDataReader.GetDouble(45);
                    if (!sqlDataReader.IsDBNull(46)) valuation.ImpliedEarningsGrowth = sqlDataReader.GetDouble(46);
                    if (!sqlDataReader.IsDBNull(47)) valuation.Beta90 = sqlDataReader.GetDouble(47);
                    // The beta2y column fills the Beta720 property. The mapping is by position
                    // only.
                    if (!sqlDataReader.IsDBNull(48)) valuation.Beta720 = sqlDataReader.GetDouble(48);
                    if (!sqlDataReader.IsDBNull(49)) valuation.ROICSlope = sqlDataReader.GetDouble(49);
                    if (!sqlDataReader.IsDBNull(50)) valuation.ROICDates = sqlDataReader.GetString(50);
                    if (!sqlDataReader.IsDBNull(51)) valuation.MarketCap = sqlDataReader.GetDouble(51);
                    if (!sqlDataReader.IsDBNull(52)) valuation.EarningsYield = sqlDataReader.GetDouble(52);
                    if (!sqlDataReader.IsDBNull(53)) valuation.EBIT = sqlDataReader.GetDouble(53);
                    if (!sqlDataReader.IsDBNull(54)) valuation.EnterpriseValue = sqlDataReader.GetDouble(54);
                    if (!sqlDataReader.IsDBNull(55)) valuation.TLBRankROIC = sqlDataReader.GetDouble(55);
                    if (!sqlDataReader.IsDBNull(56)) valuation.FundamentalValue = sqlDataReader.GetDouble(56);
                    if (!sqlDataReader.IsDBNull(57)) valuation.NetCurrentAssetValuePerShare = sqlDataReader.GetDouble(57);
                    if (!sqlDataReader.IsDBNull(58)) valuation.LatestROIC = sqlDataReader.GetDouble(58);
                    if (!sqlDataReader.IsDBNull(59)) valuation.Sector = sqlDataReader.GetString(59);
                    if (!sqlDataReader.IsDBNull(60)) valuation.Industry = sqlDataReader.GetString(60);
                    if (!sqlDataReader.IsDBNull(61)) valuation.DebtToEquity = sqlDataReader.GetDouble(61);
                    if (!sqlDataReader.IsDBNull(62)) valuation.SEC13 = sqlDataReader.GetBoolean(62);
                    // Unlike next_earnings_date, a NULL filing date is not replaced with Epoch.
                    // The property keeps the Valuation's initial value.
                    if (!sqlDataReader.IsDBNull(63)) valuation.SEC13FilingDate = sqlDataReader.GetDateTime(63);
                    if (!sqlDataReader.IsDBNull(64)) valuation.LatestROC = sqlDataReader.GetDouble(64);
                    if (!sqlDataReader.IsDBNull(65)) valuation.TLBRankROC = sqlDataReader.GetDouble(65);
                    if (!sqlDataReader.IsDBNull(66)) valuation.OperatingEarnings = sqlDataReader.GetDouble(66);
                    if (!sqlDataReader.IsDBNull(67)) valuation.AMRank = sqlDataReader.GetDouble(67);
                    if (!sqlDataReader.IsDBNull(68)) valuation.AcquirersMultiple = sqlDataReader.GetDouble(68);
                    if (!sqlDataReader.IsDBNull(69)) valuation.DividendYield = sqlDataReader.GetDouble(69);
                    if (!sqlDataReader.IsDBNull(70)) valuation.OperatingCashflow = sqlDataReader.GetDouble(70);
                    if (!sqlDataReader.IsDBNull(71)) valuation.SharesOutstanding = sqlDataReader.GetDouble(71);
                    valuation.Modified = sqlDataReader.GetDateTime(72);
                    // Rows are added in whatever order the server returns them, because the query
                    // has no order by.
                    valuations.Add(valuation);
                }
                return valuations;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return null;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlDataReader != null)
                {
                    sqlDataReader.Close();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Replaces every stored row for valuations.ValuationDate with the rows in the collection.
        /// Returns true after the commit and false on any failure, in which case the commit is
        /// never reached. An empty collection still deletes the date's rows, commits and returns
        /// true, which leaves that date empty.
        /// </summary>
        public static Boolean AddValuations(Valuations valuations)
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlTransaction sqlTransaction = null;
            String sql = null;
            // Captured once, so every row written by this call carries the same modified value.
            DateTime modified = DateTime.Now;
            // Saved before the try so that the finally block can restore the caller's culture
            // whatever happens.
            CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;

            try
            {
                // The numbers below are written with StringBuilder.Append(double), which formats
                // using the current culture. Under a comma-decimal culture, 1234.5 would become
                // "1234,5", which SQL reads as two values and which shifts every later column. The
                // invariant culture always writes "1234.5".
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // Both the delete and all the inserts run on this one transaction, so other
                // connections never see the date half-replaced once the commit happens.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                // The delete must run before the inserts. If it fails, the method returns false
                // before any insert and without a commit.
                if (!ValuationDA.RemoveValuation(valuations.ValuationDate, sqlTransaction)) return false;

                foreach (Valuation v in valuations)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // The values appended below must follow this column list exactly, with exactly
                    // one comma-separated value per column. Adding a column means adding it here
                    // and adding a value at the matching position.
                    stringBuilder
                        .Append("insert into valuations(valuation_date,symbol,company,next_earnings_date,long_term_debt,revenue,debt_load,roic_avg,roic_slope,roic_dates,bvps_dates,")
                        .Append("avg_equity_growth,avg_equity_growth_2y,avg_equity_growth_4y,eps_dates,avg_eps_growth,avg_eps_growth_2y,avg_eps_growth_4y,revenue_dates,")
                        .Append("avg_revenue_growth,avg_revenue_growth_2y,avg_revenue_growth_4y,avg_freecashflow_growth,avg_operating_cashflow,avg_working_capital,bvps,eps,pe,low_pe,trailing_pe,avg_low_trailing,")
                        .Append("current_stock_estimate_price,price_estimate_10y,todays_price_for_required_return,mos,mos_80,intrinsic_value,rgv,latest_price,upside_pcnt,downside_pcnt,")
                        .Append("mean_target_price,low_target_price,high_target_price,bargain_mos,bargain_mos_80,price_to_book,peg,implied_earnings_growth,beta90,beta2y,")
                        .Append("market_cap,earnings_yield,ebit,enterprise_value,tlb_rank_roic,fundamental_value,net_current_asset_value_per_share,roic_latest,sector,industry,")
                        .Append("debt_to_equity,sec_13,sec_13_filing_date,roc_latest,tlb_rank_roc,operating_earnings,am_rank,acquirers_multiple,dividend_yield,operating_cashflow,shares_outstanding,modified")
                        .Append(")values(");

                    // Every row takes its date from the collection, not from the Valuation, so all
                    // inserted rows share the date that was just deleted.
                    stringBuilder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(valuations.ValuationDate))).Append(",");
                    // The symbol is always bound as a parameter. A null symbol is sent as DBNull.
                    stringBuilder.Append("@symbol").Append(",");
                    // Company is embedded as a quoted literal after passing through
                    // SqlUtils.SqlString, whereas the other strings are bound as parameters. A
                    // null Company is written as SQL NULL.
                    if (v.Company == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append(SqlUtils.AddQuotes(SqlUtils.SqlString(v.Company, false))).Append(",");
                    // Epoch is the "no date" sentinel and is stored as NULL. GetValuation turns
                    // that NULL back into Epoch.
                    if (Utility.IsEpoch(v.NextEarningsDate)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(v.NextEarningsDate))).Append(",");
                    // NaN and infinities have no SQL numeric literal. Appending one would put text
                    // such as "NaN" into the statement, so those values are written as NULL
                    // instead. Every double below follows this rule.
                    if (Double.IsNaN(v.LongTermDebt) || Double.IsInfinity(v.LongTermDebt)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LongTermDebt).Append(",");
                    if (Double.IsNaN(v.Revenue) || Double.IsInfinity(v.Revenue)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.Revenue).Append(",");
                    // A string column gets the literal null when the value is null and a
                    // placeholder otherwise. The matching parameter is added below in either case,
                    // with DBNull standing in for null, so an unused parameter is harmless.
                    if (v.DebtLoad == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@debt_load").Append(",");
                    if (Double.IsNaN(v.AverageROIC) || Double.IsInfinity(v.AverageROIC)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageROIC).Append(",");
                    if (Double.IsNaN(v.ROICSlope) || Double.IsInfinity(v.ROICSlope)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.ROICSlope).Append(",");
                    if (v.ROICDates == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@roic_dates").Append(",");
                    if (v.BVPSDates == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@bvps_dates").Append(",");
                    if (Double.IsNaN(v.AverageEquityGrowth) || Double.IsInfinity(v.AverageEquityGrowth)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEquityGrowth).Append(",");
                    if (Double.IsNaN(v.AverageEquityGrowth2Y) || Double.IsInfinity(v.AverageEquityGrowth2Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEquityGrowth2Y).Append(",");
                    if (Double.IsNaN(v.AverageEquityGrowth4Y) || Double.IsInfinity(v.AverageEquityGrowth4Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEquityGrowth4Y).Append(",");
                    if (v.EPSDates == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@eps_dates").Append(",");
                    if (Double.IsNaN(v.AverageEPSGrowth) || Double.IsInfinity(v.AverageEPSGrowth)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEPSGrowth).Append(",");
                    if (Double.IsNaN(v.AverageEPSGrowth2Y) || Double.IsInfinity(v.AverageEPSGrowth2Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEPSGrowth2Y).Append(",");
                    if (Double.IsNaN(v.AverageEPSGrowth4Y) || Double.IsInfinity(v.AverageEPSGrowth4Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageEPSGrowth4Y).Append(",");
                    if (v.RevenueDates == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@revenue_dates").Append(",");
                    if (Double.IsNaN(v.AverageRevenueGrowth) || Double.IsInfinity(v.AverageRevenueGrowth)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageRevenueGrowth).Append(",");
                    if (Double.IsNaN(v.AverageRevenueGrowth2Y) || Double.IsInfinity(v.AverageRevenueGrowth2Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageRevenueGrowth2Y).Append(",");
                    if (Double.IsNaN(v.AverageRevenueGrowth4Y) || Double.IsInfinity(v.AverageRevenueGrowth4Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageRevenueGrowth4Y).Append(",");
                    if (Double.IsNaN(v.AverageFreeCashflowGrowth) || Double.IsInfinity(v.AverageFreeCashflowGrowth)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageFreeCashflowGrowth).Append(",");
                    if (Double.IsNaN(v.AverageOperatingCashflow) || Double.IsInfinity(v.AverageOperatingCashflow)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageOperatingCashflow).Append(",");
                    if (Double.IsNaN(v.AverageWorkingCapital) || Double.IsInfinity(v.AverageWorkingCapital)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageWorkingCapital).Append(",");
                    if (Double.IsNaN(v.BVPS) || Double.IsInfinity(v.BVPS)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.BVPS).Append(",");
                    if (Double.IsNaN(v.EPS) || Double.IsInfinity(v.EPS)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.EPS).Append(",");
                    if (Double.IsNaN(v.PE) || Double.IsInfinity(v.PE)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.PE).Append(",");
                    if (Double.IsNaN(v.LowPE) || Double.IsInfinity(v.LowPE)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LowPE).Append(",");
                    if (Double.IsNaN(v.TrailingPE) || Double.IsInfinity(v.TrailingPE)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.TrailingPE).Append(",");
                    if (Double.IsNaN(v.AverageLowTrailing) || Double.IsInfinity(v.AverageLowTrailing)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AverageLowTrailing).Append(",");
                    if (Double.IsNaN(v.CurrentStockEstimatePrice) || Double.IsInfinity(v.CurrentStockEstimatePrice)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.CurrentStockEstimatePrice).Append(",");
                    // The comparison binds before == false, so the test reads (value >= 0) ==
                    // false. It is true for any negative value and for NaN. For example, -5 and
                    // NaN are written as NULL, while 12.3 passes if Utility.OutOfRange does not
                    // flag it.
                    if (v.PriceEstimate10Y >= 0 == false || Double.IsNaN(v.PriceEstimate10Y) || Double.IsInfinity(v.PriceEstimate10Y) || Utility.OutOfRange(v.PriceEstimate10Y)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.PriceEstimate10Y).Append(",");
                    // For this field and the four after it, values that Utility.OutOfRange flags
                    // are also stored as NULL, in addition to NaN and infinity.
                    if (Double.IsNaN(v.TodaysPriceForRequiredReturn) == true || Double.IsInfinity(v.TodaysPriceForRequiredReturn) == true || Utility.OutOfRange(v.TodaysPriceForRequiredReturn) == true) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.TodaysPriceForRequiredReturn).Append(",");
                    if (Double.IsNaN(v.MOS) == true || Double.IsInfinity(v.MOS) == true || Utility.OutOfRange(v.MOS) == true) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.MOS).Append(",");
                    if (Double.IsNaN(v.MOS80) == true || Double.IsInfinity(v.MOS80) == true || Utility.OutOfRange(v.MOS80) == true) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.MOS80).Append(",");
                    if (Double.IsNaN(v.IntrinsicValue) == true || Double.IsInfinity(v.IntrinsicValue) == true || Utility.OutOfRange(v.IntrinsicValue) == true) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.IntrinsicValue).Append(",");
                    if (Double.IsNaN(v.RGV) == true || Double.IsInfinity(v.RGV) == true || Utility.OutOfRange(v.RGV) == true) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.RGV).Append(",");
                    if (Double.IsNaN(v.LatestPrice) || Double.IsInfinity(v.LatestPrice)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LatestPrice).Append(",");
                    if (Double.IsNaN(v.UpsidePcnt) || Double.IsInfinity(v.UpsidePcnt)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.UpsidePcnt).Append(",");
                    if (Double.IsNaN(v.DownsidePcnt) || Double.IsInfinity(v.DownsidePcnt)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.DownsidePcnt).Append(",");
                    if (Double.IsNaN(v.MeanTargetPrice) || Double.IsInfinity(v.MeanTargetPrice)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.MeanTargetPrice).Append(",");
                    if (Double.IsNaN(v.LowTargetPrice) || Double.IsInfinity(v.LowTargetPrice)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LowTargetPrice).Append(",");
                    if (Double.IsNaN(v.HighTargetPrice) || Double.IsInfinity(v.HighTargetPrice)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.HighTargetPrice).Append(",");
                    // Append(bool) writes "True" or "False". MySQL reads these case-insensitively
                    // as TRUE/FALSE, so no quoting is needed.
                    stringBuilder.Append(v.Bargain).Append(",");
                    stringBuilder.Append(v.Bargain80).Append(",");
                    if (Double.IsNaN(v.PBVPS) || Double.IsInfinity(v.PBVPS)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.PBVPS).Append(",");
                    if (Double.IsNaN(v.PEG) || Double.IsInfinity(v.PEG)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.PEG).Append(",");
                    if (Double.IsNaN(v.ImpliedEarningsGrowth) || Double.IsInfinity(v.ImpliedEarningsGrowth)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.ImpliedEarningsGrowth).Append(",");
                    if (Double.IsNaN(v.Beta90) || Double.IsInfinity(v.Beta90)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.Beta90).Append(",");
                    if (Double.IsNaN(v.Beta720) || Double.IsInfinity(v.Beta720)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.Beta720).Append(",");
                    if (Double.IsNaN(v.MarketCap) || Double.IsInfinity(v.MarketCap)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.MarketCap).Append(",");
                    if (Double.IsNaN(v.EarningsYield) || Double.IsInfinity(v.EarningsYield)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.EarningsYield).Append(",");
                    if (Double.IsNaN(v.EBIT) || Double.IsInfinity(v.EBIT)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.EBIT).Append(",");
                    if (Double.IsNaN(v.EnterpriseValue) || Double.IsInfinity(v.EnterpriseValue)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.EnterpriseValue).Append(",");
                    if (Double.IsNaN(v.TLBRankROIC) || Double.IsInfinity(v.TLBRankROIC)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.TLBRankROIC).Append(",");
                    if (Double.IsNaN(v.FundamentalValue) || Double.IsInfinity(v.FundamentalValue)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.FundamentalValue).Append(",");
                    if (Double.IsNaN(v.NetCurrentAssetValuePerShare) || Double.IsInfinity(v.NetCurrentAssetValuePerShare)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.NetCurrentAssetValuePerShare).Append(",");
                    if (Double.IsNaN(v.LatestROIC) || Double.IsInfinity(v.LatestROIC)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LatestROIC).Append(",");
                    if (v.Sector == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@sector").Append(",");
                    if (v.Industry == null) stringBuilder.Append("null").Append(","); else stringBuilder.Append("@industry").Append(",");
                    if (Double.IsNaN(v.DebtToEquity) || Double.IsInfinity(v.DebtToEquity)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.DebtToEquity).Append(",");
                    stringBuilder.Append(v.SEC13).Append(",");
                    // Same Epoch-to-NULL rule as next_earnings_date. GetValuation, however, does
                    // not map a NULL back to Epoch for this column.
                    if (Utility.IsEpoch(v.SEC13FilingDate)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(v.SEC13FilingDate))).Append(",");
                    if (Double.IsNaN(v.LatestROC) || Double.IsInfinity(v.LatestROC)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.LatestROC).Append(",");
                    if (Double.IsNaN(v.TLBRankROC) || Double.IsInfinity(v.TLBRankROC)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.TLBRankROC).Append(",");
                    if (Double.IsNaN(v.OperatingEarnings) || Double.IsInfinity(v.OperatingEarnings)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.OperatingEarnings).Append(",");
                    if (Double.IsNaN(v.AMRank) || Double.IsInfinity(v.AMRank)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AMRank).Append(",");
                    if (Double.IsNaN(v.AcquirersMultiple) || Double.IsInfinity(v.AcquirersMultiple)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.AcquirersMultiple).Append(",");
                    if (Double.IsNaN(v.DividendYield) || Double.IsInfinity(v.DividendYield)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.DividendYield).Append(",");
                    if (Double.IsNaN(v.OperatingCashflow) || Double.IsInfinity(v.OperatingCashflow)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.OperatingCashflow).Append(",");
                    if (Double.IsNaN(v.SharesOutstanding) || Double.IsInfinity(v.SharesOutstanding)) stringBuilder.Append("null").Append(","); else stringBuilder.Append(v.SharesOutstanding).Append(",");
                    // The last value has no trailing comma. Adding a column after modified means
                    // adding a comma here.
                    stringBuilder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(modified)));
                    stringBuilder.Append(")");

                    sql = stringBuilder.ToString();
                    // A new command is built for each row and bound to the shared transaction.
                    // Without the transaction argument the insert would not be part of the
                    // delete-and-replace unit.
                    sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction);
                    // All eight placeholders used above are bound on every row. A placeholder
                    // without a matching parameter would make the statement fail.
                    sqlCommand.Parameters.AddWithValue("@symbol", (object)v.Symbol ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@debt_load", (object)v.DebtLoad ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@roic_dates", (object)v.ROICDates ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@bvps_dates", (object)v.BVPSDates ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@eps_dates", (object)v.EPSDates ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@revenue_dates", (object)v.RevenueDates ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@sector", (object)v.Sector ?? DBNull.Value);
                    sqlCommand.Parameters.AddWithValue("@industry", (object)v.Industry ?? DBNull.Value);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    // The first failing insert throws to the catch, which skips the commit, so
                    // none of this call's statements are committed.
                    sqlCommand.ExecuteNonQuery();
                }

                // The commit runs only after the delete and every insert have succeeded.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                // The statement logged is the last one built, which is the one that failed if an
                // insert threw. Its parameters appear only as placeholders.
                MDTrace.WriteLine(LogLevel.DEBUG, sql);
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                // The transaction is disposed before the connection is closed, and the culture is
                // restored on both the success and the failure path.
                if (sqlTransaction != null)
                {
                    sqlTransaction.Dispose();
                }
                Thread.CurrentThread.CurrentCulture = previousCulture;
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes one symbol's rows for one date in its own transaction. Nothing is returned, and
        /// failures are only logged, so callers cannot tell whether anything was removed. A null
        /// symbol is bound as DBNull, and symbol = NULL matches no row, so nothing is deleted.
        /// </summary>
        public static void RemoveValuationBySymbol(String symbol, DateTime valuationDate)
        {
            MySqlConnection sqlConnection = null;
            MySqlCommand sqlCommand = null;
            MySqlTransaction sqlTransaction = null;
            String sql = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");
                stringBuilder.Append("delete from valuations where symbol=@symbol");
                // The date is embedded as a quoted literal, while the symbol is bound as a
                // parameter.
                stringBuilder.Append(" and valuation_date=").Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(valuationDate)));
                sql = stringBuilder.ToString();
                sqlCommand = new MySqlCommand(sql, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@symbol", (object)symbol ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                // The commit follows the single delete, so the transaction covers only this one
                // statement.
                sqlTransaction.Commit();
                return;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return;
            }
            finally
            {
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every row for one date on a transaction owned by the caller. This method neither
        /// commits, rolls back nor closes anything, so the caller decides whether the delete
        /// sticks. It returns true when the statement ran, even if no rows matched, and false on
        /// any exception, including a null transaction.
        /// </summary>
        public static Boolean RemoveValuation(DateTime valuationDate, MySqlTransaction sqlTransaction)
        {
            MySqlCommand sqlCommand = null;
            String sql = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("delete from valuations where valuation_date=");
                stringBuilder.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(valuationDate)));
                sql = stringBuilder.ToString();
                // The command uses the transaction's own connection, so the delete joins the
                // caller's unit of work instead of opening a new one.
                sqlCommand = new MySqlCommand(sql, sqlTransaction.Connection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, exception);
                return false;
            }
            finally
            {
                // Only the command is disposed here. The transaction and its connection belong to
                // the caller and stay open for the statements that follow.
                if (sqlCommand != null)
                {
                    sqlCommand.Dispose();
                }
            }
        }
    }
}
