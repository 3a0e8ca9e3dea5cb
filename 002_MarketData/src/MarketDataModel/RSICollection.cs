/*
 * Holds daily RSI rows and offers selections from the front or back, a lookup by date, and average
 * gain and loss across all rows.
 */
using MarketData.Numerical;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class RSICollection : List<RSIElement>
    {
        public RSICollection() { }

        public RSICollection(List<RSIElement> rsiElements)
        {
            foreach (RSIElement element in rsiElements)
                Add(element);
        }
        /// <summary>
        /// Takes up to count elements starting at index offset. Returns null if count exceeds
        /// Count, whatever the offset; a large offset can return fewer than count elements.
        /// </summary>
        public RSICollection Top(int count, int offset=0)
        {
            if (count > Count) return null;
            RSICollection top = new RSICollection();
            for(int i = offset;i<Count && top.Count < count;i++)
            {
                top.Add(this[i]);
            }
            return top;
        }
        /// <summary>
        /// Walks backward from index Count-1-offset, so the result comes out in reverse order: with
        /// 10 elements, Bottom(3, 1) returns indices 8, 7 and 6.
        /// </summary>
        public RSICollection Bottom(int count, int offset = 0)
        {
            if (count > Count) return null;
            RSICollection bottom = new RSICollection();
            for (int i = Count-1-offset;i >= 0 && bottom.Count < count ; i--)
            {
                bottom.Add(this[i]);
            }
            return bottom;
        }
        /// <summary>
        /// Dictionary.Add throws on a repeated Date.
        /// </summary>
        public RSIDictionary ToDictionary()
        {
            RSIDictionary rsiDictionary = new RSIDictionary();
            foreach (RSIElement element in this)
                rsiDictionary.Add(element.Date, element);
            return rsiDictionary;
        }

        /// <summary>
        /// The mean of Gain over all elements; an empty collection gives NaN (0/0). AverageLoss
        /// works the same way on Loss.
        /// </summary>
        public double AverageGain()
        {
            double gain = this.Cast<RSIElement>().Select(rsiElement => rsiElement.Gain).ToList().Sum() / (double)Count;
            return gain;
        }
        public double AverageLoss()
        {
            double loss = this.Cast<RSIElement>().Select(rsiElement => rsiElement.Loss).ToList().Sum() / (double)Count;
            return loss;
        }
    }
}
