/*
 * Holds per-date average, minimum, maximum and current prices for a symbol, plus a list of them
 * with helpers that slice the list, index it by date and derive arrays. The helpers read the list
 * in its stored order and treat index i+1 as the period before index i, so the list is expected to
 * run newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class DMAPrices : List<DMAPrice>
    {
        public DMAPrices() : base()
        {
        }
        public DMAPrices(List<DMAPrice> dmaPrices) : base()
        {
            foreach (DMAPrice dmaPrice in dmaPrices)
                this.Add(dmaPrice);
        }

        /// <summary>
        /// Copies the first count items, or fewer if the list is shorter; a count of zero or less
        /// gives an empty list.
        /// </summary>
        public DMAPrices Top(int count)
        {
            DMAPrices retVal = new DMAPrices();
            for (int i = 0; i < count && i < this.Count; i++)
            {
                retVal.Add(this[i]);
            }
            return retVal;
        }

        /// <summary>
        /// Keys each price by its Date. When two entries share a date, the one earlier in the list
        /// is kept and later ones are skipped.
        /// </summary>
        public DMAPricesByDate GetDMAPricesByDate()
        {
            DMAPricesByDate dmaPricesByDate = new DMAPricesByDate();
            for (int i = 0; i < this.Count; i++)
            {
                DMAPrice dmaPrice = this[i];
                if (!dmaPricesByDate.ContainsKey(dmaPrice.Date))
                    dmaPricesByDate.Add(dmaPrice.Date, dmaPrice);
            }
            return dmaPricesByDate;
        }

        public double[] GetAverages()
        {
            if (0 == this.Count)
                return null;

            double[] averages = new double[this.Count];
            for (int i = 0; i < this.Count; i++)
                averages[i] = this[i].AVGPrice;
            return averages;
        }

        public float[] GetReturns()
        {
            // Each return compares a row with the row after it, so n rows give n-1 returns, and
            // fewer than two rows give null.
            if (0 == this.Count || 1 == this.Count)
                return null;

            float[] returns = new float[this.Count - 1];
            for (int i = 0; i < this.Count - 1; i++)
            {
                double thisAverage = this[i].AVGPrice;
                double priorAverage = this[i + 1].AVGPrice;
                // A zero prior average yields 0 instead of dividing by zero. Example: averages 110
                // then 100 give (110-100)/100 = 0.1. Dividing by the absolute value keeps the sign
                // tied to the direction of the move even when the prior average is negative.
                if (0 == priorAverage)
                    returns[i] = 0;
                else
                    returns[i] = (float)((thisAverage - priorAverage) / Math.Abs(priorAverage));
            }
            return returns;
        }

    }
    public class DMAPrice 
    {
        public DMAPrice()
        {
        }

        private string symbol;
        private System.DateTime date;
        private double avgPrice;
        private double minPrice;
        private double maxPrice;
        private double currentPrice;

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public System.DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public double AVGPrice
        {
            get { return avgPrice; }
            set { avgPrice = value; }
        }

        public double MinPrice
        {
            get { return minPrice; }
            set { minPrice = value; }
        }

        public double MaxPrice
        {
            get { return maxPrice; }
            set { maxPrice = value; }
        }

        public double CurrentPrice
        {
            get { return currentPrice; }
            set { currentPrice = value; }
        }
    }
}
