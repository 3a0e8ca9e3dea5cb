/*
 * A list of CurveMapping items that adds nothing beyond a parameterless constructor.
 */
using System.Collections.Generic;

namespace MarketData.Generator.TermStructure
{
    public class CurveMappings : List<CurveMapping>
    {
        public CurveMappings()
        { }
    }
}
