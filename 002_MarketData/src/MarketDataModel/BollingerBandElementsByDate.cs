/*
 * Maps a DateTime to its BollingerBandElement; lookups match the exact DateTime value, time of day
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Lookup BollingBandElement by day.
    /// </summary>
    public class BollingerBandElementsByDate : Dictionary<DateTime, BollingerBandElement>
    {
        public BollingerBandElementsByDate()
        {
        }
    }
}
