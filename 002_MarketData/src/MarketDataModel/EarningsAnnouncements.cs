/*
 * A list of EarningsAnnouncement; the list constructor copies the given references into a new
 * list.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class EarningsAnnouncements : List<EarningsAnnouncement>
    {
        public EarningsAnnouncements() { }
        public EarningsAnnouncements(List<EarningsAnnouncement> earningsAnnouncements)
        {
            foreach (EarningsAnnouncement earningsAnnouncement in earningsAnnouncements)
                Add(earningsAnnouncement);
        }
    }
}
