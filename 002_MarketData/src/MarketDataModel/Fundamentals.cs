/*
 * A typed list of Fundamental records with no behaviour beyond List.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Fundamentals : List<Fundamental>
    {
        public Fundamentals() : base()
        {
        }
    }
}
