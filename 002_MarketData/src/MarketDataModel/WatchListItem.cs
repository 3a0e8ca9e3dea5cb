using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One named watch list and its id, as WatchListDA reads it from watchlists.
    /// </summary>
    public class WatchListItem
    {
        public string WatchListName { get; set; }
        public int WatchListId { get; set; }
    }
}
