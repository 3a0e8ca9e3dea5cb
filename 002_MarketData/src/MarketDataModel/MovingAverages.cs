/*
 * Plain containers. The list keeps the date range it covers, and each element pairs one day's
 * close, high and low with that day's averages. Nothing here computes or checks the averages, so
 * their order and values are whatever the code that fills them gives.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// The 200, 100, 55, 21 and 5 day moving averages per price of one symbol.
    /// </summary>
    public class MovingAverages : List<MovingAverageElement>
    {
        public MovingAverages()
        {
        }

        public DateTime FromDate { get; set; }
        public DateTime ThruDate { get; set; }
    }

    public class MovingAverageElement
    {
        public MovingAverageElement()
        {
        }

        public string Symbol { get; set; }
        public DateTime Date { get; set; }
        public double Close { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double MA200 { get; set; }
        public double MA100 { get; set; }
        public double MA55 { get; set; }
        public double MA21 { get; set; }
        public double MA5 { get; set; }
    }
}
