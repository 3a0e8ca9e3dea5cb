/*
 * One news headline for a symbol, with its date, company name, text, source and modification time.
 */
using System;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    public class Headline
    {
        public Headline() { }
        /// <summary>
        /// Copies all six properties, so the new headline keeps the original's Modified time rather
        /// than taking a new one.
        /// </summary>
        public Headline(Headline headline)
        {
            Date = headline.Date;
            Symbol = headline.Symbol;
            CompanyName = headline.CompanyName;
            Entry = headline.Entry;
            Modified = headline.Modified;
            Source = headline.Source;
        }
        /// <summary>
        /// Leaves Source and CompanyName null and sets Modified to the local current time.
        /// </summary>
        public Headline(string symbol, DateTime date, string entry)
        {
            Symbol = symbol;
            Date = date;
            Entry = entry;
            Modified = DateTime.Now;
        }
        public DateTime Date { get; set; }
        public string Symbol { get; set; }
        public string CompanyName { get; set; }
        public string Entry { get; set; }
        public DateTime Modified { get; set; }
        public string Source { get; set; }
    }
}
