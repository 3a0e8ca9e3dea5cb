/*
 * Orders AcquirersMultipleItem objects by acquirer's multiple for the ranking in
 * AcquirersMultipeGenerator: NaN values first, then from highest to lowest.
 */
using System;
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator
{
    public class AcquirersMultipleItemSorter : IComparer<AcquirersMultipleItem>
    {
        /// <summary>
        /// Returning 1 when v1 is smaller puts larger multiples first: comparing 4 with 9 returns
        /// 1, so 9 sorts before 4. Two NaNs compare as equal.
        /// </summary>
        public int Compare(AcquirersMultipleItem v1,AcquirersMultipleItem v2)
        {
            if (Double.IsNaN(v1.AcquirersMultiple) && Double.IsNaN(v2.AcquirersMultiple))
                return 0;
            if (Double.IsNaN(v1.AcquirersMultiple))
                return -1;
            if (Double.IsNaN(v2.AcquirersMultiple))
                return 1;
            if (v1.AcquirersMultiple.Equals(v2.AcquirersMultiple))
                return 0;
            if (v1.AcquirersMultiple < v2.AcquirersMultiple)
                return 1;
            return -1;
        }
    }
}
