using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// MACD values in price order (newest first).
    /// </summary>
    public class MACDSignals : List<MACDSignal>
    {
        public MACDSignals()
        {
        }

        /// <summary>
        /// MACD values of count elements from startIndex; null when the range runs past the end.
        /// </summary>
        public float[] GetMACD(int startIndex, int count)
        {
            if (startIndex + count > this.Count)
                return null;
            float[] values = new float[count];
            for (int i = startIndex, j = 0; i < startIndex + count; i++, j++)
            {
                values[j] = (float)this[i].MACD;
            }
            return values;
        }
    }

    public class MACDSignal
    {
        public MACDSignal()
        {
        }

        public string Symbol { get; set; }
        public DateTime Date { get; set; }
        public double Fast { get; set; }
        public double Slow { get; set; }
        public double MACD { get; set; }
        public double Signal { get; set; }
        public double Histogram { get; set; }
    }
}
