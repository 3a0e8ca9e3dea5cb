/*
 * A list of InsiderTransactionSummary items that starts empty or copies, in order, every element
 * of a given list; a null list throws when enumerated.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class InsiderTransactionSummaries : List<InsiderTransactionSummary>
    {
        public InsiderTransactionSummaries(List<InsiderTransactionSummary> insiderTransactionSummaries)
        {
            foreach (InsiderTransactionSummary it in insiderTransactionSummaries)
                Add(it);
        }

        public InsiderTransactionSummaries ()
        {
        }
    }
}
