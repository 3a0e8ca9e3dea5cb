/*
 * A list of SECFiling objects with a Distinct that keeps the first filing for each combination of
 * symbol, accession number, sequence and filing day.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class SECFilings : List<SECFiling>
    {
        public SECFilings() {}
        /// <summary>
        /// Copies the filings in order; a null list throws when enumerated.
        /// </summary>
        public SECFilings(List<SECFiling> secFilings)
        {
            foreach (SECFiling secFiling in secFilings)
                Add(secFiling);
        }
        /// <summary>
        /// The key uses only the date part, through the culture-dependent ToShortDateString, so
        /// filings that differ only in time collide. As an instance method, this is chosen over
        /// LINQ's Distinct when called on a SECFilings.
        /// </summary>
        public SECFilings Distinct()
        {
            Dictionary<string, SECFiling> hashFilings = new Dictionary<string, SECFiling>();
            foreach(SECFiling filing in this)
            {
                string key = filing.Symbol + filing.SECAccessionNumber + filing.Sequence.ToString() + filing.FilingDate.ToShortDateString();
                if(!hashFilings.ContainsKey(key))
                    hashFilings.Add(key, filing);
            }

            return new SECFilings(new List<SECFiling>(hashFilings.Values));
        }
    }
}
