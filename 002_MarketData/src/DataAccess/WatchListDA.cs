/*
 * Reads and changes watch lists kept in the "portfolio_data" data source, where table watchlists
 * maps each list name to a watch_list_id and table watchlist holds one (watch_list_id, symbol) row
 * per member. Each public static method opens its own connection, runs one parameterized command,
 * and releases command, reader or transaction and connection in its finally block, so no state is
 * shared between calls. AddToWatchList and RemoveFromWatchList first resolve the list name through
 * GetWatchListItem and then check membership, so one call opens several connections in turn.
 * Errors are logged at debug level and returned as false or null rather than thrown.
 */
using System;
using System.Collections.Generic;

using System.Text;

using System.Data;
using MySql.Data.MySqlClient;

using MarketData.MarketDataModel;

using MarketData.Utils;


namespace MarketData.DataAccess
{
    public class WatchListDA
    {
        /// <summary>
        /// The private constructor stops instances from being created, so the class is used only
        /// through its static methods.
        /// </summary>
        private WatchListDA()
        {

        }


        public static bool AddToWatchList(string symbol,string watchListName="Valuations")
        {
            MySqlConnection sqlConx = null;
            MySqlTransaction sqlTx = null;
            MySqlCommand sqlCmd = null;
            string querySQL = null;

            try
            {
                if (symbol == null)
                    return false;

                // Stored symbols are uppercase, and the uppercased value is also what the
                // membership check below receives.
                symbol=symbol.ToUpper();

                // Resolving the list first makes an unknown list name return false before any
                // connection for the insert is opened.
                WatchListItem item = GetWatchListItem(watchListName);
                if(item==null)
                    return false;

                // This duplicate check runs on its own connection, before and outside the
                // transaction opened below.
                if(IsInWatchList(symbol,watchListName))
                    return true;

                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                // The transaction covers only the single insert; if ExecuteNonQuery throws, Commit
                // is skipped and the transaction is disposed in finally without having been
                // committed.
                sqlTx = sqlConx.BeginTransaction(IsolationLevel.ReadCommitted);


                StringBuilder b = new StringBuilder();

                b.Append("insert into watchlist(watch_list_id,symbol)values(");

                // The id is an int read from the database and is appended as text, while the
                // symbol is bound as a parameter.
                b.Append(item.WatchListId).Append(",");
                b.Append("@symbol");

                b.Append(")");

                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx, sqlTx);
                sqlCmd.Parameters.AddWithValue("@symbol", symbol);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlCmd.ExecuteNonQuery();

                sqlTx.Commit();

                return true;


            }
            catch (Exception ex)
            {

                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return false;

            }
            finally
            {
                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlTx != null) sqlTx.Dispose();
                if (sqlConx != null) sqlConx.Close();
            }
        }


        /// <summary>
        /// Returns true both after a delete and when the symbol is not in the list, and false for a
        /// null symbol, an unknown list or any exception.
        /// </summary>
        public static bool RemoveFromWatchList(string symbol, string watchListName="Valuations")
        {
            MySqlConnection sqlConx = null;
            MySqlTransaction sqlTx = null;
            MySqlCommand sqlCmd = null;


            string querySQL = null;

            try
            {
                if (symbol == null)
                    return false;

                symbol = symbol.ToUpper();

                WatchListItem item = GetWatchListItem(watchListName);
                if (item == null)
                    return false;


                // Membership is decided by loading the whole list and testing each entry with
                // exact, case-sensitive Equals against the uppercased symbol; if GetWatchList
                // returns null after its own failure, Find throws and the catch returns false.
                List<string> wl = GetWatchList(watchListName);
                if (wl.Find((x) => { return x.Equals(symbol); }) == null)
                {
                    return true;
                }


                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));
                sqlTx = sqlConx.BeginTransaction(IsolationLevel.ReadCommitted);


                StringBuilder b = new StringBuilder();

                // With list id 3 the statement becomes "delete from watchlist where
                // watch_list_id=3 and symbol=@symbol".
                b.Append("delete from watchlist where watch_list_id=").Append(item.WatchListId).Append(" and ");
                b.Append("symbol=@symbol");

                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx, sqlTx);
                sqlCmd.Parameters.AddWithValue("@symbol", symbol);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlCmd.ExecuteNonQuery();

                sqlTx.Commit();

                return true;


            }
            catch (Exception ex)
            {

                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return false;

            }
            finally
            {

                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlTx != null) sqlTx.Dispose();
                if (sqlConx != null) sqlConx.Close();


            }
        }

        /// <summary>
        /// Joins watchlist to watchlists on watch_list_id, filters by list name and symbol, and
        /// returns true when the count is above zero; the symbol is compared as passed, without
        /// uppercasing, and a failed query also returns false, the same as "not present".
        /// </summary>
        public static bool IsInWatchList(string symbol, string watchListName="Valuations")
        {
            MySqlConnection sqlConx = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCmd = null;
            string querySQL = null;

            try
            {


                StringBuilder b = new StringBuilder();

                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));


                b.Append("select count(*) from watchlist wl, watchlists wls where wl.watch_list_id=wls.watch_list_id and wls.watch_list_name=");
                b.Append("@watchListName").Append(" ");
                b.Append("and wl.symbol=").Append("@symbol").Append(" ");
                b.Append(" order by 1 asc");


                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx);
                sqlCmd.Parameters.AddWithValue("@watchListName", watchListName);
                sqlCmd.Parameters.AddWithValue("@symbol", symbol);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlReader = sqlCmd.ExecuteReader();

                // A count(*) query returns one row, so this only guards against an empty result.
                if (!sqlReader.Read())
                    return false;

                int count = sqlReader.GetInt32(0);

                return count > 0 ? true : false;




            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConx != null) sqlConx.Close();
            }
        }


        /// <summary>
        /// Returns the list's symbols in ascending order; an unknown list name gives an empty list,
        /// while any error gives null, so callers must tell the two apart.
        /// </summary>
        public static  List<string> GetWatchList(String watchListName)
        {
            MySqlConnection sqlConx = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCmd = null;
            List<string> res = new List<string>();

            string querySQL = null;

            try
            {


                StringBuilder b = new StringBuilder();

                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));


                b.Append("select wl.symbol from watchlist wl, watchlists wls where wl.watch_list_id=wls.watch_list_id and wls.watch_list_name=");
                b.Append("@watchListName").Append(" order by 1 asc");

                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx);
                sqlCmd.Parameters.AddWithValue("@watchListName", watchListName);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlReader = sqlCmd.ExecuteReader();

                // Each row contributes its one symbol column, so a list with no members leaves res
                // empty.
                while (sqlReader.Read())
                {
                    string symbol = sqlReader.GetString(0);
                    res.Add(symbol);
                }

                return res;


            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
                
            }
            finally
            {
                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConx != null) sqlConx.Close();
            }
        }

        /// <summary>
        /// Returns null both when no list has this name and on any error; only the first matching
        /// row is read if several share the name.
        /// </summary>
        public static  WatchListItem GetWatchListItem(string watchListName)
        {
            MySqlConnection sqlConx = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCmd = null;
            WatchListItem ans = null;
            string querySQL = null;

            try
            {


                StringBuilder b = new StringBuilder();

                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));


                b.Append("select watch_list_name,watch_list_id from watchlists where watch_list_name=@watchListName");

                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx);
                sqlCmd.Parameters.AddWithValue("@watchListName", watchListName);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlReader = sqlCmd.ExecuteReader();

                // ans stays null unless a row was found, which is how a missing list reaches the
                // caller.
                if (sqlReader.Read())
                {
                    ans = new WatchListItem();
                    ans.WatchListName = sqlReader.GetString(0);
                    ans.WatchListId = sqlReader.GetInt32(1);
                }


                return ans;


            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
                

            }
            finally
            {
                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConx != null) sqlConx.Close();
            }    


        }

        /// <summary>
        /// Returns every list name in the order the database yields them, since the query has no
        /// order by, or null on any error.
        /// </summary>
        public static List<string> GetWatchLists()
        {
            MySqlConnection sqlConx = null;
            MySqlDataReader sqlReader = null;
            MySqlCommand sqlCmd = null;
            List<string> res = new List<string>();

            string querySQL = null;

            try
            {


                StringBuilder b = new StringBuilder();

                sqlConx = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("portfolio_data"));


                b.Append("select watch_list_name from watchlists");

                querySQL = b.ToString();

                sqlCmd = new MySqlCommand(querySQL, sqlConx);

                sqlCmd.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;

                sqlReader = sqlCmd.ExecuteReader();

                while (sqlReader.Read())
                {
                    // The variable holds a list name, not a symbol.
                    string symbol = sqlReader.GetString(0);
                    res.Add(symbol);
                }

                return res;


            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;

            }
            finally
            {
                // The command is disposed, then the reader closed, then the connection closed,
                // each only if it was created before an error.
                if (sqlCmd != null) sqlCmd.Dispose();
                if (sqlReader != null) sqlReader.Close();
                if (sqlConx != null) sqlConx.Close();
            }            
        }

    }
}
