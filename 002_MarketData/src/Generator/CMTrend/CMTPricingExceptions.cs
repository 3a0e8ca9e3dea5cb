/*
 * A list of pricing exceptions that turns each entry into its own name/value collection. It
 * rebuilds the list from such collections in the same order.
 */
using MarketData.MarketDataModel;
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator.CMTrend
{
    public class CMTPricingExceptions : List<CMTPricingException>
    {

        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (CMTPricingException pricingException in this)
            {
                nvpCollections.Add(pricingException.ToNVPCollection());
            }

            return nvpCollections;

        }

        public static CMTPricingExceptions FromNVPCollections(NVPCollections nvpCollections)
        {
            CMTPricingExceptions results = new CMTPricingExceptions();
            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                results.Add(CMTPricingException.FromNVPCollection(nvpCollection));
            }

            return results;
        }

        /// <summary>
        /// Parses one collection and appends the result to the end of this list, leaving existing
        /// entries in place.
        /// </summary>
        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            Add(CMTPricingException.FromNVPCollection(nvpCollection));
        }

    }
}
