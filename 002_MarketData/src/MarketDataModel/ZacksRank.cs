/*
 * Holds a rank and its type for one symbol on one date, both kept as strings.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class ZacksRank
    {
        public string Symbol { get; set; }
        public DateTime Date { get; set; }
        public string Rank { get; set; }
        public string Type { get; set; }
    }
}
