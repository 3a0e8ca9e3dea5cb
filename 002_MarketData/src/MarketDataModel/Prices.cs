/*
 * Holds a series of Price bars and derives statistics and returns from it. The return calculations
 * treat index 0 as the most recent bar and higher indexes as older, dividing by the bar at i + 1
 * or i + dayCount. The GetPrices family copies closes, lows, highs or volume into float arrays,
 * which are handed to Numerics for drawdown, upside, deviation, min, max and mean, so those
 * results carry float precision. GetMonthlyPrices is a static entry point that loads daily prices
 * through PricingDA and samples one bar near the start of each month.
 */
using System.Collections.Generic;
using System;
using MarketData.Numerical;
using System.Linq;
using MarketData.DataAccess;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Being a List&lt;Price&gt;, order is whatever the producer added; nothing here sorts it.
    /// </summary>
    public class Prices : List<Price>
    {
        public Prices()
        {

        }

        public Prices(Price[] prices)
        {
            foreach (Price price in prices) this.Add(price);
        }

        public Prices(List<Price> prices)
        {
            foreach (Price price in prices) this.Add(price);
        }

        /// <summary>
        /// Parses CSV text split on newline characters. The first row is treated as a header and
        /// skipped, blank rows are skipped, and each remaining row must be
        /// Date,Open,High,Low,Close,Volume with an optional seventh Adj Close column. Rows are
        /// appended in text order. A bad date is logged and its row skipped, but a bad number in
        /// any other column throws out of the constructor.
        /// </summary>
        public Prices(string strCSV, string symbol)
        {
            // read in each line of file
            //Open,High,Low,Close,Volume,Adj Close
            //2007-03-16,51.26,52.20,51.00,52.01,32053000,52.01

            string[] csvrows = strCSV.Split('\n');
            this.Clear();
            for (int i = 1; i < csvrows.Length; i++)
            {
                if (csvrows[i].Length < 1) continue;
                string[] strDelimiter = { "," };
                string[] rowelements = csvrows[i].Split(strDelimiter, System.StringSplitOptions.None);
                Price price = new Price();
                // Dates are read as year-month-day, so 2007-03-16 gives year 2007, month 3, day
                // 16; too few parts or non-numeric parts throw inside the try below.
                string[] dates = rowelements[0].Split('-');
                //catch date conversion error
                try
                {
                    price.Date = new DateTime(int.Parse(dates[0]), int.Parse(dates[1]), int.Parse(dates[2]));
                }
                catch (Exception e)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, string.Format("'{0}' does not contain a date", rowelements[0]));
                    continue;
                }
                price.Symbol = symbol;
                price.Open = double.Parse(rowelements[1]);
                price.High = double.Parse(rowelements[2]);
                price.Low = double.Parse(rowelements[3]);
                price.Close = double.Parse(rowelements[4]);
                price.Volume = long.Parse(rowelements[5]);
                // Without a seventh column, AdjClose stays at its default of 0.
                if (rowelements.Length > 6)
                    price.AdjClose = double.Parse(rowelements[6]);
                Add(price);
            }
        }

        /// <summary>
        /// Works on closing prices only, in list order.
        /// </summary>
        public double MaxDrawdown()
        {
            float[] prices = GetPrices();
            double value = Numerics.MaxDrawdown(prices);
            return value;
        }

        public double MaxUpside()
        {
            float[] prices = GetPrices();
            double value = Numerics.MaxUpside(prices);
            return value;
        }

        public PricesByDate GetPricesByDate()
        {
            PricesByDate pricesByDate = new PricesByDate();
            for (int i=0;i<Count;i++)
                pricesByDate.Add(this[i].Date, this[i]);

            return pricesByDate;

        }
        /// <summary>
        /// Throws InvalidOperationException on an empty list, as LINQ Max does for a non-nullable
        /// value; MinDate behaves the same way.
        /// </summary>
        public DateTime MaxDate()
        {
            return this.Max(x => x.Date);
        }

        public DateTime MinDate()
        {
            return this.Min(x => x.Date);
        }

        /// <summary>
        /// Returns the first count bars in list order, or fewer if the list is shorter; the Price
        /// objects are shared, not copied.
        /// </summary>
        public Prices Top(int count)
        {         
            Prices prices = new Prices();
            for (int i = 0; i < count && i < Count; i++)
            {
                prices.Add(this[i]);
            }
            return prices;
        }

        /// <summary>
        /// Walks backwards from the end, so the result is reversed: for bars [a,b,c,d], Bottom(2)
        /// gives [d,c].
        /// </summary>
        public Prices Bottom(int count)
        {
            Prices prices = new Prices();
            for (int i = Count-1; i >=0 && prices.Count < count; i--)
            {
                prices.Add(this[i]);
            }
            return prices;
        }

        /// <summary>
        /// Standard deviation of the closing prices themselves, not of returns.
        /// </summary>
        public double Volatility()
        {
            float[] prices = GetPrices();
            double value = Numerics.StdDev(ref prices);
            return value;
        }

        public double Min()
        {
            float[] prices = GetPrices();
            double min = Numerics.Min(ref prices);
            return min;
        }

        /// <summary>
        /// Same as Min, but over daily lows.
        /// </summary>
        public double MinLow()
        {
            float[] prices = GetPricesLow();
            double min = Numerics.Min(ref prices);
            return min;
        }

        public double Max()
        {
            float[] prices = GetPrices();
            double max = Numerics.Max(ref prices);
            return max;
        }

        public double Mean()
        {
            float[] prices = GetPrices();
            double mean = Numerics.Mean(ref prices);
            return mean;
        }

        public double[] GetLeastSquaresFit()
        {
            double[] prices = new double[Count];
            for (int i = 0; i < Count; i++)
            {
                prices[i] = (float)this[i].Close;
            }

            LeastSquaresResult result = Numerical.Numerics.LeastSquares(prices);

            return result.LeastSquares;
        }

        /// <summary>
        /// Closing prices narrowed to float, one per bar in list order; the other whole-series
        /// getters do the same for lows, volume and highs.
        /// </summary>
        public float[] GetPrices()
        {
            float[] prices = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                prices[i] = (float)this[i].Close;
            }
            return prices;
        }

        public float[] GetPricesLow()
        {
            float[] prices = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                prices[i] = (float)this[i].Low;
            }
            return prices;
        }

        public float[] GetVolume()
        {
            float[] volume = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                volume[i] = (float)this[i].Volume;
            }
            return volume;
        }
            
        public float[] GetPricesHigh()
        {
            float[] prices = new float[Count];
            for (int i = 0; i < Count; i++)
            {
                prices[i] = (float)this[i].High;
            }
            return prices;
        }

        /// <summary>
        /// Returns null rather than a partial array when the window runs past the end: with Count
        /// 10, startIndex 8 and count 3, 11 &gt; 10 gives null. The High and Low overloads follow
        /// the same rule.
        /// </summary>
        public float[] GetPrices(int startIndex, int count)
        {
            if (startIndex + count > this.Count)
                return null;
            float[] values = new float[count];

            for (int i = startIndex,j=0; i < (startIndex + count); i++,j++)
            {
                values[j] = (float)this[i].Close;
            }
            return values;
        }

        public float[] GetPricesHigh(int startIndex, int count)
        {
            if (startIndex + count > this.Count)
                return null;
            float[] values = new float[count];

            for (int i = startIndex, j = 0; i < (startIndex + count); i++, j++)
            {
                values[j] = (float)this[i].High;
            }
            return values;
        }

        public float[] GetPricesLow(int startIndex, int count)
        {
            if (startIndex + count > this.Count)
                return null;
            float[] values = new float[count];

            for (int i = startIndex, j = 0; i < (startIndex + count); i++, j++)
            {
                values[j] = (float)this[i].Low;
            }
            return values;
        }

        /// <summary>
        /// Simple returns between neighbouring bars, one fewer than Count; null for zero or one
        /// bar. With closes 50 then 40, the single value is (50 - 40) / 40 = 0.25. A zero older
        /// close yields 0 instead of a division.
        /// </summary>
        public float[] GetReturns()
        {
            if (Count == 0)
                return null;
            if (1 == Count)
                return null;

            float[] values = new float[Count - 1];

            for (int i = 0; i < Count - 1; i++)
            {
                Price currentPrice = this[i];   //Recent price... example: $50
                Price historicalPrice = this[i + 1]; //Historical... $40
                if (historicalPrice.Close == 0)
                    values[i] = 0;
                else

                    values[i] = (float)((currentPrice.Close - historicalPrice.Close) / Math.Abs(historicalPrice.Close));
            }
            return values;
        }

        /// <summary>
        /// Return of the newest bar over the next one, found by copying the first two bars into a
        /// new Prices and summing its single return; NaN for fewer than two bars.
        /// </summary>
        public double GetReturn1D() //1D
        {
            if (Count < 2)
                return double.NaN;

            Prices prices = new Prices(Enumerable.ToList(this.Take(2)));

            return prices.GetCumulativeReturn();
        }

        /// <summary>
        /// Like GetReturns, but each bar is compared to the one dayCount positions later. When
        /// dayCount is at or above Count, it returns an empty array instead of null.
        /// </summary>
        public float[] GetReturns(int dayCount)
        {
            if (Count - dayCount <= 0)
                return new float[0];

            float[] values = new float[Count - dayCount];

            for (int i = 0; i < Count - dayCount; i++)
            {
                Price currentPrice = this[i];   //Recent price... example: $50
                Price historicalPrice = this[i + dayCount]; //Historical... $40
                if (historicalPrice.Close == 0)
                    values[i] = 0;
                else
                    values[i] = (float)((currentPrice.Close - historicalPrice.Close) / Math.Abs(historicalPrice.Close));
            }
            return values;
        }

        /// <summary>
        /// Adds the simple returns without compounding: closes 60, 50, 40 give 0.2 + 0.25 = 0.45,
        /// not the 0.5 of 60 over 40. NaN when there are fewer than two bars.
        /// </summary>
        public double GetCumulativeReturn()
        {
            float[] returns = GetReturns();
            if (returns == null)
                return double.NaN;

            double cum = 0;
            for (int i=0;i<returns.Length;i++)
                cum += returns[i];
            return cum;
        }

        /// <summary>
        /// Sums GetReturns(dayCount); an empty return array gives 0 rather than NaN.
        /// </summary>
        public double GetCumulativeReturn(int dayCount)
        {
            float[] returns = GetReturns(dayCount);
            double cum = 0;
            for (int i = 0; i < returns.Length; i++)
                cum += returns[i];
            return cum;
        }
        /// <summary>
        /// Double-precision version of GetReturns; null only for an empty list, while a single bar
        /// gives an empty array.
        /// </summary>
        public double[] GetReturnsAsDoubleArray()
        {
            if (Count == 0)
                return null;

            double[] values = new double[Count - 1];

            for (int i = 0; i < Count - 1; i++)
            {
                Price currentPrice = this[i];   //Recent price... example: $50
                Price historicalPrice = this[i + 1];   //Historical... $40

                if (historicalPrice.Close == 0)
                    values[i] = 0;
                else
                    values[i] = (currentPrice.Close - historicalPrice.Close) / Math.Abs(historicalPrice.Close);
            }
            return values;
        }

        public double[] GetReturnsAsDoubleArray(int dayCount)
        {
            if (Count == 0)
                return null;

            double[] values = new double[Count - dayCount];

            for (int i = 0; i < Count - dayCount; i++)
            {
                Price currentPrice = this[i];   //Recent price... example: $50
                Price historicalPrice = this[i + dayCount];  //Historical... $40

                if (historicalPrice.Close == 0)
                    values[i] = 0;
                else
                    values[i] = (currentPrice.Close - historicalPrice.Close) / Math.Abs(historicalPrice.Close);
            }
            return values;
        }

        /// <summary>
        /// Samples one bar near the start of each month, newest month first, going back from asof.
        /// It builds months + 5 month-start dates, loads every daily price between five days after
        /// asof and the oldest of those dates in one query, then picks one bar per month from that
        /// map. With months = 36, 41 dates are generated and up to 37 bars returned. Fewer bars
        /// come back if the walk reaches the symbol's earliest known date, and null comes back if
        /// any visited month has no bar in its lookup window.
        /// </summary>
        public static Prices GetMonthlyPrices(string symbol, DateTime asof, int months=36)
        {
            DateGenerator dateGenerator = new DateGenerator();

            Prices pricesMonthly = new Prices();

            DateTime monthStart = dateGenerator.GetCurrMonthStart(asof);
            DateTime earliestKnownDate = PricingDA.GetEarliestDate(symbol);

            Dictionary<DateTime, Price> pricesByDate = new Dictionary<DateTime, Price>();

            List<DateTime> dates = new List<DateTime>();
            while (dates.Count < months + 5)
            {
                dates.Add(monthStart);
                monthStart = dateGenerator.GetPrevMonthStart(monthStart);
            }

            DateTime fiveDaysAfterAsOf = dateGenerator.DaysAddActual(asof, 5);

            Prices pricesEnd = PricingDA.GetPrices(symbol, fiveDaysAfterAsOf, dates[dates.Count - 1]);
            // Dictionary.Add throws if the query returns two bars with the same date.
            foreach (var p in pricesEnd)
                pricesByDate.Add(p.Date, p);

            // Restarts from the month start of asof; the check below keeps the first requested
            // date from being later than asof.
            monthStart = dateGenerator.GetCurrMonthStart(asof);
            if (monthStart > asof)
            {
                monthStart = dateGenerator.GetPrevMonthStart(asof);
            }
            while (pricesMonthly.Count< months+1)
            {
                Price p = GetPrice(symbol, monthStart, pricesByDate);
                if (p == null)
                    return null;
                pricesMonthly.Add(p);
                monthStart = dateGenerator.GetPrevMonthStart(monthStart);
                // The month that falls before the earliest known date is not sampled; the loop
                // stops with what it has.
                if (monthStart < earliestKnownDate)
                {
                    break;
                }
            }
            return pricesMonthly;
        }

        /// <summary>
        /// Looks for a bar on requestedDate and, if none is found, on the following days, trying at
        /// most five dates. A month start on a weekend or holiday therefore resolves to the next
        /// date with a bar, up to four days later. Once a bar is found, the remaining passes
        /// re-read the same date. Returns null when none of the five dates has a bar.
        /// </summary>
        private static Price GetPrice(string symbol, DateTime requestedDate, Dictionary<DateTime, Price> symbolPricesByDate)
        {
            int maxtriescount = 5;
            Price closestPrice = null;
            for (int i=0;i<maxtriescount;i++)
            {
                if (!symbolPricesByDate.ContainsKey(requestedDate))
                {
                    requestedDate = requestedDate.AddDays(1);
                }
                else
                    closestPrice = symbolPricesByDate[requestedDate];

            }
            return closestPrice;
        }

    }
}
