using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator.CMTrend
{
    /// <summary>
    /// A list of candidates that converts to and from name/value collections, one per candidate.
    /// </summary>
    public class CMTCandidates : List<CMTCandidate>
    {
        public CMTCandidates()
        {
        }

        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (CMTCandidate cmtCandidate in this)
                nvpCollections.Add(cmtCandidate.ToNVPCollection());
            return nvpCollections;
        }

        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            Add(CMTCandidate.FromNVPCollection(nvpCollection));
        }
    }
}
