/*
 * Reads and writes company profile data for a symbol, joining the securitymaster table (sector,
 * industry, security type, company name) with the companyprofile table (description, pricing
 * source, roll and freeze flags). UpdateCompanyProfile opens its own connection and a
 * read-committed transaction. Inside that transaction it updates securitymaster, then calls the
 * private helpers, which reuse that connection and transaction to decide between inserting and
 * updating the description. The read methods open a separate connection per call and return null
 * when an exception is logged.
 */
using System;
using System.Data;
using System.Text;

using MySql.Data.MySqlClient;

using MarketData.Utils;
using MarketData.MarketDataModel;

namespace MarketData.DataAccess
{

    public class CompanyProfileDA
    {

        /// <summary>
        /// The private constructor stops instances from being created, since every member is
        /// static.
        /// </summary>
        private CompanyProfileDA()
        {
        }


        /// <summary>
        /// Returns true only when the transaction commits; returns false for a null profile or
        /// symbol, for a symbol that PricingDA does not report as existing, or on any exception.
        /// </summary>
        public static bool UpdateCompanyProfile(CompanyProfile companyProfile)
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                if (companyProfile == null || companyProfile.Symbol == null) return false;
                // The existence check runs before any connection is opened, so an unknown symbol
                // returns without touching the database here.
                if (!PricingDA.SecurityExists(companyProfile.Symbol)) return false;

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The securitymaster update and the description write share this transaction, so
                // either both take effect on commit or neither does.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted, "");

                // The securitymaster update is skipped entirely when both sector and industry are
                // null or empty, so a profile carrying only a description touches only
                // companyprofile.
                if (!string.IsNullOrEmpty(companyProfile.Industry) || !string.IsNullOrEmpty(companyProfile.Sector))
                {
                    StringBuilder securityMasterSql = new StringBuilder();
                    securityMasterSql.Append("update securitymaster ");
                    securityMasterSql.Append("set ");

                    // Only the non-empty fields go into the SET clause, so an empty value never
                    // overwrites a stored one. For example, Sector "Tech" with Industry ""
                    // produces "update securitymaster set Sector=@sector  where symbol=@symbol".
                    if (companyProfile.Sector != null && !"".Equals(companyProfile.Sector) &&
                        companyProfile.Industry != null && !"".Equals(companyProfile.Industry))
                    {
                        securityMasterSql.Append("Sector=@sector").Append(", ");
                        securityMasterSql.Append("Industry=@industry").Append(" ");
                    }
                    else if (companyProfile.Industry != null && !"".Equals(companyProfile.Industry))
                    {
                        securityMasterSql.Append("Industry=@industry").Append(" ");
                    }
                    else if (companyProfile.Sector != null && !"".Equals(companyProfile.Sector))
                    {
                        securityMasterSql.Append("Sector=@sector").Append(" ");
                    }

                    securityMasterSql.Append(" where symbol=@symbol");
                    sqlStatement = securityMasterSql.ToString();
                    sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                    // All three parameters are added whichever branch built the SQL. A parameter
                    // the statement does not name is left unused, and a null value is bound as it
                    // stands.
                    sqlCommand.Parameters.AddWithValue("@sector", companyProfile.Sector);
                    sqlCommand.Parameters.AddWithValue("@industry", companyProfile.Industry);
                    sqlCommand.Parameters.AddWithValue("@symbol", companyProfile.Symbol);
                    sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                    sqlCommand.ExecuteNonQuery();
                }

                //Update company profile
                if (!CompanyProfileDetailsExists(companyProfile, sqlConnection, sqlTransaction))
                    InsertCompanyProfileDescription(companyProfile, sqlConnection, sqlTransaction);
                else
                    UpdateCompanyProfileDescription(companyProfile, sqlConnection, sqlTransaction);

                // Commit is reached only when no exception escaped the steps above.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged at DEBUG level and reported to the caller only as a false
                // return.
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                // Disposing an uncommitted transaction rolls it back, so an exception after the
                // securitymaster update undoes that update.
                if (sqlTransaction != null) sqlTransaction.Dispose();
                if (sqlConnection != null) sqlConnection.Close();
            }
        } //end of UpdateCompanyProfile


        /// <summary>
        /// Builds one profile for every securitymaster row. It returns an empty collection when the
        /// table has no rows and null when an exception is logged.
        /// </summary>
        public static CompanyProfiles GetCompanyProfiles()
        {
            CompanyProfiles companyProfiles = new CompanyProfiles();
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                StringBuilder sqlString = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The left outer join keeps securities that have no companyprofile row. For those,
                // columns 5 to 8 come back as DBNull and the matching properties keep their
                // defaults.
                sqlString.Append("select sm.symbol,sm.sector,sm.industry,sm.security_type,sm.company,cp.description,cp.pricing_source,cp.can_roll_previous,cp.freeze_pricing from securitymaster sm left outer join companyprofile cp on sm.symbol=cp.symbol");
                sqlStatement = sqlString.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    CompanyProfile companyProfile = new CompanyProfile();

                    // Symbol is read without a null check because it is the join key from
                    // securitymaster.
                    companyProfile.Symbol = sqlDataReader.GetString(0);

                    if (!sqlDataReader.IsDBNull(1)) companyProfile.Sector = sqlDataReader.GetString(1);
                    if (!sqlDataReader.IsDBNull(2)) companyProfile.Industry = sqlDataReader.GetString(2);
                    if (!sqlDataReader.IsDBNull(3)) companyProfile.SecurityType = sqlDataReader.GetString(3);
                    if (!sqlDataReader.IsDBNull(4)) companyProfile.CompanyName = sqlDataReader.GetString(4);
                    if (!sqlDataReader.IsDBNull(5)) companyProfile.Description = sqlDataReader.GetString(5);
                    // Pricing source is upper-cased on read, so callers compare against upper-case
                    // values whatever case is stored.
                    if (!sqlDataReader.IsDBNull(6)) companyProfile.PricingSource = sqlDataReader.GetString(6).ToUpper();
                    if (!sqlDataReader.IsDBNull(7)) companyProfile.CanRollPrevious = sqlDataReader.GetBoolean(7);
                    if (!sqlDataReader.IsDBNull(8)) companyProfile.FreezePricing = sqlDataReader.GetBoolean(8);

                    companyProfiles.Add(companyProfile);
                }

                return companyProfiles;

            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        } //end of GetCompanyProfiles


        /// <summary>
        /// Returns null both when the symbol has no securitymaster row and when an exception is
        /// logged, so a caller cannot tell the two cases apart from the result.
        /// </summary>
        public static CompanyProfile GetCompanyProfile(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                StringBuilder sqlString = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The column list omits symbol, so ordinals here are one lower than in
                // GetCompanyProfiles; for example, description is ordinal 4 here and 5 there.
                sqlString.Append("select sm.sector,sm.industry,sm.security_type,sm.company,cp.description,cp.pricing_source,cp.can_roll_previous,cp.freeze_pricing from securitymaster sm left outer join companyprofile cp on sm.symbol=cp.symbol where sm.symbol=");
                sqlString.Append("@symbol");
                sqlStatement = sqlString.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                // Only the first row is read; any further rows for the same symbol are ignored.
                if (!sqlDataReader.Read()) return null;

                CompanyProfile companyProfile = new CompanyProfile();

                // Symbol is taken from the argument rather than from the result set, because the
                // query does not select it.
                companyProfile.Symbol = symbol;
                if (!sqlDataReader.IsDBNull(0)) companyProfile.Sector = sqlDataReader.GetString(0);
                if (!sqlDataReader.IsDBNull(1)) companyProfile.Industry = sqlDataReader.GetString(1);
                if (!sqlDataReader.IsDBNull(2)) companyProfile.SecurityType = sqlDataReader.GetString(2);
                if (!sqlDataReader.IsDBNull(3)) companyProfile.CompanyName = sqlDataReader.GetString(3);
                if (!sqlDataReader.IsDBNull(4)) companyProfile.Description = sqlDataReader.GetString(4);
                if (!sqlDataReader.IsDBNull(5)) companyProfile.PricingSource = sqlDataReader.GetString(5).ToUpper();
                if (!sqlDataReader.IsDBNull(6)) companyProfile.CanRollPrevious = sqlDataReader.GetBoolean(6);
                if (!sqlDataReader.IsDBNull(7)) companyProfile.FreezePricing = sqlDataReader.GetBoolean(7);

                return companyProfile;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null) sqlDataReader.Close();
                if (sqlConnection != null) sqlConnection.Close();
            }
        } //end of GetCompanyProfile




        #region Private methods


        /// <summary>
        /// Runs on the caller's connection and transaction, so it sees uncommitted changes made
        /// earlier in the same transaction. It leaves the connection open for the caller.
        /// </summary>
        private static bool CompanyProfileDetailsExists(CompanyProfile companyProfile,
            MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            MySqlDataReader sqlDataReader = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                // A null profile or symbol is reported as "no details", which steers the caller
                // toward the insert helper; that helper rejects such a profile as well.
                if (companyProfile == null || companyProfile.Symbol == null) return false;

                StringBuilder sqlString = new StringBuilder();
                sqlString.Append("select count(*) from CompanyProfile where symbol=");
                sqlString.Append("@symbol").Append(" and description is not null and description <>''");
                sqlStatement = sqlString.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@symbol", companyProfile.Symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlDataReader = sqlCommand.ExecuteReader();

                if (!sqlDataReader.Read()) return false;

                // Any count above zero counts as existing. For example, a count of 1 returns true
                // and a count of 0 returns false.
                return (sqlDataReader.GetInt32(0) == 0) ? false : true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // An exception here is reported as false, which sends the caller down the insert
                // path.
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
                if (sqlDataReader != null)
                {
                    // The reader must be closed before the caller issues the next command on the
                    // same connection, because MySQL connections allow only one open data reader
                    // at a time.
                    sqlDataReader.Close();
                    sqlDataReader.Dispose();
                }
            }
        } //end of CompanyProfileDetailsExists


        /// <summary>
        /// Inserts a companyprofile row holding only symbol and description, and returns false
        /// without writing when the description is null, empty or only whitespace.
        /// </summary>
        private static bool InsertCompanyProfileDescription(CompanyProfile companyProfile,
            MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                if (companyProfile == null || companyProfile.Symbol == null || companyProfile.Description == null || "".Equals(companyProfile.Description.Trim())) return false;

                StringBuilder sqlString = new StringBuilder();
                sqlString.Append("insert into CompanyProfile(symbol,description)values(");
                sqlString.Append("@symbol").Append(",");
                sqlString.Append("@description");
                sqlString.Append(")");
                sqlStatement = sqlString.ToString();

                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                sqlCommand.Parameters.AddWithValue("@symbol", companyProfile.Symbol);
                // The description is trimmed before storing, matching the trimmed emptiness test
                // above. For example, "  Widgets  " is stored as "Widgets".
                sqlCommand.Parameters.AddWithValue("@description", companyProfile.Description.Trim());
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
            }
        } //end of InsertCompanyProfileDescription


        /// <summary>
        /// Overwrites the description for the symbol within the caller's transaction and returns
        /// false without writing for a null or exactly empty description.
        /// </summary>
        private static bool UpdateCompanyProfileDescription(CompanyProfile companyProfile,
            MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;

            try
            {
                // Unlike the insert path, the description is neither trimmed nor tested after
                // trimming, so a whitespace-only description is written as given.
                if (companyProfile == null || companyProfile.Symbol == null || companyProfile.Description == null || "".Equals(companyProfile.Description)) return false;

                StringBuilder sqlString = new StringBuilder();

                sqlString.Append("update CompanyProfile set description=").Append("@description");
                sqlString.Append(" where symbol=").Append("@symbol");
                sqlStatement = sqlString.ToString();

                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                // Every companyprofile row with this symbol is updated, and other columns such as
                // pricing_source and the flags are left unchanged.
                sqlCommand.Parameters.AddWithValue("@description", companyProfile.Description);
                sqlCommand.Parameters.AddWithValue("@symbol", companyProfile.Symbol);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (sqlCommand != null) sqlCommand.Dispose();
            }
        } //end of UpdateCompanyProfileDescription

        #endregion

    } //end of CompanyProfileDA

} //end of namespace MarketData.DataAccess
