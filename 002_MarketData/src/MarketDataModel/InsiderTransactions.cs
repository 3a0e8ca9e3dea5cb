/*
 * A named list type for InsiderTransaction items that adds only an empty constructor.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class InsiderTransactions : List<InsiderTransaction>
    {
        public InsiderTransactions()
        {
        }
    }
}
