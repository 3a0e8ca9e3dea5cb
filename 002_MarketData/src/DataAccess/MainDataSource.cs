/*
 * Builds one shared registry of database connection settings, read from the application's
 * appSettings. The first read of MainDataSource.Instance creates the single instance under a lock
 * and loads two DataSourceEx entries, keyed "market_data" and "portfolio_data". Each entry is
 * parsed from the appSettings value that has the same name. LocateDataSource then hands them out
 * by key, and ZacksRankDA passes the result to SqlUtils.CreateMySqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using MarketData.Utils;

namespace MarketData.DataAccess
{
    public class MainDataSource
    {
        /// <summary>
        /// Created lazily by Instance and left null until the first read, so no configuration is
        /// parsed before then.
        /// </summary>
        private static MainDataSource mainDataSource = null;

        /// <summary>
        /// Filled only inside Instance, so it holds just the two entries added there.
        /// </summary>
        private Dictionary<string, DataSourceEx> dataSourceDictionary = new Dictionary<string, DataSourceEx>();
        private MainDataSource()
        {
        }

        public static MainDataSource Instance
        {
            get
            {
                // Locking on the Type object makes concurrent first reads build and fill one
                // instance; every later read also takes this lock.
                lock (typeof(MainDataSource))
                {
                    if (mainDataSource == null)
                    {
                        mainDataSource = new MainDataSource();
                        // mainDataSource is already assigned at this point, so if either
                        // constructor throws, the instance keeps a partly filled dictionary and
                        // later reads return it without loading again.
                        DataSourceEx marketDataSource = new DataSourceEx("market_data");
                        mainDataSource.dataSourceDictionary.Add("market_data", marketDataSource);
                        DataSourceEx portfolioDataSource = new DataSourceEx("portfolio_data");
                        mainDataSource.dataSourceDictionary.Add("portfolio_data", portfolioDataSource);
                    }
                    return mainDataSource;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for any key other than the two loaded by Instance. It reads
        /// the static instance's dictionary, which exists once Instance has run.
        /// </summary>
        public DataSourceEx LocateDataSource(string sourceKey)
        {
            return mainDataSource.dataSourceDictionary[sourceKey];
        }

    }

    /// <summary>
    /// The configuration constructor fills Database, Datasource, Username and Password; Key and
    /// Port stay null unless set through their properties.
    /// </summary>
    [Serializable()]
    public sealed class DataSourceEx
    {
        private string key;
        private string database;
        private string datasource;
        private string username;
        private string password;
        private string port;

        public DataSourceEx()
        {
        }

        public DataSourceEx(string configurationKey)
        {
            // Each indexer read throws KeyNotFoundException if that name is absent, and names
            // match case-sensitively under the default string comparer.
            Dictionary<string, string> configurationSettings = CreateConfigurationSettings(configurationKey);
            Database = configurationSettings["Database"];
            Datasource = configurationSettings["Datasource"];
            Username = configurationSettings["Username"];
            Password = configurationSettings["Password"];
        }

        /// <summary>
        /// Parses "Database=x;Datasource=y;..." into a dictionary. A trailing semicolon, an entry
        /// without "=", or a repeated name throws. An "=" inside a value is kept as part of the
        /// value. A missing setting makes the Split call throw.
        /// </summary>
        private static Dictionary<string, string> CreateConfigurationSettings(string configurationKey)
        {
            string parameters = ConfigurationManager.AppSettings[configurationKey];
            string[] keyValuePairs = parameters.Split(';');
            Dictionary<string, string> configurationSettings = new Dictionary<string, string>();
            foreach (string keyValuePair in keyValuePairs)
            {
                // Names and values are not trimmed, so "Database = x" stores the name "Database "
                // and the later lookup of "Database" fails.
                string[] pair = keyValuePair.Split(new char[] { '=' }, 2);
                configurationSettings.Add(pair[0], pair[1]);
            }
            return configurationSettings;
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public string Database
        {
            get
            {
                return database;
            }
            set
            {
                database = value;
            }
        }

        public string Datasource
        {
            get
            {
                return datasource;
            }
            set
            {
                datasource = value;
            }
        }

        public string Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
            }
        }

        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        /// <summary>
        /// The password goes through Utility.AsteriskForString instead of being appended directly;
        /// other null fields append nothing, giving for example Key=''.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("Key='").Append(key).Append("', ");
            sqlBuilder.Append("Database='").Append(database).Append("', ");
            sqlBuilder.Append("DataSource='").Append(datasource).Append("', ");
            sqlBuilder.Append("Port='").Append(port).Append("', ");
            sqlBuilder.Append("UserName='").Append(username).Append("', ");
            sqlBuilder.Append("Password='").Append(Utility.AsteriskForString(password)).Append("'");
            return sqlBuilder.ToString();
        }
    }
}
