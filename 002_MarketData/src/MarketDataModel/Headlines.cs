/*
 * A list of Headline; the list constructor copies the given references into a new list.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Headlines : List<Headline>
    {
        public Headlines() { }
        public Headlines(List<Headline> headlines)
        {
            foreach (Headline headline in headlines)
                Add(headline);
        }

    }
}
