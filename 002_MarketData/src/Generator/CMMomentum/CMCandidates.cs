/*
 * A List of CMCandidate whose second constructor copies a list's elements in order, used to rewrap
 * sorted LINQ results.
 */
using System.Collections.Generic;

namespace MarketData.Generator.CMMomentum
{
    public class CMCandidates : List<CMCandidate>
    {
        public CMCandidates() { }

        public CMCandidates(List<CMCandidate> cmCandidates) {  
            foreach(CMCandidate cmCandidate in cmCandidates)
            {
                this.Add(cmCandidate);
            } 
        }
    }
}
