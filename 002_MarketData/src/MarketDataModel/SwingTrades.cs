/*
 * A list of swing trades with a check for any entry on a given calendar day, comparing dates
 * without times; an empty list returns false.
 */
using System.Collections.Generic;
using System.Linq;


namespace MarketData.MarketDataModel
{
    public class SwingTrades : List<SwingTrade>
    {
        public bool HasEntryOn(System.DateTime date) 
        {
            if (Count == 0)
                return false;
            return this.Where(x=>x.EntryDate.Date.Equals(date.Date)).Count() > 0? true: false;            
        }
    }
}
