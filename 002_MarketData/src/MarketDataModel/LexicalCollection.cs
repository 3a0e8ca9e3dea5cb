/*
 * Groups three collection types: lexical elements that can be filtered into a per-sentiment
 * dictionary, dated return items that compute period-over-period returns, and dated cashflows.
 * ReturnItems depends on ReturnItemComparerDesc. CalculateReturns sorts newest first and then
 * reads index i+1 as the earlier period. ToFloat relies on the same order to drop the oldest item,
 * which has no return.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class LexicalCollection : List<LexicalElement>
    {
        public LexicalCollection() : base()
        {
        }

        public LexicalCollection(List<LexicalElement> lexicalCollection)
        {
            foreach (LexicalElement item in lexicalCollection)
                this.Add(item);
        }

        /// <summary>
        /// Keeps elements whose Sentiment exactly equals the argument (case-sensitive) and keys
        /// them by Word. An element with a null Sentiment throws NullReferenceException.
        /// </summary>
        public LexicalDictionary ToDictionary(string sentiment)
        {
            LexicalDictionary dictLexicalElements = new LexicalDictionary();
            List<LexicalElement> listLexicalElements =
                (from lexicalElement in this.Cast<LexicalElement>()
                 where lexicalElement.Sentiment.Equals(sentiment)
                 select lexicalElement).ToList();

            foreach (LexicalElement lexicalElement in listLexicalElements)
                dictLexicalElements.Add(lexicalElement.Word, lexicalElement);

            return dictLexicalElements;
        }
    }

    public class ReturnItemComparerDesc : IComparer<ReturnItem>
    {
        /// <summary>
        /// Later dates sort first, which gives newest-first order.
        /// </summary>
        public int Compare(ReturnItem r1, ReturnItem r2)
        {
            if (r1.Date > r2.Date)
                return -1;
            if (r1.Date < r2.Date)
                return 1;
            return 0;
        }
    }

    public class ReturnItems : List<ReturnItem>
    {
        public ReturnItems() : base()
        {
        }

        /// <summary>
        /// Each collection element is cast to TimeSeriesElement and its AsOf and Value are copied;
        /// returns are then computed immediately.
        /// </summary>
        public ReturnItems(TimeSeriesCollection timeSeriesCollection) : base()
        {
            for (int i = 0; i < timeSeriesCollection.Count; i++)
            {
                TimeSeriesElement timeSeriesElement = (TimeSeriesElement)timeSeriesCollection[i];
                ReturnItem returnItem = new ReturnItem();
                returnItem.Date = timeSeriesElement.AsOf;
                returnItem.Value = timeSeriesElement.Value;
                this.Add(returnItem);
            }
            CalculateReturns();
        }

        public void CalculateReturns()
        {
            Sort(new ReturnItemComparerDesc());
            // Walks from the second-oldest item up to the newest. Example: values 100 then 105
            // give a Return of 0.05. A zero earlier value gives 0, and the oldest item keeps its
            // default Return of 0.
            for (int i = this.Count - 2; i >= 0; i--)
            {
                ReturnItem returnItem = this[i];
                double thisReturn = this[i].Value;
                double priorReturn = this[i + 1].Value;
                if (0 == priorReturn)
                    returnItem.Return = 0;
                else
                    returnItem.Return = (thisReturn - priorReturn) / Math.Abs(priorReturn);
            }
        }

        /// <summary>
        /// Re-sorts newest first without recomputing Return.
        /// </summary>
        public void SortItems()
        {
            Sort(new ReturnItemComparerDesc());
        }

        public float[] ToFloat()
        {
            List<float> list = new List<float>();
            // Takes every item except the last, so n items give n-1 floats and an empty list gives
            // an empty array. Call this after sorting, so that the dropped last item is the
            // oldest.
            for (int i = 0; i < this.Count - 1; i++)
            {
                list.Add((float)this[i].Return);
            }
            return list.ToArray<float>();
        }
    }

    public class ReturnItem 
    {
        public ReturnItem()
        {
        }

        public ReturnItem(DateTime date, double value)
        {
            this.Date = date;
            this.Value = value;
        }

        public DateTime Date { get; set; }
        public double Value { get; set; }
        public double Return { get; set; }
    }

    public class Cashflows : List<CashflowElement>
    {
        public Cashflows() : base()
        {
        }
    }

    public class CashflowElement
    {
        public CashflowElement(DateTime asof, double cashflow)
        {
            AsOf = asof;
            Cashflow = cashflow;
        }

        public DateTime AsOf { get; set; }
        public Double Cashflow { get; set; }
    }
}
