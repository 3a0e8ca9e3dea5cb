/*
 * Reads and writes the EconomicIndicators table in the "market_data" data source.
 * GetEconomicIndicators loads every row, leaving a field at its default where its column is NULL.
 * InsertUpdateEconomicIndicators replaces data by country and year: inside one transaction it
 * deletes, for each country code in the input, the rows for the years that country has in the
 * input, then inserts all input rows in one multi-statement command, and commits only if both
 * steps succeed. The two public helpers work on a command the caller supplies and reuse it,
 * overwriting its CommandText each time. Errors are logged at DEBUG and returned as null or false.
 */
using MarketData.MarketDataModel;
using System;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using MarketData.Utils;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace MarketData.DataAccess
{
    /// <summary>
    /// Holds only static methods; the private constructor keeps callers from creating instances.
    /// </summary>
    public class EconomicIndicatorDA 
    {
        private EconomicIndicatorDA() 
        {
        }


        /// <summary>
        /// Loads the whole table with no filter and no ordering. An empty table gives an empty
        /// collection, and an exception gives null.
        /// </summary>
        public static EconomicIndicators GetEconomicIndicators()
        {
            MySqlConnection mySqlConnection = null;
            MySqlCommand mySqlCommand = null;
            MySqlDataReader mySqlDataReader = null;
            EconomicIndicators economicIndicators = new EconomicIndicators();

            try
            {
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                mySqlCommand = mySqlConnection.CreateCommand();
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("select country_code,country_name,indicator_code,indicator_name,indicator_value,year,source from EconomicIndicators");
                mySqlCommand.CommandText = stringBuilder.ToString();
                mySqlDataReader = mySqlCommand.ExecuteReader();
                
                while (mySqlDataReader.Read())
                {
                    EconomicIndicator economicIndicator = new EconomicIndicator();

                    // Each column is checked for NULL first, so a missing value leaves the
                    // property at its default instead of making the typed getter throw.
                    if (!mySqlDataReader.IsDBNull(0)) economicIndicator.CountryCode = mySqlDataReader.GetString(0);
                    if (!mySqlDataReader.IsDBNull(1)) economicIndicator.CountryName = mySqlDataReader.GetString(1);
                    if (!mySqlDataReader.IsDBNull(2)) economicIndicator.IndicatorCode = mySqlDataReader.GetString(2);
                    if (!mySqlDataReader.IsDBNull(3)) economicIndicator.IndicatorName = mySqlDataReader.GetString(3);
                    if (!mySqlDataReader.IsDBNull(4)) economicIndicator.IndicatorValue = mySqlDataReader.GetDouble(4);
                    if (!mySqlDataReader.IsDBNull(5)) economicIndicator.Year = mySqlDataReader.GetInt32(5);
                    if (!mySqlDataReader.IsDBNull(6)) economicIndicator.Source = mySqlDataReader.GetString(6);

                    economicIndicators.Add(economicIndicator);
                }

                mySqlDataReader.Close();
                mySqlDataReader.Dispose();
                mySqlCommand.Dispose();
                mySqlConnection.Close();
                mySqlConnection.Dispose();

                return economicIndicators;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", ex.ToString()));
                return null;
            }
            finally
            {
                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader.Dispose();
                }

                if (mySqlCommand != null)
                {
                    mySqlCommand.Dispose();
                }

                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns false without committing if any delete or the insert fails. A null collection
        /// throws inside the try at Cast and also yields false.
        /// </summary>
        public static bool InsertUpdateEconomicIndicators(EconomicIndicators economicIndicators)
        {
            MySqlConnection mySqlConnection = null;
            MySqlCommand mySqlCommand = null;
            MySqlTransaction mySqlTransaction = null;

            try
            {
                mySqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The command is bound to this transaction once and then passed to both helpers,
                // so every delete and the insert run inside it.
                mySqlTransaction = mySqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted, "");
                mySqlCommand = mySqlConnection.CreateCommand();
                mySqlCommand.Transaction = mySqlTransaction;
                // Distinct country codes in the input. For example, rows for US 2020, US 2021 and
                // DE 2021 give [US, DE].
                List<string> countryCodes = (from economicIndicator in economicIndicators.Cast<EconomicIndicator>() select economicIndicator.CountryCode).Distinct().ToList<string>();

                for (int ii = 0; ii < countryCodes.Count; ++ii)
                {
                    string countryCode = countryCodes[ii];
                    // The year list is built from this country's rows only, so a country is
                    // cleared only for the years it has new data for.
                    List<int> years = (from economicIndicator in economicIndicators.Cast<EconomicIndicator>() where economicIndicator.CountryCode == countryCode select economicIndicator.Year).Distinct().ToList<int>();
                    // A failed delete stops the method; the uncommitted work is discarded.
                    if (!DeleteEconomicIndicator(countryCode, years, mySqlCommand, mySqlTransaction)) return false;
                }

                // A failed insert also stops the method without committing.
                if (economicIndicators.Cast<EconomicIndicator>().Any() && !InsertEconomicIndicators(economicIndicators, mySqlCommand, mySqlTransaction)) return false;

                mySqlTransaction.Commit();
                mySqlTransaction.Dispose();
                mySqlCommand.Dispose();
                mySqlConnection.Close();
                mySqlConnection.Dispose();
                // Setting the variables to null keeps the finally block from closing and disposing
                // them a second time.
                mySqlConnection = null;
                mySqlCommand = null;
                mySqlTransaction = null;
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", e.ToString()));
                return false;
            }
            finally
            {
                if (mySqlConnection != null)
                {
                    mySqlConnection.Close();
                    mySqlConnection.Dispose();
                }

                if (mySqlCommand != null)
                {
                    mySqlCommand.Dispose();
                }

                if (mySqlTransaction != null)
                {
                    mySqlTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the rows for one country whose year is in the list. For example, US with [2020,
        /// 2021] removes the US rows of both years and keeps US 2019. The year list is written into
        /// the SQL text by SqlUtils.CreateInClause, while the country is bound as a parameter, with
        /// null bound as an empty string.
        /// </summary>
        public static bool DeleteEconomicIndicator(string countryCode, List<int> years, MySqlCommand sqlCommand, MySqlTransaction sqlTransaction)
        {
            string sqlString = null;

            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("delete from EconomicIndicators ").
                    Append(" where ").
                    Append("country_code=@country_code").Append(" and ").
                    Append("year in ").Append(SqlUtils.CreateInClause(years));
                sqlString = stringBuilder.ToString();
                sqlCommand.CommandText = sqlString;
                // The same command serves every country in the caller's loop, so parameters from
                // the previous call are cleared before this one is added.
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.AddWithValue("@country_code", countryCode ?? "");
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}, query was {1}", e.ToString(), sqlString));
                return false;
            }
        }

        /// <summary>
        /// Joins one insert statement per indicator, each ending in ';', into a single command text
        /// and runs it with one ExecuteNonQuery, so all rows are sent in one round trip. Strings go
        /// through SqlUtils.ToSqlString, and the year is appended as an integer. The caller only
        /// calls this after checking Any(), so the command text is not empty.
        /// </summary>
        public static bool InsertEconomicIndicators(EconomicIndicators economicIndicators, MySqlCommand sqlCommand, MySqlTransaction sqlTransaction)
        {
            string sqlString = null;

            try
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

                foreach (EconomicIndicator economicIndicator in economicIndicators)
                {
                    stringBuilder.Append("insert into EconomicIndicators(country_code,country_name,indicator_code,indicator_name,indicator_value,year,source)values(");
                    stringBuilder.Append(SqlUtils.ToSqlString(economicIndicator.CountryCode)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(economicIndicator.CountryName)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(economicIndicator.IndicatorCode)).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(economicIndicator.IndicatorName)).Append(",");
                    // The double is appended with invariant formatting, so the SQL text does not
                    // depend on the current culture.
                    stringBuilder.Append(economicIndicator.IndicatorValue.ToString(CultureInfo.InvariantCulture)).Append(",");
                    stringBuilder.Append(economicIndicator.Year).Append(",");
                    stringBuilder.Append(SqlUtils.ToSqlString(economicIndicator.Source));
                    stringBuilder.Append(");");
                }

                sqlString = stringBuilder.ToString();
                sqlCommand.CommandText = stringBuilder.ToString();
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception:{0}", e.ToString()));
                return false;
            }
            finally
            {
            }
        }
    }
}
