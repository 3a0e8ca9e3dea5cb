/*
 * Opens MySQL connections and builds fragments of SQL text. Both CreateMySqlConnection overloads
 * open a pooled connection from a connection string assembled from their arguments. The other
 * helpers turn values into SQL literals: they escape strings with SqlString, format dates through
 * Utility, and assemble IN lists and SET statements for user variables. All of these helpers
 * return text that is spliced into queries, so string values reach SQL only in the form these
 * methods give them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using MySql.Data.MySqlClient;
using MarketData.DataAccess;

namespace MarketData.Utils
{
    public class SqlUtils
    {
        /// <summary>
        /// Public mutable statics, read each time a connection string or SET statement is built, so
        /// changing them affects only later calls.
        /// </summary>
        public static int COMMAND_TIMEOUT = 300;
        public static int MIN_POOL_SIZE = 10;
        public static int MAX_POOL_SIZE = 50;
        public static string COLLATION = "utf8mb4_unicode_ci";

        /// <summary>
        /// Assembles a semicolon-separated connection string with pooling on, 300-second command
        /// and connect timeouts and the utf8mb4 charset, then opens it. The lock on the type makes
        /// opening one at a time across threads. A MySqlException is logged and gives null, so
        /// callers must check the result; other exceptions propagate. The caller owns the open
        /// connection and must close it, which under pooling returns it to the pool.
        /// </summary>
        public static MySqlConnection CreateMySqlConnection(string datasource, string port, string database, string username, string password)
        {
            lock (typeof(SqlUtils))
            {
                try
                {
                    string strConnectSetting = null;
                    StringBuilder builder = new StringBuilder();
                    builder.Append("server=").Append(datasource).Append("; ");
                    builder.Append("user id=").Append(username).Append("; ");
                    builder.Append("password=").Append(password).Append("; ");
                    builder.Append("database=").Append(database).Append("; ");
                    builder.Append("SslMode=").Append("None").Append("; ");
                    builder.Append("pooling=").Append("true").Append(";");
                    builder.Append("MinimumPoolSize=").Append(MIN_POOL_SIZE).Append(";");
                    builder.Append("MaximumPoolSize=").Append(MAX_POOL_SIZE).Append(";");
                    builder.Append("allow user variables=").Append("true").Append("; ");
                    builder.Append("default command timeout=").Append("300").Append("; ");
                    builder.Append("connect timeout=").Append("300").Append(";");
                    builder.Append("charset=").Append("utf8mb4").Append(" ");
                    strConnectSetting = builder.ToString();
                    MySqlConnection connection = new MySqlConnection(strConnectSetting);
                    connection.Open();
                    return connection;
                }
                catch (MySqlException ex)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses the same settings as the other overload, with server, user, password and database
        /// read from the DataSourceEx.
        /// </summary>
        public static MySqlConnection CreateMySqlConnection(DataSourceEx datasource)
        {
            lock (typeof(SqlUtils))
            {
                try
                {
                    string strConnectSetting = null;
                    StringBuilder builder = new StringBuilder();
                    builder.Append("server=").Append(datasource.Datasource).Append("; ");
                    builder.Append("user id=").Append(datasource.Username).Append("; ");
                    builder.Append("password=").Append(datasource.Password).Append("; ");
                    builder.Append("database=").Append(datasource.Database).Append("; ");
                    builder.Append("SslMode=").Append("None").Append("; ");
                    builder.Append("pooling=").Append("true").Append(";");
                    builder.Append("allow user variables=").Append("true").Append("; ");
                    builder.Append("default command timeout=").Append("300").Append("; ");
                    builder.Append("connect timeout=").Append("300").Append(";");
                    builder.Append("MinimumPoolSize=").Append(MIN_POOL_SIZE).Append(";");
                    builder.Append("MaximumPoolSize=").Append(MAX_POOL_SIZE).Append(";");
                    builder.Append("charset=").Append("utf8mb4").Append(" ");
                    strConnectSetting = builder.ToString();
                    MySqlConnection connection = new MySqlConnection(strConnectSetting);
                    connection.Open();
                    return connection;
                }
                catch (MySqlException ex)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, ex.ToString());
                    return null;
                }
            }
        }


        /// <summary>
        /// Uses the same format as SqlDate but skips its Epoch check, so an Epoch date is formatted
        /// like any other.
        /// </summary>
        public static string FormatDate(DateTime dateTime)
        {
            return Utility.DateTimeToStringYYYYHMMHDD(dateTime);
        }

        /// <summary>
        /// Builds a parenthesised, comma-separated list of quoted, escaped strings with duplicates
        /// removed. For example, ["a","O'Neil","a"] gives ('a','O''Neil'). The output follows
        /// Hashtable key order, not input order. Every element must be a string or the cast throws;
        /// an empty list gives "()".
        /// </summary>
        public static string CreateInClause(ArrayList list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Hashtable hashtable = new Hashtable();
            foreach (string str in list)
            {
                if (!hashtable.ContainsKey((object)str))
                    hashtable.Add((object)str, (object)str);
            }
            // Only the local parameter is reassigned to the distinct keys; the caller's list is
            // left unchanged.
            list = new ArrayList((ICollection)hashtable.Keys);
            stringBuilder.Append("(");
            for (int index = 0; index < list.Count; ++index)
            {
                stringBuilder.Append("'").Append(SqlString((string)list[index])).Append("'");
                if (index < list.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Does the same as the ArrayList overload, for a List&lt;string&gt;.
        /// </summary>
        public static string CreateInClause(List<string> list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Hashtable hashtable = new Hashtable();
            foreach (string str in list)
            {
                if (!hashtable.ContainsKey((object)str))
                    hashtable.Add((object)str, (object)str);
            }
            ArrayList arrayList = new ArrayList((ICollection)hashtable.Keys);
            stringBuilder.Append("(");
            for (int index = 0; index < arrayList.Count; ++index)
            {
                stringBuilder.Append("'").Append(SqlString((string)arrayList[index])).Append("'");
                if (index < arrayList.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Items that parse as integers are written bare in invariant form; all others are quoted
        /// and escaped. For example, ["42"," 7","x","42"] gives 42, 7 and 'x' in hash order.
        /// NumberStyles.Integer allows surrounding blanks and a sign, so "007" is written as 7.
        /// </summary>
        public static string CreateInClauseInt(List<string> list)
        {
            ArrayList arrayList = new ArrayList();
            StringBuilder stringBuilder = new StringBuilder();
            Hashtable hashtable = new Hashtable();
            foreach (string str in list)
            {
                if (!hashtable.ContainsKey((object)str))
                    hashtable.Add((object)str, (object)str);
            }
            arrayList = new ArrayList((ICollection)hashtable.Keys);
            stringBuilder.Append("(");
            for (int index = 0; index < arrayList.Count; ++index)
            {
                string item = (string)arrayList[index];
                long number;
                if (long.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    stringBuilder.Append(number.ToString(CultureInfo.InvariantCulture));
                else
                    stringBuilder.Append(SqlString(item, true));
                if (index < arrayList.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes distinct ints, unquoted, in hash order; an empty list gives "()".
        /// </summary>
        public static string CreateInClauseInt(List<int> list)
        {
            ArrayList arrayList = new ArrayList();
            StringBuilder stringBuilder = new StringBuilder();
            Hashtable hashtable = new Hashtable();
            foreach (int num in list)
            {
                if (!hashtable.ContainsKey((object)num))
                    hashtable.Add((object)num, (object)num);
            }
            arrayList = new ArrayList((ICollection)hashtable.Keys);
            stringBuilder.Append("(");
            for (int index = 0; index < arrayList.Count; ++index)
            {
                stringBuilder.Append((int)arrayList[index]);
                if (index < arrayList.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each date is formatted first and duplicates are removed on that text, so dates that
        /// format alike collapse into one quoted entry.
        /// </summary>
        public static string CreateInClauseYear(List<DateTime> list)
        {
            ArrayList arrayList = new ArrayList();
            StringBuilder stringBuilder = new StringBuilder();
            Hashtable hashtable = new Hashtable();
            foreach (DateTime dateTime in list)
            {
                string key = Utility.DateTimeToStringYYYYHMMHDD(dateTime);
                if (!hashtable.ContainsKey((object)key))
                    hashtable.Add((object)key, (object)key);
            }
            arrayList = new ArrayList((ICollection)hashtable.Keys);
            stringBuilder.Append("(");
            for (int index = 0; index < arrayList.Count; ++index)
            {
                stringBuilder.Append(Utility.AddQuotes((string)arrayList[index]));
                if (index < arrayList.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Unlike the other IN-list builders, keeps input order and duplicates, so [3,1,3] gives
        /// (3,1,3).
        /// </summary>
        public static string CreateInClause(List<int> list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("(");
            for (int index = 0; index < list.Count; ++index)
            {
                stringBuilder.Append(list[index].ToString());
                if (index < list.Count - 1)
                    stringBuilder.Append(",");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns SqlDateTime.MinValue, January 1 1753, the earliest value SQL Server's datetime
        /// type holds.
        /// </summary>
        public static DateTime MinSqlDate()
        {
            return System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Wraps the text in single quotes without escaping it; a null item gives ''.
        /// </summary>
        public static string AddQuotes(string item)
        {
            return "'" + item + "'";
        }
        
        /// <summary>
        /// An Epoch date stands for "no date" and gives null. The caller must turn that null into
        /// SQL NULL, as Set(string, DateTime) does.
        /// </summary>
        public static string SqlDate(DateTime dateTime, bool addQuotes = false)
        {
            if (Utility.IsEpoch(dateTime))
                return null;

            if (addQuotes)
                return AddQuotes(Utility.DateTimeToStringYYYYHMMHDD(dateTime));

            return Utility.DateTimeToStringYYYYHMMHDD(dateTime);
        }
  
        /// <summary>
        /// Has no Epoch check, unlike SqlDate, so an Epoch value is written out as a date.
        /// </summary>
        public static string ToSqlDateTime(DateTime dateTime, bool addQuotes = false)
        {
            if (addQuotes)
                return AddQuotes(Utility.DateTimeToStringYYYYHMMHDDHHMMSS(dateTime));

            return Utility.DateTimeToStringYYYYHMMHDDHHMMSS(dateTime);
        }

        public static string ToSqlDateTimeTT(DateTime dateTime, bool addQuotes = false)
        {
            if (addQuotes)
                return AddQuotes(Utility.DateTimeToStringYYYYHMMHDDHHMMSSTT(dateTime));

            return Utility.DateTimeToStringYYYYHMMHDDHHMMSSTT(dateTime);
        }

        /// <summary>
        /// Doubles each single quote and each backslash, so O'Neil\x becomes O''Neil\\x and the
        /// text stays one MySQL string literal once quoted. A null value throws when the loop
        /// enumerates it.
        /// </summary>
        public static string SqlString(string value, bool addQuotes = false)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (char ch in value)
            {
                stringBuilder.Append(ch);

                if (ch == '\'')
                    stringBuilder.Append("'");
                else if (ch == '\\')
                    stringBuilder.Append('\\');
            }

            if (addQuotes)
                return AddQuotes(stringBuilder.ToString());

            return stringBuilder.ToString();
        }

        public static string ToSqlString(string value)
        {
            return SqlUtils.SqlString(value, true);
        }
   


        public static string Set(string name, string value)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("SET ").Append(name).Append("=").Append(AddQuotes(value == null ? null : SqlString(value))).Append(" ").Append(Collation()).Append(";");
            return stringBuilder.ToString();
        }

        public static string Set(string name, DateTime date)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // An Epoch date makes SqlDate return null, so the statement becomes "SET @x=NULL;".
            string sqlDate = SqlUtils.SqlDate(date, true);
            stringBuilder.Append("SET ").Append(name).Append("=").Append(sqlDate == null ? "NULL" : sqlDate + " " + Collation()).Append(";");
            return stringBuilder.ToString();
        }

        private static string Collation()
        {
            return "COLLATE " + COLLATION;
        }


    }
 }
