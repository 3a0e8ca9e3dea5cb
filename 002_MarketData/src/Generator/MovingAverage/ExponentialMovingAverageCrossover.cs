/*
 * Detects trend changes in a symbol's price by comparing a fast exponential moving average with a
 * slow one. The symbol overload fetches prices from the price cache and hands them to the Prices
 * overload. That overload checks lengths, builds both averages through MovingAverageGenerator, and
 * lets FindCrossovers walk the slow series' dates from oldest to newest, recording start, cross
 * and continuation events. Only events flagged as a change in trend survive, and they are returned
 * newest first. Each MovingAverageCrossover carries the two average points it compared, and its
 * current price is the slow point's current price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MarketData.MarketDataModel;
using MarketData.DataAccess;
using MarketData.Utils;
using MarketData.Cache;

namespace MarketData.Generator.MovingAverage
{
    /// <summary>
    /// determines if there is a MovingAverageCrossover event
    /// </summary>
    public static class ExponentialMovingAverageCrossover
    {
        /// <summary>
        /// Determines if there is a MovingAverageCrossover event
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="analysisDate"></param>
        /// <returns>MovingAverageCrossover</returns>
        public static MovingAverageCrossovers GetMovingAverageCrossovers(string symbol, DateTime analysisDate, double threshholdPercentDecimal = 0.05,int fastCrossOverDays=9, int slowCrossoverDays=41 ) 
        { 
            //get prices 6 times the slow ccrossover so we will have the slowCrossoverDays count in the exponential calculations
            Prices prices = GBPriceCache.GetInstance().GetPrices(symbol, analysisDate, slowCrossoverDays * 6);
            // The request above asks for slowCrossoverDays * 6 prices, which is 246 with the
            // default of 41. A null or empty price list yields an empty list rather than null.
            if (prices == null || prices.Count==0)
                return new MovingAverageCrossovers();

            return ExponentialMovingAverageCrossover.GetMovingAverageCrossovers(prices, threshholdPercentDecimal, fastCrossOverDays, slowCrossoverDays);
        }

        /// <summary>
        /// Determines if there is a MovingAverageCrossover event based on prices passed in
        /// </summary>
        /// <param name="prices"></param>
        /// <returns>MovingAverageCrossover</returns>
        public static MovingAverageCrossovers GetMovingAverageCrossovers(Prices prices, double threshholdPercentDecimal = 0.05, int fastCrossOverDays = 9, int slowCrossoverDays = 41 ) 
        {
            MovingAverageCrossovers movingAverageCrossovers = new MovingAverageCrossovers();
            // There must be more prices than the slow window. With slowCrossoverDays 41, 41 prices
            // are rejected and 42 pass. GenerateExponentialMovingAverage then applies its own
            // minimums and returns null when they fail.
            if (prices == null || prices.Count== 0 || (prices.Count <= slowCrossoverDays))
                return movingAverageCrossovers;
            
            // The fast window must be strictly shorter than the slow one; equal or reversed
            // windows return an empty list.
            if(!(fastCrossOverDays < slowCrossoverDays))
                return movingAverageCrossovers;

            //generate exponential moving averages aka DMAPrices using the fast crossover days, i.e for example 9 days in "most common cases"
            DMAPrices fastExpMovingAverages = MovingAverageGenerator.GenerateExponentialMovingAverage(prices, fastCrossOverDays);

            //generate exponential moving averages aka DMAPrices using the slow crossover days, i.e for example 41 days in "most common cases"
            DMAPrices slowExpMovingAverages = MovingAverageGenerator.GenerateExponentialMovingAverage(prices, slowCrossoverDays);

            // Either average can come back null, when its minimum counts fail or when the
            // generator caught an exception. Both are checked here because FindCrossovers indexes
            // into them at once, starting with the slow series' last element.
            if (fastExpMovingAverages == null || fastExpMovingAverages.Count== 0)
                return movingAverageCrossovers;
            if (slowExpMovingAverages == null || slowExpMovingAverages.Count == 0)
                return movingAverageCrossovers;

            //find the crossover dates from the exponential moving averages ...
            FindCrossovers(fastExpMovingAverages, slowExpMovingAverages, movingAverageCrossovers, threshholdPercentDecimal);

            // remove the inconsequential and sort at the same time 
            movingAverageCrossovers = new MovingAverageCrossovers(movingAverageCrossovers.Where(x => x.IsChangeInTrend).OrderByDescending(x => x.EventDate).ToList());          

            // Start records always carry IsChangeInTrend false, so the filter above drops them.
            // What remains is ordered by EventDate, newest first.
            return movingAverageCrossovers;
        }

        /// <summary>
        /// Goes top-down each element in one list and tries to find a match in another list, if it ofund an element in each that have the same date,
        /// it determines if there is a MovingAverageCrossover event
        /// </summary>
        /// <param name="fastDMAPrices"></param>
        /// <param name="slowDMAPrices"></param>
        /// <returns></returns>
        private static void FindCrossovers(DMAPrices fastDMAPrices, DMAPrices slowDMAPrices, MovingAverageCrossovers movingAverageCrossovers, double threshholdPercentDecimal) 
        {            
            // Converts the decimal threshold to percent so it compares directly with the percent
            // changes below; the default 0.05 becomes 5.
            double threshholdOfChangePercent = threshholdPercentDecimal*100;
            // Clears the caller's list, so this method replaces its contents rather than appending
            // to them.
            movingAverageCrossovers.Clear();
            DateTime minimalReckonDate = slowDMAPrices[slowDMAPrices.Count - 1].Date;
            MovingAverageCrossover mac = null;
            
            DMAPricesByDate dmaPricesByDateFast = fastDMAPrices.GetDMAPricesByDate();
            DMAPricesByDate dmaPricesByDateSlow = slowDMAPrices.GetDMAPricesByDate();
            // Only dates present in the slow series are visited, and each one is looked up in the
            // fast series by the same key.
            List<DateTime> dates = new List<DateTime>(dmaPricesByDateSlow.Keys);
                // Sorted ascending, so the walk runs from oldest to newest and each event is
                // judged against earlier ones.
                dates.Sort(delegate(DateTime a, DateTime b) { return DateTime.Compare(a, b); });

            // Records which side the fast average is on: 1 means above the slow, -1 below, 0
            // equal. After the first date it changes only when a cross is recorded.
            int startDirection=0;

            DMAPrice prevSlowDMAPrice=null;
            DMAPrice prevFastDMAPrice=null;
            for(int idate=0;idate<dates.Count;idate++)
            {
                DateTime date = dates[idate];
                DMAPrice dmaSlow = dmaPricesByDateSlow[date];
                DMAPrice dmaFast = dmaPricesByDateFast[date];
                // The first date only establishes the starting side, so its record is never a
                // change in trend. It does become the reference for the first continuation check.
                if (idate == 0)
                {
                    //on the first one there is no previous to compare to same price is trend, greater is up trend less is down 
                    if (dmaFast.AVGPrice > dmaSlow.AVGPrice)
                    {
                        mac = new MovingAverageCrossover();
                        mac.EventDate = date;
                        mac.Symbol = dmaSlow.Symbol;
                        mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.UpStart;                        
                        mac.IsChangeInTrend = false;
                        mac.SlowDMAPrice = dmaSlow;
                        mac.FastDMAPrice = dmaFast;
                        mac.ChangePercent = 0.0;
                        movingAverageCrossovers.Add(mac);
                        startDirection =1;
                    }
                    else if (dmaFast.AVGPrice < dmaSlow.AVGPrice)
                    {
                        mac = new MovingAverageCrossover();
                        mac.EventDate = date;
                        mac.Symbol = dmaSlow.Symbol;
                        mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.DownStart;                        
                        mac.IsChangeInTrend = false;
                        mac.SlowDMAPrice = dmaSlow;
                        mac.FastDMAPrice = dmaFast;
                        mac.ChangePercent = 0.0;
                        movingAverageCrossovers.Add(mac);
                        startDirection = -1;
                    }
                    else
                    {
                         mac = new MovingAverageCrossover();
                        mac.EventDate = date;
                        mac.Symbol = dmaSlow.Symbol;
                        mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.NeutralStart;                        
                        mac.IsChangeInTrend = false;
                        mac.SlowDMAPrice = dmaSlow;
                        mac.FastDMAPrice = dmaFast;
                        mac.ChangePercent = 0.0;
                        movingAverageCrossovers.Add(mac);
                        startDirection = 0;
                    }
                    prevSlowDMAPrice=dmaSlow;
                    prevFastDMAPrice=dmaFast;
                }
                else 
                {
                    // Fast above slow: this is either a continuation of an up side already
                    // recorded, or a fresh upward cross from below or from equal.
                    if (dmaFast.AVGPrice > dmaSlow.AVGPrice)
                    {
                        // A continuation's rise is measured from the fast average of the last
                        // recorded event, not from the previous day. Example with threshold 5: a
                        // last fast value of 100 and 106 today give 6 percent, so an UpCross is
                        // added and 106 becomes the new base. A value of 104 would add nothing and
                        // keep 100 as the base.
                        if (1 == startDirection)
                        {
                            // Always true after the first date, which adds a record in every case.
                            if (movingAverageCrossovers.Count > 0)
                            {
                                MovingAverageCrossover prevCrossover = movingAverageCrossovers[movingAverageCrossovers.Count - 1];
                                double pchnge = (dmaFast.AVGPrice - prevCrossover.FastDMAPrice.AVGPrice) / prevCrossover.FastDMAPrice.AVGPrice * 100;
                                if (pchnge > 0 && pchnge > threshholdOfChangePercent)
                                {
                                    mac = new MovingAverageCrossover();
                                    mac.EventDate = date;
                                    mac.Symbol = dmaSlow.Symbol;
                                    mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.UpCross;
                                    mac.IsChangeInTrend = true;
                                    mac.SlowDMAPrice = dmaSlow;
                                    mac.FastDMAPrice = dmaFast;
                                    mac.ChangePercent = pchnge;
                                    movingAverageCrossovers.Add(mac);
                                }
                            }
                        }
                        else if ((-1 == startDirection) || (startDirection == 0))
                        {
                            // A cross flips the side first, so the next day on the same side is
                            // treated as a continuation.
                            startDirection = 1;
                            mac = new MovingAverageCrossover();
                            mac.EventDate = date;
                            mac.Symbol = dmaSlow.Symbol;
                            mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.UpCross;                            
                            mac.SlowDMAPrice = dmaSlow;
                            mac.FastDMAPrice = dmaFast;
                            // For a cross, the change is the gap between fast and slow as a
                            // positive percent of slow; fast 102 over slow 100 gives 2. Below the
                            // threshold the cross is still recorded, with IsChangeInTrend false.
                            // It still moves the side and serves as the base for later
                            // continuations, but the caller's filter drops it.
                            double pchnge = Math.Abs(((dmaFast.AVGPrice - dmaSlow.AVGPrice) / dmaSlow.AVGPrice)) * 100;
                            mac.ChangePercent = pchnge;
                            if (pchnge > threshholdOfChangePercent)
                                mac.IsChangeInTrend = true;
                            else
                                mac.IsChangeInTrend = false;
                            movingAverageCrossovers.Add(mac);
                        }
                    }
                    else if (dmaFast.AVGPrice < dmaSlow.AVGPrice)
                    {
                        // Mirror of the up case: a continuation below the slow average is measured
                        // from the last event's fast average and must fall by more than the
                        // threshold.
                        if (-1 == startDirection)
                        {
                            if (movingAverageCrossovers.Count > 0)
                            {
                                mac = movingAverageCrossovers[movingAverageCrossovers.Count - 1];
                                // This percent is negative for a fall and is stored that way,
                                // unlike a cross, whose ChangePercent is the absolute gap. Example
                                // with threshold 5: a last fast value of 100 and 94 today give -6,
                                // so a DownCross is added.
                                double pchnge = (dmaFast.AVGPrice - mac.FastDMAPrice.AVGPrice) / mac.FastDMAPrice.AVGPrice * 100;
                                if (pchnge < 0 && Math.Abs(pchnge) > threshholdOfChangePercent)
                                {
                                    mac = new MovingAverageCrossover();
                                    mac.EventDate = date;
                                    mac.Symbol = dmaSlow.Symbol;
                                    mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.DownCross;
                                    mac.IsChangeInTrend = true;
                                    mac.SlowDMAPrice = dmaSlow;
                                    mac.FastDMAPrice = dmaFast;
                                    mac.ChangePercent = pchnge;
                                    movingAverageCrossovers.Add(mac);
                                }
                            }
                        }
                        else if ((1 == startDirection) || (startDirection == 0))
                        {
                            // Downward cross from above or from equal. It follows the same gap
                            // rule as the upward cross, with the gap percent stored as a positive
                            // number.
                            startDirection = -1;
                            mac = new MovingAverageCrossover();
                            mac.EventDate = date;
                            mac.Symbol = dmaSlow.Symbol;
                            mac.CrossOverDirection = MovingAverageCrossover.CrossoverDirectionEnum.DownCross;                            
                            mac.SlowDMAPrice = dmaSlow;
                            mac.FastDMAPrice = dmaFast;
                            double pchnge = Math.Abs(((dmaFast.AVGPrice - dmaSlow.AVGPrice) / dmaSlow.AVGPrice)) * 100;
                            mac.ChangePercent = pchnge;
                            if (pchnge > threshholdOfChangePercent)
                                mac.IsChangeInTrend = true;
                            else
                                mac.IsChangeInTrend = false;
                            movingAverageCrossovers.Add(mac);
                        }
                    }
                    else { 
                        //No change definately no new crossover 
                    }
                    prevSlowDMAPrice=dmaSlow;
                    prevFastDMAPrice=dmaFast;
                }               
            }            
        }
    }

    /// <summary>
    /// List of MovingAverageCrossovers
    /// </summary>
    public class MovingAverageCrossovers : List<MovingAverageCrossover> 
    {
        public MovingAverageCrossovers()
            : base()
        { 
        }

        /// <summary>
        /// Copies the references from the given list in their order. The Prices overload uses it to
        /// wrap its filtered and sorted result as this type.
        /// </summary>
        public MovingAverageCrossovers(List<MovingAverageCrossover> movingAverageCrossovers)
        {
            foreach (MovingAverageCrossover crossover in movingAverageCrossovers)
            {
                this.Add(crossover);
            }
        }
    }

    /// <summary>
    /// current price in MovingAverageCrossover is equal to SlowDMAPrice.CurrentPrice
    /// </summary>
    public class MovingAverageCrossover
    {
        /// <summary>
        /// UpStart, DownStart and NeutralStart describe only the side on the first date. UpCross
        /// and DownCross mark both fresh crosses and continuations beyond the threshold.
        /// </summary>
        public enum CrossoverDirectionEnum
        {   
            /// <summary>
            /// UP, 
            /// </summary>
            UpCross,
            /// <summary>
            /// down
            /// </summary>
            DownCross,
            /// <summary>
            /// start with fast above slow
            /// </summary>
            UpStart,
            /// <summary>
            /// start with fast below slow
            /// </summary>
            DownStart,
            /// <summary>
            /// start with fast equal to slow
            /// </summary>
            NeutralStart,
        }

        public String Symbol { get; set; }

        public DateTime EventDate { get; set; }

        public MovingAverageCrossover.CrossoverDirectionEnum CrossOverDirection { get; set; }

        /// <summary>
        /// True for continuations and for crosses whose gap exceeds the threshold; false for start
        /// records and for small crosses.
        /// </summary>
        public bool IsChangeInTrend { get; set; }

        /// <summary>
        /// Holds a percent, not a decimal. A cross stores the absolute fast-slow gap relative to
        /// slow, a continuation stores the signed change of the fast average since the previous
        /// event, and a start stores 0.
        /// </summary>
        public double ChangePercent { get; set; }

        public DMAPrice SlowDMAPrice { get; set; }                

        public DMAPrice FastDMAPrice { get; set; }

        /// <summary>
        /// Formats one line of text. It reads CurrentPrice, so SlowDMAPrice must be set or the call
        /// throws.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stbr = new StringBuilder();
            stbr.Append("Symbol:").Append(Symbol);
            stbr.Append(" Date:").Append(EventDate.ToShortDateString());
            stbr.Append(" Direction:").Append(CrossOverDirection.ToString());
            stbr.Append(" IsChangeInTrend:").Append(IsChangeInTrend.ToString());
            stbr.Append(" ChangePercent:").Append(Utility.FormatNumber(ChangePercent, 2, false));
            stbr.Append(" ClosePrice:").Append(Utility.FormatCurrency(CurrentPrice));
            return stbr.ToString();
        }

        /// <summary>
        /// For records built by FindCrossovers this is the close on EventDate, because
        /// GenerateMovingAverage sets CurrentPrice from Close and the exponential series copies it.
        /// </summary>
        public double CurrentPrice { get { return SlowDMAPrice.CurrentPrice; } }
    }   


}
