/*
 * Pairs a date with a value and an MAValue. The list type can hand out a contiguous slice of the
 * values as a float array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class DMAValues : List<DMAValue>
    {
        public DMAValues() : base()
        {
        }

        public float[] GetValues(int startIndex, int count)
        {
            // A window that runs past the end returns null. Example: with 10 items, start 8 and
            // count 2 reads indexes 8 and 9, but start 8 and count 3 returns null.
            if (startIndex + count > this.Count)
                return null;
            float[] retVal = new float[count];
            for (int i = startIndex, j = 0; i < startIndex + count; i++, j++)
            {
                // Each value is narrowed from double to float.
                retVal[j] = (float)this[i].Value;
            }
            return retVal;
        }
    }
    public class DMAValue
    {
        public DMAValue()
        {
        }
        public DMAValue(DateTime date, double value)
        {
            this.date = date;
            this.value = value;
        }

        private DateTime date;
        private double value;
        private double maValue;


        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public double MAValue
        {
            get { return maValue; }
            set { maValue = value; }
        }
    }
}
