/*
 * Holds a list of MMCandidate results and converts it to and from NVPCollections, one
 * NVPCollection per candidate in list order. Each element is converted by MMCandidate's own
 * conversion methods.
 */
using System.Collections.Generic;

using MarketData.Utils;
using MarketData.DataAccess;
using MarketData.MarketDataModel;

namespace MarketData.Generator.MMTrend
{
    public class MMCandidates : List<MMTrend.MMCandidate>
    {
        public MMCandidates() : base()
        {

        }
        /// <summary>
        /// Copies the references from the given list in order; the candidates themselves are
        /// shared, not cloned.
        /// </summary>
        public MMCandidates(List<MMCandidate> mmCandidates) : base()
        {
            foreach (MMCandidate mmCandidate in mmCandidates)
                this.Add(mmCandidate);
        }
        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach(var mmCandidate in this)
            {
                nvpCollections.Add(mmCandidate.ToNVPCollection());
            }
            return nvpCollections;
        }
        public static MMCandidates FromNVPCollections(NVPCollections nvpCollections)
        {
            MMCandidates mmCandidates = new MMCandidates();
            foreach(NVPCollection nvpCollection in nvpCollections)
            {
                mmCandidates.Add(MMCandidate.FromNVPCollection(nvpCollection));
            }
            return mmCandidates;
        }
        /// <summary>
        /// Appends one candidate rebuilt from a single NVPCollection.
        /// </summary>
        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            this.Add(MMCandidate.FromNVPCollection(nvpCollection));
        }

    }
}
