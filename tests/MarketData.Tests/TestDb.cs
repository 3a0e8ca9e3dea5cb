using MarketData.DataAccess;
using MarketData.Utils;
using MySql.Data.MySqlClient;
using Xunit;

// The test classes share the databases' tables, and libgdiplus crashes when drawn on from several threads at once: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MarketData.Tests
{
    // Runs test SQL against the databases the library reads; each test inserts and clears its own rows.
    public static class TestDb
    {
        public static void Execute(string database, string sql, params object[] parameters)
        {
            using (MySqlConnection connection = SqlUtils.CreateMySqlConnection(MainDataSource.Instance.LocateDataSource(database)))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                for (int index = 0; index < parameters.Length; index++) command.Parameters.AddWithValue("@p" + index, parameters[index]);
                command.ExecuteNonQuery();
            }
        }

        public static void Market(string sql, params object[] parameters) { Execute("market_data", sql, parameters); }

        public static void Portfolio(string sql, params object[] parameters) { Execute("portfolio_data", sql, parameters); }
    }
}
