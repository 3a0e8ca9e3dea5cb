using MarketData.MarketDataModel;
using MarketData.Utils;
using System;
using System.Linq;

namespace MarketData.Helper
{
    /// <summary>
    /// Find Swing trades
    /// </summary>
    public class SwingTradeHelper
    {
        /// <summary>
        /// Private constructor; the helper is used only through its static methods.
        /// </summary>
        private SwingTradeHelper() { }

        /// <summary>
        /// Find swing triades using a moving average.
        /// </summary>
        /// <param name="prices">The list of prices is assumed to descend date order</param>
        /// <param name="ma21">The moving average price is a 21 day average used to exclude valid swing patterns that are too far from the moving average. This
        /// EXCLUDE case were the moving average is not available.
        /// </param>
        /// <returns>A collection of Swings</returns>
        public static SwingTrades FindSwingTrades(Prices prices, DMAPricesByDate ma21, BollingerBandElementsByDate bollingerBandElements = null)
        {
            SwingTrades swingTradeMatches = new SwingTrades();
            if (prices == null) return swingTradeMatches;

            // Sorting descending puts index 0 at the newest date, so prices[i+1] is the trading
            // day before prices[i]; FindSwing's offsets depend on this order, and the caller's
            // list is reordered in place.
            prices.Sort(new PriceComparerDesc());
            // Every index is tried as the newest day of a pattern, so overlapping windows can each
            // produce a trade.
            for (int i = 0; i < prices.Count; i++)
            {
                SwingTrade startTrade = FindSwing(prices, i, ma21, bollingerBandElements);
                if (startTrade == null) continue;
                swingTradeMatches.Add(startTrade);
            }
            return swingTradeMatches;
        }
        
        /// <summary>
        /// Find swing trades.
        /// </summary>
        /// <param name="prices">Sorted descending</param>
        /// <param name="start">Start index into history</param>
        /// <returns>Swing trade if prices fit the swing (down, up, down) patter or null</returns>
        private static SwingTrade FindSwing(Prices prices, int startIndex, DMAPricesByDate ma21, BollingerBandElementsByDate bollingerBandElements = null)
        {
            // Need 4 days for indy.
            if (startIndex + 4 > prices.Count) return null;

            DMAPrice ma21Price = null;
            // With descending order, p4 is the oldest of the four days and p1 the newest: p4, p3,
            // p2 and p1 run forward in time.
            Price p1 = prices[startIndex];          // Last day of swing, ignored for indy
            Price p2 = prices[startIndex + 1];      // Candle
            Price p3 = prices[startIndex + 2];      // Bottom
            Price p4 = prices[startIndex + 3];      // 2nd day

            // Moving average price needed for excluding patterns too far from the moving average.
            if (!ma21.ContainsKey(p1.Date))
                return null;
            // A day without a 21-day average yields no pattern, so the first days of history never
            // match.
            ma21Price = ma21[p1.Date];

            // IF the candle is too far from the moving average, EXCLUDE this pattern.
            // Price of candle must be below the moving average.
            if (p2.Low >= ma21Price.AVGPrice)
                return null;

            // Check buy pattern.
            if (!(p2.Low < p1.Low && p3.Low < p2.Low) || !(p4.Low > p3.Low))
                return null;
            SwingTrade swingTrade = new SwingTrade();
            swingTrade.Symbol = p1.Symbol;


            // Now look for the close that is above the candle high.
            DateGenerator dg = new DateGenerator();
            // Lowest low in a Bollinger Band downside wedge.
            // https://school.stockcharts.com/doku.php?id=technical_indicators:bollinger_bands_b
            if (bollingerBandElements != null &&
                bollingerBandElements.ContainsKey(p2.Date) && 
                bollingerBandElements.ContainsKey(p3.Date) &&
                bollingerBandElements.ContainsKey(p4.Date))
            {
                // The band test applies only when all three of p2, p3 and p4 have band values;
                // otherwise the plain moving-average pattern is used.
                BollingerBandElement bbP2 = bollingerBandElements[p2.Date];
                BollingerBandElement bbP3 = bollingerBandElements[p3.Date];
                BollingerBandElement bbP4 = bollingerBandElements[p4.Date];

                // Long to the BandSTOP.
                if (p2.Low < bbP2.L && p3.Low < bbP3.L && p4.Low > bbP4.L)
                {
                    swingTrade.SwingType = SwingTrade.TypeOfSwing.LongBand;
                    swingTrade.CandleDate = p2.Date;
                    swingTrade.CandleHigh = p2.High;
                    swingTrade.StopPrice = p2.Low;
                    swingTrade.CloseDate = p1.Date;
                    swingTrade.EntryDate = dg.FindNextBusinessDay(swingTrade.CloseDate);
                    return swingTrade;
                }
            }

            // The search starts at p1, the day after the candle, and moves toward newer days. The
            // return is the first day after the candle whose close beats the candle high.
            DateTime? dateClose = FindCloseAboveCandle(prices, p2, startIndex);

            swingTrade.SwingType = SwingTrade.TypeOfSwing.Long;
            swingTrade.CandleDate = p2.Date;
            swingTrade.CandleHigh = p2.High;
            swingTrade.StopPrice = p2.Low;
            if (dateClose.HasValue)
            {
                swingTrade.CloseDate = dateClose.Value;
                swingTrade.EntryDate = dg.FindNextBusinessDay(swingTrade.CloseDate);
            }
            else
            {
                // Epoch marks that no close above the candle was found; the trade is still
                // returned with this sentinel date.
                swingTrade.CloseDate = Utility.Epoch;
                swingTrade.EntryDate = Utility.Epoch;
            }

            // Exclude trades with more than 15 days between the candle and the entry date.
            if (!swingTrade.EntryDate.Equals(Utility.Epoch) && dg.DaysBetween(swingTrade.CandleDate, swingTrade.EntryDate) > 15)
                return null;

            return swingTrade;
        }

        /// <summary>
        /// Find the closing price greater than the candle high price.
        /// </summary>
        /// <param name="prices"></param>
        /// <param name="priceCandle"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private static DateTime? FindCloseAboveCandle(Prices prices, Price priceCandle, int startIndex)
        {
            // Check for bust.
            if (startIndex > prices.Count)
                return null;
            else {
                for (int i = startIndex; i >= 0; i--)
                {
                    Price p = prices[i];
                    if (p.Close > priceCandle.High)
                        return p.Date;
                }
            }
            return null;
        }
    }
}
