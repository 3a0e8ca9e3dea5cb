/*
 * Reads and writes the headlines table of the market_data source; the per-headline reads left-join
 * securitymaster to pick up a company name. Each public method opens its own connection through
 * MainDataSource, runs one command and closes command, reader and connection in finally. On
 * failure, reads log at DEBUG and return what they have gathered so far, or Utility.Epoch for the
 * max date, instead of throwing. Writes go through InsertHeadlines, which dedupes the batch and
 * then, for each headline, calls HeadlineExists and then InsertHeadline on one shared connection
 * and transaction, committing once at the end.
 */
using MarketData;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
namespace MarketData.DataAccess
{
    /// <summary>
    /// Static-only accessor: the private constructor blocks instances, so callers use the static
    /// methods directly.
    /// </summary>
    public class HeadlinesDA
    {
        private HeadlinesDA() { }

        /// <summary>
        /// Returns the latest asof in headlines, or Utility.Epoch when no row is read or anything
        /// in the query or the read throws.
        /// </summary>
        public static DateTime GetMaxHeadlineDate()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            // Epoch is the fallback value a caller can test for, for example with Utility.IsEpoch,
            // to mean "no date found".
            DateTime maxDate = Utility.Epoch;
            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select max(asof) from headlines");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();

                // max() yields at most one row, so a single Read is enough; with no row, maxDate
                // stays at Epoch.
                if (reader.Read())
                {
                    maxDate = reader.GetDateTime(0);
                }

                return maxDate;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                // The finally block still runs after this return, so the connection is closed on
                // the failure path too.
                return Utility.Epoch;
            }
            finally
            {
                // The command is disposed first, then the reader is closed, then the connection;
                // each is null-checked because an exception may come before it was assigned.
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Lists each distinct headline date once, newest first, as display strings; on failure it
        /// returns the dates read so far, possibly none.
        /// </summary>
        public static List<string> GetHeadlineDates()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            List<string> headlineDates = new List<string>();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select distinct asof from headlines order by 1 desc");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    var dtHeadline = reader.GetDateTime(0);
                    // ToShortDateString formats with the current culture, so the text depends on
                    // the machine's regional settings and holds no time part.
                    headlineDates.Add(dtHeadline.ToShortDateString());
                }

                return headlineDates;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);

                return headlineDates;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// All headlines for one symbol across all dates, newest asof first and, within a date,
        /// latest modified first.
        /// </summary>
        public static MarketDataModel.Headlines GetHeadlines(string symbol)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            MarketDataModel.Headlines headlines = new MarketDataModel.Headlines();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The left outer join keeps headlines whose symbol has no securitymaster row; the
                // symbol goes in as a parameter, not as text in the SQL.
                sqlStringBuilder.Append("select h.symbol, h.asof, h.headline, h.source, h.modified,sm.company from headlines h left outer join securitymaster sm on h.symbol=sm.symbol where h.symbol=@symbol");
                sqlStringBuilder.Append(" order by h.asof desc, h.modified desc");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    MarketDataModel.Headline headline = new MarketDataModel.Headline();
                    // Symbol is taken from the argument rather than column 0; both are equal
                    // because the where clause filters on it.
                    headline.Symbol = symbol;
                    headline.Date = reader.GetDateTime(1);
                    headline.Entry = reader.GetString(2);
                    headline.Source = reader.GetString(3);
                    headline.Modified = reader.GetDateTime(4);
                    // A headline without a securitymaster match has a NULL company, read as null.
                    headline.CompanyName = reader.IsDBNull(5) ? null : reader.GetString(5);
                    headlines.Add(headline);
                }
                return headlines;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return headlines;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Every headline in the table with no filter: ordered by asof descending, then symbol
        /// ascending, then modified descending, so each day's rows are grouped by symbol.
        /// </summary>
        public static MarketDataModel.Headlines GetHeadlines()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            MarketDataModel.Headlines headlines = new MarketDataModel.Headlines();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select h.symbol, h.asof, h.headline, h.source, h.modified, sm.company from headlines h left outer join securitymaster sm on h.symbol=sm.symbol");
                sqlStringBuilder.Append(" order by h.asof desc,h.symbol,h.modified desc;");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    MarketDataModel.Headline headline = new MarketDataModel.Headline();
                    headline.Symbol = reader.GetString(0);
                    headline.Date = reader.GetDateTime(1);
                    headline.Entry = reader.GetString(2);
                    headline.Source = reader.GetString(3);
                    headline.Modified = reader.GetDateTime(4);
                    headline.CompanyName = reader.IsDBNull(5) ? null : reader.GetString(5);
                    headlines.Add(headline);
                }
                return headlines;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return headlines;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Headlines from the single most recent asof in the table only; an empty table gives an
        /// empty collection.
        /// </summary>
        public static MarketDataModel.Headlines GetLatestHeadlines()
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            MarketDataModel.Headlines headlines = new MarketDataModel.Headlines();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select h.symbol, h.asof, h.headline, h.source, h.modified, sm.company from headlines h left outer join securitymaster sm on h.symbol=sm.symbol");
                // The subquery picks the table-wide max(asof); on an empty table it is NULL, and
                // asof=NULL matches no row.
                sqlStringBuilder.Append(" where h.asof=(select max(asof) from headlines)");
                // All rows share one asof, so the order is effectively latest modified first, with
                // symbol descending to break ties.
                sqlStringBuilder.Append(" order by h.asof desc,h.modified desc,h.symbol desc;");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    MarketDataModel.Headline headline = new MarketDataModel.Headline();
                    headline.Symbol = reader.GetString(0);
                    headline.Date = reader.GetDateTime(1);
                    headline.Entry = reader.GetString(2);
                    headline.Source = reader.GetString(3);
                    headline.Modified = reader.GetDateTime(4);
                    headline.CompanyName = reader.IsDBNull(5) ? null : reader.GetString(5);
                    headlines.Add(headline);
                }
                return headlines;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return headlines;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Headlines for one symbol on one date, latest modified first, because asof is fixed by
        /// the filter.
        /// </summary>
        public static MarketDataModel.Headlines GetHeadlines(string symbol, DateTime dateTime)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            MarketDataModel.Headlines headlines = new MarketDataModel.Headlines();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // The date is formatted by SqlUtils.SqlDate and inserted as quoted text, while the
                // symbol below stays a bound parameter.
                sqlStringBuilder.Append("select h.symbol, h.asof, h.headline, h.source, h.modified, sm.company from headlines h left outer join securitymaster sm on h.symbol=sm.symbol where h.asof=").Append(SqlUtils.AddQuotes(SqlUtils.SqlDate(dateTime, false)));
                sqlStringBuilder.Append(" and h.symbol=@symbol");
                sqlStringBuilder.Append(" order by h.asof desc, h.modified desc");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", symbol);
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    MarketDataModel.Headline headline = new MarketDataModel.Headline();
                    headline.Symbol = reader.GetString(0);
                    headline.Date = reader.GetDateTime(1);
                    headline.Entry = reader.GetString(2);
                    headline.Source = reader.GetString(3);
                    headline.Modified = reader.GetDateTime(4);
                    headline.CompanyName = reader.IsDBNull(5) ? null : reader.GetString(5);
                    headlines.Add(headline);
                }
                return headlines;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return headlines;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Headlines for every symbol on one date, meant to be ordered by latest modified, then by
        /// symbol.
        /// </summary>
        public static MarketDataModel.Headlines GetHeadlines(DateTime dateTime)
        {
            MySqlConnection sqlConnection = null;
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;
            MarketDataModel.Headlines headlines = new MarketDataModel.Headlines();

            try
            {
                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                sqlStringBuilder.Append("select h.symbol, h.asof, h.headline, h.source, h.modified, sm.company from headlines h left outer join securitymaster sm on h.symbol=sm.symbol where h.asof=").Append(SqlUtils.AddQuotes(SqlUtils.SqlDate(dateTime, false)));
                sqlStringBuilder.Append("order by h.modified desc,h.symbol");
                sqlString = sqlStringBuilder.ToString();

                sqlCommand = new MySqlCommand(sqlString, sqlConnection);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    MarketDataModel.Headline headline = new MarketDataModel.Headline();
                    headline.Symbol = reader.GetString(0);
                    headline.Date = reader.GetDateTime(1);
                    headline.Entry = reader.GetString(2);
                    headline.Source = reader.GetString(3);
                    headline.Modified = reader.GetDateTime(4);
                    headline.CompanyName = reader.IsDBNull(5) ? null : reader.GetString(5);
                    headlines.Add(headline);
                }
                return headlines;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return headlines;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (reader != null)
                    reader.Close();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Saves a batch of headlines in one transaction, skipping any HeadlineExists reports as
        /// present; it returns false for a null or empty batch, before any connection opens, and
        /// true only after the commit.
        /// </summary>
        public static Boolean InsertHeadlines(MarketDataModel.Headlines headlines)
        {
            MySqlCommand sqlCommand = null;
            MySqlConnection sqlConnection = null;
            MySqlTransaction sqlTransaction = null;
            try
            {
                if (headlines == null || headlines.Count == 0)
                    return false;

                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlConnection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource("market_data"));
                // ReadCommitted isolation; the same transaction is passed to every check and
                // insert so they all run as one unit.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                // Duplicates inside the batch are removed first, using HeadlinesEqualityComparer.
                // The parameter is rebound to a new collection, so the caller's collection is not
                // changed.
                headlines = new MarketDataModel.Headlines(headlines.Distinct(new MarketDataModel.HeadlinesEqualityComparer()).ToList());

                foreach (MarketDataModel.Headline headline in headlines)
                {
                    // The check runs in the same transaction as the earlier inserts, so a headline
                    // inserted earlier in this loop counts as existing for later rows.
                    // InsertHeadline's bool is not checked: a row that fails is logged there and
                    // the loop goes on.
                    if (!HeadlineExists(headline, sqlConnection, sqlTransaction))
                        InsertHeadline(headline, sqlConnection, sqlTransaction);
                }
                // Commit runs only after the whole loop; if an exception escapes first, the
                // transaction is disposed uncommitted in finally.
                sqlTransaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return false;
            }
            finally
            {
                if (sqlCommand != null)
                    sqlCommand.Dispose();

                if (sqlTransaction != null)
                    sqlTransaction.Dispose();

                if (sqlConnection != null)
                    sqlConnection.Close();
            }
        }

        /// <summary>
        /// Inserts one headline through the caller's connection and transaction and leaves both
        /// open for the next row. It returns false without touching the database when the headline,
        /// its Symbol or its Entry is null.
        /// </summary>
        private static Boolean InsertHeadline(MarketDataModel.Headline headline, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            MySqlCommand sqlCommand = null;
            string sqlString = null;

            try
            {

                if ((headline == null || headline.Symbol == null) || headline.Entry == null)
                    return false;

                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlStringBuilder.Append("insert into Headlines(symbol,asof,headline,source,modified) values(");
                sqlStringBuilder.Append("@symbol").Append(",");
                // The asof date is formatted and quoted into the SQL text, as it is in
                // HeadlineExists, so both compare the same date form.
                sqlStringBuilder.Append(SqlUtils.AddQuotes(SqlUtils.SqlDate(headline.Date, false))).Append(",");
                sqlStringBuilder.Append("@headline").Append(",");
                sqlStringBuilder.Append("@source").Append(",");
                // A Modified equal to Utility.Epoch is treated as unset and replaced with the
                // current local time; any other value is stored as given.
                if (Utility.IsEpoch(headline.Modified))
                    sqlStringBuilder.Append(SqlUtils.AddQuotes(SqlUtils.ToSqlDateTime(DateTime.Now, false)));
                else
                    sqlStringBuilder.Append(SqlUtils.AddQuotes(SqlUtils.ToSqlDateTime(headline.Modified, false)));
                sqlStringBuilder.Append(")");
                sqlString = sqlStringBuilder.ToString();

                // The command must carry the transaction; otherwise the insert would not be part
                // of the batch that InsertHeadlines commits.
                sqlCommand = new MySqlCommand(sqlString, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@symbol", headline.Symbol);
                sqlCommand.Parameters.AddWithValue("@headline", headline.Entry);
                sqlCommand.Parameters.AddWithValue("@source", headline.Source);
                sqlCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // The logged SQL shows @symbol, @headline and @source as placeholders, not their
                // values; only the two dates appear literally.
                MDTrace.WriteLine(LogLevel.DEBUG, $"Query was '{sqlString}'");
                return false;
            }
            finally
            {
                // Only the command is disposed here; the connection and transaction belong to
                // InsertHeadlines.
                if (sqlCommand != null)
                    sqlCommand.Dispose();
            }
        }

        /// <summary>
        /// Reports whether a row with the same asof date and the same headline text is already
        /// stored. Symbol is not part of the match, so the same text on the same date under another
        /// symbol also counts as existing.
        /// </summary>
        private static Boolean HeadlineExists(MarketDataModel.Headline headline, MySqlConnection sqlConnection, MySqlTransaction sqlTransaction)
        {
            MySqlDataReader reader = null;
            MySqlCommand sqlCommand = null;
            string sqlString = null;

            try
            {

                // A null headline or null Symbol is reported as not existing; InsertHeadline
                // rejects the same cases, so nothing is written for them.
                if (headline == null || headline.Symbol == null)
                    return false;

                StringBuilder sqlStringBuilder = new StringBuilder();

                sqlStringBuilder.Append("select count(*) from headlines where ");
                sqlStringBuilder.Append(" asof=").Append(SqlUtils.AddQuotes(SqlUtils.SqlDate(headline.Date, false))).Append(" and ");
                sqlStringBuilder.Append(" headline=@headline");
                sqlString = sqlStringBuilder.ToString();
                sqlCommand = new MySqlCommand(sqlString, sqlConnection, sqlTransaction);
                sqlCommand.CommandTimeout = SqlUtils.COMMAND_TIMEOUT;
                sqlCommand.Parameters.AddWithValue("@headline", headline.Entry);
                reader = sqlCommand.ExecuteReader();

                if (!reader.Read())
                    return false;

                // Any count above zero means the row exists; for example a count of 2 returns
                // true.
                return (reader.GetInt32(0) == 0) ? false : true;

            }
            catch (Exception ex)
            {

                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                // A failed check reports false, so the caller goes on to try the insert.
                return false;

            }
            finally
            {

                if (sqlCommand != null)
                    sqlCommand.Dispose();

                // The reader must be closed before InsertHeadline runs its next command on this
                // same connection, since MySqlConnection allows only one open reader at a time.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }
    }
}
