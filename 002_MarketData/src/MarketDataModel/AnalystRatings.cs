using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// A list of analyst ratings, as AnalystRatingsDA reads them.
    /// </summary>
    public class AnalystRatings : List<AnalystRating>
    {
        public AnalystRatings() { }

        /// <summary>
        /// Sets each rating's UpgradePercentile to the percent of its symbol's ratings in this list that are "Upgrades".
        /// </summary>
        public void CalculateUpdatePercentiles()
        {
            foreach (IGrouping<string, AnalystRating> group in this.GroupBy(rating => rating.Symbol))
            {
                double percentile = group.Count(rating => "Upgrades".Equals(rating.Type)) * 100.0 / group.Count();
                foreach (AnalystRating rating in group) rating.UpgradePercentile = percentile;
            }
        }
    }
}
