/*
 * Gives the CMTrend generator its own positions type, adding nothing to the Positions base it
 * derives from.
 */
using MarketData.Generator.Momentum;

namespace MarketData.Generator.CMTrend
{
     
    public class ActivePositions : Positions
    {
        #region Constructors

        public ActivePositions() : base()
        { 
          
        }
         
        #endregion
    }
}
