/*
 * Computes rolling statistics over price series that are expected newest first: simple means,
 * exponential averages seeded from the simple mean, rolling lows and rolling highs, plus a per-day
 * table of five standard averages for one symbol. Each rolling method walks indexes from 0 and
 * asks the series for a dayCount window at that index. It stops at the first index where no window
 * comes back and skips NaN results, so an output can be shorter than its input.
 * GenerateExponentialMovingAverage builds on GenerateMovingAverage, and GenerateMovingAverages
 * combines five calls to it by date. Every method catches exceptions, logs them at debug level and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.MarketDataModel;
using MarketData.Utils;
using MarketData.DataAccess;
using MarketData.Numerical;

namespace MarketData.Generator.MovingAverage
{
    /// <summary>
    /// Moving average generator, simple and exponential
    /// </summary>
    public class MovingAverageGenerator
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated from outside; it is used
        /// through its static members.
        /// </summary>
        private MovingAverageGenerator() {
        }

        /// <summary>
        /// Calculates moving averages from prices, returns a list with the 200, 100, 55, 21 and 5 day moving averages per price
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static MovingAverages GenerateMovingAverages(string symbol, int dayCount=180)
        { 
            // Any exception in this block is logged and turned into a null return, including a
            // duplicate date added to one of the dictionaries below.
            try{
                //DayCount200
                Dictionary<System.DateTime, DMAPrice> dmaPricesByDate200 = new Dictionary<System.DateTime, DMAPrice>();
                //DayCount100
                Dictionary<System.DateTime, DMAPrice> dmaPricesByDate100 = new Dictionary<System.DateTime, DMAPrice>();
                //DayCount55
                Dictionary<System.DateTime, DMAPrice> dmaPricesByDate55 = new Dictionary<System.DateTime, DMAPrice>();
                //DayCount21
                Dictionary<System.DateTime, DMAPrice> dmaPricesByDate21 = new Dictionary<System.DateTime, DMAPrice>();
                //DayCount5
                Dictionary<System.DateTime, DMAPrice> dmaPricesByDate5 = new Dictionary<System.DateTime, DMAPrice>();

                // A null symbol returns null before any data access.
                if (symbol == null)
                    return null;

                String name =  PricingDA.GetNameForSymbol(symbol);
                DateGenerator dg = new DateGenerator();

                // Analysis ends on the business day before now, and dayCount prices (180 by
                // default) are requested for that date.
                DateTime analysisDate = dg.GetPrevBusinessDay(DateTime.Now);
                Prices prices = PricingDA.GetPrices(symbol, analysisDate, dayCount);
                // Missing prices are logged and return null, the same result as a failure.
                if (prices == null || prices.Count ==0)
                {
                    MDTrace.WriteLine(LogLevel.DEBUG, "No prices for symbol '" + symbol + "'");
                    return null;

                }

                Price pricef = prices[0];

                // These are five passes over the same prices, one per window, and each can have
                // its own gaps where no average exists.
                DMAPrices dmaPrices200CurrAvg = MovingAverageGenerator.GenerateMovingAverage(prices, MovingAverageGenerator.DayCount200);
                DMAPrices dmaPrices100CurrAvg = MovingAverageGenerator.GenerateMovingAverage(prices, MovingAverageGenerator.DayCount100);
                DMAPrices dmaPrices55CurrAvg = MovingAverageGenerator.GenerateMovingAverage(prices, MovingAverageGenerator.DayCount55);
                DMAPrices dmaPrices21CurrAvg = MovingAverageGenerator.GenerateMovingAverage(prices, MovingAverageGenerator.DayCount21);
                DMAPrices dmaPrices5CurrAvg = MovingAverageGenerator.GenerateMovingAverage(prices, MovingAverageGenerator.DayCount5);
                
                // Indexing each average by date lets the per-day loop below pick the matching
                // value for every price, or find none.
                for (int i = 0; i < dmaPrices200CurrAvg.Count; i++)
                    dmaPricesByDate200.Add(dmaPrices200CurrAvg[i].Date, dmaPrices200CurrAvg[i]);
                for (int i = 0; i < dmaPrices100CurrAvg.Count; i++)
                    dmaPricesByDate100.Add(dmaPrices100CurrAvg[i].Date, dmaPrices100CurrAvg[i]);
                for (int i = 0; i < dmaPrices55CurrAvg.Count; i++)
                    dmaPricesByDate55.Add(dmaPrices55CurrAvg[i].Date, dmaPrices55CurrAvg[i]);
                for (int i = 0; i < dmaPrices21CurrAvg.Count; i++)
                    dmaPricesByDate21.Add(dmaPrices21CurrAvg[i].Date, dmaPrices21CurrAvg[i]);
                for (int i = 0; i < dmaPrices5CurrAvg.Count; i++)
                    dmaPricesByDate5.Add(dmaPrices5CurrAvg[i].Date, dmaPrices5CurrAvg[i]);
                
                MovingAverages movingAverages = new MovingAverages();
                
                
                // Element 0 is taken as the latest date and the last element as the earliest, so
                // the series must be newest first for ThruDate and FromDate to be right.
                movingAverages.ThruDate = prices[0].Date;
                movingAverages.FromDate = prices[prices.Count - 1].Date;


                // Produces one element per input price, in input order, whatever the windows
                // produced.
                for (int i = 0; i < prices.Count; i++)
                {
                    Price day = prices[i];
                    
                    DMAPrice movingAveragePriceDay200 = null;
                    DMAPrice movingAveragePriceDay100 = null;
                    DMAPrice movingAveragePriceDay55 = null;
                    DMAPrice movingAveragePriceDay21 = null;
                    DMAPrice movingAveragePriceDay5 = null;
                    
                    
                    if (dmaPricesByDate55.ContainsKey(day.Date))
                        movingAveragePriceDay55 = dmaPricesByDate55[day.Date];

                    if (dmaPricesByDate21.ContainsKey(day.Date))
                        movingAveragePriceDay21 = dmaPricesByDate21[day.Date];

                    if (dmaPricesByDate5.ContainsKey(day.Date))
                        movingAveragePriceDay5 = dmaPricesByDate5[day.Date];

                    
                    if (dmaPricesByDate200.ContainsKey(day.Date))
                        movingAveragePriceDay200 = dmaPricesByDate200[day.Date];
                    if (dmaPricesByDate100.ContainsKey(day.Date))
                        movingAveragePriceDay100 = dmaPricesByDate100[day.Date];
                    
                    MovingAverageElement movingAverageElement = new MovingAverageElement();
                    movingAverageElement.Symbol = day.Symbol;
                    movingAverageElement.Date = day.Date;
                    movingAverageElement.Close = day.Close;
                    movingAverageElement.High = day.High;
                    movingAverageElement.Low = day.Low;
                    
                    // NaN marks a day for which that window produced no average.
                    movingAverageElement.MA200 = movingAveragePriceDay200 == null ? double.NaN : movingAveragePriceDay200.AVGPrice;
                    movingAverageElement.MA100 = movingAveragePriceDay100 == null ? double.NaN : movingAveragePriceDay100.AVGPrice;
                    movingAverageElement.MA55 = movingAveragePriceDay55 == null ? double.NaN : movingAveragePriceDay55.AVGPrice;
                    movingAverageElement.MA21 = movingAveragePriceDay21 == null ? double.NaN : movingAveragePriceDay21.AVGPrice;
                    movingAverageElement.MA5 = movingAveragePriceDay5 == null ? double.NaN : movingAveragePriceDay5.AVGPrice;
                    
                    movingAverages.Add(movingAverageElement);


                }

                

                return movingAverages;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, ex);
                return null;
            }
        }

        /// <summary>
        /// Window lengths in days; GenerateMovingAverages uses the 200, 100, 55, 21 and 5 values.
        /// </summary>
        public static readonly int DayCount200 = 200;
        public static readonly int DayCount100 = 100;
        public static readonly int DayCount55 = 55;
        public static readonly int DayCount50 = 50;
        public static readonly int DayCount21 = 21;
        public static readonly int DayCount5 = 5;

        /// <summary>
        /// Generate moving averages for values
        /// </summary>
        /// <param name="values"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static DMAValues GenerateMovingAverage(DMAValues values, int dayCount)
        {
            // Follows the same rolling pattern as the Prices overload but over DMAValues. It keeps
            // both the window mean in MAValue and the day's raw Value.
            try
            {
                DMAValues movingAveragesValues = new DMAValues();
                int i = 0;
                while (i < values.Count)
                {
                    DMAValue dmaValue = values[i];

                    DMAValue movingAverageValue = new DMAValue();
                    movingAverageValue.Date = dmaValue.Date;
                    float[] vals = null;

                    // The window starts at index i. A null result ends the whole loop, not just
                    // this index, so no later dates are produced.
                    vals = values.GetValues(i, dayCount);

                    if (vals == null)
                    {
                        break;
                    }

                    movingAverageValue.MAValue = Numerics.Mean(ref vals);
                    movingAverageValue.Value = dmaValue.Value;

                    // NaN means are dropped but the loop continues, so output dates can have gaps
                    // while staying in input order.
                    if (double.IsNaN(movingAverageValue.MAValue))
                    {
                        //do not add NaN elements because they break every numerical calculation
                    }
                    else
                        movingAveragesValues.Add(movingAverageValue);

                    i++;
                }

                return movingAveragesValues;

            }
            catch (System.Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e );
                return null; //return the default here
                
            }
        }

       

        /// <summary>
        /// Generate exponential moving averages for Prices, using dayCount, typically 200 days
        /// </summary>
        /// <param name="prices"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static DMAPrices GenerateExponentialMovingAverage(Prices prices, int dayCount)
        {
            try
            {
               // Needs at least dayCount + 1 prices: with 9 days, 9 prices return null and 10
               // proceed.
               if(prices == null || prices.Count < dayCount+1)                  
                   return null;

               // The smoothing factor k = 2 / (n + 1) is 0.2 for 9 days and 2/42, about 0.0476,
               // for 41 days, so a longer window reacts more slowly.
               double  _2overNplus1 =  2.0 / (dayCount + 1.0);

               DMAPrices dmaPriceExp = new DMAPrices();
               // The simple moving averages supply both the seed and each day's close, through
               // CurrentPrice.
               DMAPrices dmaPrice = GenerateMovingAverage(prices, dayCount);

                // Requires at least dayCount simple averages, on top of the price count checked
                // above.
                if( dmaPrice == null || dmaPrice.Count < dayCount)
                    return null;

                // Walks from the oldest index back to 0. Since each result is inserted at the
                // front, dmaPriceExp[0] always holds the value for the date just older than the
                // current one. The output ends in the same order and length as dmaPrice.
                for (int i = dmaPrice.Count - 1; i >= 0; i--)
                {
                    DMAPrice simpleCurrAvg = dmaPrice[i];
                    DMAPrice tempMovingAveragePriceDayEMA = new DMAPrice();
                    // The series is seeded with the simple moving average at the last index, the oldest
                    // date when prices are newest first, and steps toward the newest.
                    if (i == dmaPrice.Count - 1)
                    {
                        tempMovingAveragePriceDayEMA.Symbol = simpleCurrAvg.Symbol;
                        tempMovingAveragePriceDayEMA.Date = simpleCurrAvg.Date;
                        tempMovingAveragePriceDayEMA.AVGPrice = simpleCurrAvg.AVGPrice;
                        tempMovingAveragePriceDayEMA.CurrentPrice = simpleCurrAvg.CurrentPrice;
                        tempMovingAveragePriceDayEMA.MaxPrice = simpleCurrAvg.MaxPrice;
                        tempMovingAveragePriceDayEMA.MinPrice = simpleCurrAvg.MinPrice;
                        dmaPriceExp.Add(tempMovingAveragePriceDayEMA);
                    }
                    else
                    {
                        DMAPrice previous = dmaPriceExp[0];
                        tempMovingAveragePriceDayEMA.Symbol = simpleCurrAvg.Symbol;
                        tempMovingAveragePriceDayEMA.Date = simpleCurrAvg.Date;
                        tempMovingAveragePriceDayEMA.CurrentPrice = simpleCurrAvg.CurrentPrice;
                        tempMovingAveragePriceDayEMA.MaxPrice = simpleCurrAvg.MaxPrice;
                        tempMovingAveragePriceDayEMA.MinPrice = simpleCurrAvg.MinPrice;

                        // EMA = prev + k*(close - prev); e.g. prev 100, close 110, k 0.2 gives
                        // 102. Each step uses the day before; inserting at 0 keeps the list newest first.
                        tempMovingAveragePriceDayEMA.AVGPrice = (previous.AVGPrice + _2overNplus1 * (simpleCurrAvg.CurrentPrice - previous.AVGPrice));
                        dmaPriceExp.Insert(0, tempMovingAveragePriceDayEMA);

                    }
                }


                // Dates that had no simple average have no exponential value either.
                return dmaPriceExp;

            }catch(Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e );
                return null; //return the default here
            }


        }

        /// <summary>
        /// Generate moving averages for Prices, using dayCount, typically 200 days
        /// </summary>
        /// <param name="prices"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static DMAPrices GenerateMovingAverage(Prices prices, int dayCount)
        {
            // Any exception yields null, which GenerateExponentialMovingAverage treats as no
            // result.
            try
            {
                //resulting object
                DMAPrices pricesMovAvg = new DMAPrices();

                //take each day and get dayCount number of prices from dates back to this day
                int i = 0;
                while (i < prices.Count)
                {
                    Price price = prices[i];

                    //resulting element
                    DMAPrice avgElements = new DMAPrice();
                    avgElements.Symbol = price.Symbol;
                    avgElements.Date = price.Date;

                    //get dayCount prices from this element 
                    float[] vals = null;

                    // The window begins at index i. A null window stops the loop at this index,
                    // and later indexes produce nothing.
                    vals = prices.GetPrices(i, dayCount);

                    if (vals == null)
                    {
                        break;
                    }

                    // This is the mean of the window's values; for example, 10, 11 and 12 with
                    // dayCount 3 give 11.
                    avgElements.AVGPrice = Numerics.Mean(ref vals);

                    if (double.IsNaN(avgElements.AVGPrice)) {
                        //do not add NaN elements because they break every numerical calculation
                    }
                    else
                    {

                        // CurrentPrice is that day's close. The exponential average uses it as its
                        // input, and the crossover reports it as its price.
                        avgElements.CurrentPrice = price.Close;

                        pricesMovAvg.Add(avgElements);
                    }        

                    
                    i++;
                }


                return pricesMovAvg;
            }
            catch (System.Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e);
                return null; //return the default here
            }
        }

        /// <summary>
        /// Generate moving mins
        /// </summary>
        /// <param name="prices"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static DMAPrices GenerateMovingMinsOnLow(Prices prices, int dayCount)
        {
            // Uses the same rolling pattern on lows. MinPrice holds the window's lowest low and
            // CurrentPrice holds that day's low; AVGPrice is not set.
            try
            {
                //resulting object
                DMAPrices pricesMovAvg = new DMAPrices();

                //take each day and get dayCount number of prices from dates back to this day
                int i = 0;
                while (i < prices.Count)
                {
                    Price price = prices[i];

                    //resulting element
                    DMAPrice avgElements = new DMAPrice();
                    avgElements.Symbol = price.Symbol;
                    avgElements.Date = price.Date;

                    //get dayCount low prices from this element 
                    float[] vals = null;
                    vals = prices.GetPricesLow(i, dayCount);

                    if (vals == null)
                    {
                        break;
                    }

                    // For example, lows of 9, 8.5 and 9.2 give 8.5.
                    avgElements.MinPrice = Numerics.Min(ref vals);

                    if (double.IsNaN(avgElements.MinPrice)) {
                        //do not add NaN elements because they break every numerical calculation
                    }
                    else
                    {
                        avgElements.CurrentPrice = price.Low;

                        pricesMovAvg.Add(avgElements);
                    }
                    // The index advances whether or not the element was kept, so a NaN window
                    // drops only that day.
                    i++;
                }


                return pricesMovAvg;
            }
            catch (System.Exception e)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
                return null; //return the default here
            }
        }

        /// <summary>
        /// Generate moving max
        /// </summary>
        /// <param name="prices"></param>
        /// <param name="dayCount"></param>
        /// <returns></returns>
        public static DMAPrices GenerateMovingMaxOnHigh(Prices prices, int dayCount)
        {
            // Mirror of the lows method on highs. MaxPrice holds the window's highest high and
            // CurrentPrice holds that day's high.
            try
            {
                //resulting object
                DMAPrices pricesMovAvg = new DMAPrices();

                //take each day and get dayCount number of prices from dates back to this day
                int i = 0;
                while (i < prices.Count)
                {
                    Price price = prices[i];

                    //resulting element
                    DMAPrice avgElements = new DMAPrice();
                    avgElements.Symbol = price.Symbol;
                    avgElements.Date = price.Date;


                    //get dayCount high prices from this element 
                    float[] vals = null; 
                    vals = prices.GetPricesHigh(i, dayCount);

                    if (vals == null)
                    {
                        break;
                    }

                    // For example, highs of 10, 10.4 and 10.1 give 10.4.
                    avgElements.MaxPrice = Numerics.Max(ref vals);

                    if (double.IsNaN(avgElements.MaxPrice)) {
                        //do not add NaN elements because they break every numerical calculation
                    }
                    else
                    {

                        avgElements.CurrentPrice = price.High;

                        pricesMovAvg.Add(avgElements);
                    }
                    i++;
                }


                return pricesMovAvg;
            }
            catch (System.Exception e)
            {
                // Logs the full exception text and returns null, like the other methods here.
                MDTrace.WriteLine(LogLevel.DEBUG, e.ToString());
                return null; //return the default here
            }
        }

    }
}
