using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Bollinger band elements in the order of the prices they came from (newest first).
    /// </summary>
    public class BollingerBands : List<BollingerBandElement>
    {
        public BollingerBands()
        {
        }

        public BollingerBands(List<BollingerBandElement> elements)
            : base(elements)
        {
        }

        /// <summary>
        /// Keeps the first element for each date.
        /// </summary>
        public BollingerBandElementsByDate GetBollingerBandElementsByDate()
        {
            BollingerBandElementsByDate bollingerBandElementsByDate = new BollingerBandElementsByDate();
            for (int i = 0; i < Count; i++)
            {
                BollingerBandElement be = this[i];
                if (!bollingerBandElementsByDate.ContainsKey(be.Date))
                    bollingerBandElementsByDate.Add(be.Date, be);
            }
            return bollingerBandElementsByDate;
        }
    }
}
