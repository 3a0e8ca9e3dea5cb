/*
 * Splits items into a requested number of equal-width bins by their BinValue. CreateBins sorts the
 * caller's list in place and takes its first and last items as minimum and maximum. It then builds
 * bins + 1 boundaries and puts each item into the bin whose half-open range [lower, upper) holds
 * its value. Null or empty input returns that many empty bins.
 */
using System;
using System.Collections.Generic;

namespace MarketData.Numerical
{
    public class BinCollection<T> : List<BinItems<T>> {
        public BinCollection() {
        }
    }
    public class BinItems<T> : List<T> {
        public BinItems() : base(){
        }

        public BinItems(List<T> list) : base()
        {
            foreach (T t in list)
                base.Add(t);
        }
    }
    public class BinHelper<T> where T : IBinValueExtractor
    {
        public static BinCollection<T> CreateBins(BinItems<T> items, int bins)
        {
            BinCollection<T> bincollection = new BinCollection<T>();
            if (items == null || items.Count == 0) {
                for (int i = 0; i < bins; i++)
                    bincollection.Add(new BinItems<T>());

                return bincollection;
            }

            items.Sort();
            T mintvalue = items[0];
            T maxtvalue = items[items.Count - 1];

            // Example: values 0 to 10 with two bins give width 5 and bounds 0, 5, 11. The extra +1
            // on the last bound keeps the maximum inside the last half-open range; if all values
            // are equal, width is 0 and only the last bin, [v, v + 1), gets them.
            double width = (maxtvalue.BinValue() - mintvalue.BinValue())/bins;
            List<double> bounds = new List<double>();
            for (int i = 0; i <= bins; i++)
            {
                if (i == 0)
                {
                    bounds.Add(mintvalue.BinValue());
                }
                else if (i == bins)
                {
                   //Adjust slightly to ensure getting all edge cases
                    bounds.Add(bounds[i -1] + width + 1);
                }
                else
                    bounds.Add(bounds[i - 1] + width);
                
            }

            bincollection.Add(new BinItems<T>());
            // There are bounds.Count passes, but a bin is appended only while i < bounds.Count -
            // 2, so exactly bins bins result. The final pass spans the last bound up to the lower
            // maximum and adds nothing.
            for (int i = 0; i < bounds.Count; i++)
            {
                double lowerbounds, upperbounds;
                BinItems<T> bin = bincollection[bincollection.Count - 1];
                lowerbounds = bounds[i];
                if (i == bounds.Count - 1)
                    upperbounds = maxtvalue.BinValue();
                else
                    upperbounds = bounds[i + 1];

                for (int j = 0; j < items.Count; j++)
                {
                    T t = items[j];
                    if (t.BinValue() >= lowerbounds && t.BinValue() < upperbounds)
                        bin.Add(t);
                }
                if (i < bounds.Count - 2)
                    bincollection.Add(new BinItems<T>());
            }
            return bincollection;


        }
    }
}
