/*
 * Two comparers that order MACDFastSlowSignal items by Date in opposite directions.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class MACDFastSlowSignalsComparerDesc : IComparer<MACDFastSlowSignal>
    {
        public int Compare(MACDFastSlowSignal macd1, MACDFastSlowSignal macd2)
        {
            // Returns -1 when macd1 is earlier, so sorting with this puts the oldest date first;
            // equal dates return 0.
            if (macd1.Date < macd2.Date) return -1;
            else if (macd1.Date > macd2.Date) return 1;
            else return 0;
        }
    }
    public class MACDFastSlowSignalsComparerAsc : IComparer<MACDFastSlowSignal>
    {
        public int Compare(MACDFastSlowSignal macd1, MACDFastSlowSignal macd2)
        {
            // The signs are reversed here, so the newest date sorts first.
            if (macd1.Date > macd2.Date) return -1;
            else if (macd1.Date < macd2.Date) return 1;
            else return 0;
        }
    }
}
