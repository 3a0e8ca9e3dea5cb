/*
 * Keeps a running cash balance per account in the cash table of the portfolio_data source.
 * AddTransaction reads the account's latest balance through GetBalance(account), adds the credit,
 * subtracts the debit and inserts a row carrying the new balance, so each row holds the balance
 * after that transaction. The latest row for an account is the one with the highest
 * transaction_id. GetBalance() adds up those latest balances across all accounts. Failures are
 * logged at debug level and reported as false or NaN instead of being thrown.
 */
using MarketData.MarketDataModel;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Text;
using System.Linq;

namespace MarketData.DataAccess
{
    public class CashDA
    {
        /// <summary>
        /// The class has only static members, and the private constructor stops it from being
        /// instantiated.
        /// </summary>
        private CashDA()
        {
        }

        /// <summary>
        /// Returns true once the row is committed. A null transaction, or any exception (logged),
        /// gives false. Balance is assigned on the caller's object before the insert runs, so it
        /// holds the new value even when the insert itself throws.
        /// </summary>
        public static bool AddTransaction ( CashTransaction cashTransaction )
        {
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;
            try
            {
                if (cashTransaction == null)
                    return false;
                // The balance is read on a separate connection, outside the transaction begun
                // below. GetBalance also returns NaN when its query throws, so that case also
                // starts from 0.
                double lastBalance = GetBalance(cashTransaction.Account);
                if (Double.IsNaN(lastBalance))
                    lastBalance = 0;
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                sqlTransaction = sqlConnection.BeginTransaction();
                StringBuilder sb = new StringBuilder();
                // Example: a last balance of 100, credit 20 and debit 5 give 100 + (20 - 5) = 115.
                cashTransaction.Balance = lastBalance + (cashTransaction.Credit - cashTransaction.Debit);
                sb.Append("insert into cash(account,date,description,credit,debit,balance) values(");
                sb.Append("@account").Append(",");
                // The date goes into the SQL text through SqlUtils.AddQuotes, while account,
                // description, credit, debit and balance are bound as parameters below.
                sb.Append(SqlUtils.AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(cashTransaction.TransactionDate))).Append(",");
                sb.Append("@description").Append(",");
                sb.Append("@credit").Append(",");
                sb.Append("@debit").Append(",");
                // The row gets the same sum that was just assigned to Balance. For a new account
                // GetBalance returns NaN, and the previous balance is taken as 0.
                sb.Append("@balance").Append(")");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection, sqlTransaction);
                // A null account or description is sent as SQL NULL.
                sqlCommand.Parameters.AddWithValue("@account", (object)cashTransaction.Account ?? DBNull.Value);
                sqlCommand.Parameters.AddWithValue("@description", (object)cashTransaction.Description ?? DBNull.Value);
                sqlCommand.Parameters.AddWithValue("@credit", cashTransaction.Credit);
                sqlCommand.Parameters.AddWithValue("@debit", cashTransaction.Debit);
                sqlCommand.Parameters.AddWithValue("@balance", (lastBalance + cashTransaction.Credit - cashTransaction.Debit));
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.ExecuteNonQuery();
                // The transaction covers this single insert, which becomes visible only after the
                // commit.
                sqlTransaction.Commit();
                return true;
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
                if (sqlConnection != null)
                    sqlConnection.Close();
                if (sqlTransaction != null)
                    sqlTransaction.Dispose();
            }
        }

        /// <summary>
        /// Returns the balance on the account's row with the highest transaction_id. It returns NaN
        /// when the account has no rows or the query throws. A null account binds as NULL, which
        /// matches no row under '=', so it also yields NaN.
        /// </summary>
        public static double GetBalance(string account)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                // The one @account parameter serves both the outer query and the subquery.
                sb.Append("select balance from cash where account=@account and transaction_id=(select max(transaction_id) from cash where account=@account)");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@account", (object)account ?? DBNull.Value);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                if (!sqlReader.Read())
                    return Double.NaN;
                double result = sqlReader.GetDouble(0);
                return result;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return Double.NaN;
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
        /// Returns the sum of each account's latest balance, its row with the highest
        /// transaction_id. For example, one account with rows 100 and 115 gives 115.
        /// </summary>
        public static double GetBalance()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCommand = null;
            string sqlStatement = null;
            try
            {
                StringBuilder sb = new StringBuilder();
                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                // The subquery picks the highest transaction_id per account, and the outer sum
                // adds the balances on those rows. Example: account A at 115 and account B at 40
                // give 155.
                sb.Append("select sum(balance) from cash where transaction_id in (select max(transaction_id) from cash group by account)");
                sqlStatement = sb.ToString();
                sqlCommand = new MySqlCommand(sqlStatement, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlReader = sqlCommand.ExecuteReader();
                // An aggregate without group by returns one row even when the table is empty, with
                // a NULL sum. So Read succeeds in that case, and the value is then handled by
                // GetDouble and the catch below.
                if (!sqlReader.Read())
                    return Double.NaN;
                double result = sqlReader.GetDouble(0);
                return result;
            }
            catch (Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return Double.NaN;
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
    }
}
