/*
 * Holds momentum positions and per-symbol pricing-exception counts as list types. PELVOROPositions
 * adds cost and current-value totals, symbol extraction, conversion to and from NVPCollections,
 * and debug-trace reports. The two exception types work as a pair: the list's NVP methods call the
 * item's ToNVPCollection or FromNVPCollection once per element, so a list converted out and back
 * keeps its original order.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROPositions : List<PELVOROPosition>
    {
        public PELVOROPositions() { }

        /// <summary>
        /// Appends each element of the source, so later Add or Remove calls on either list leave
        /// the other's membership unchanged.
        /// </summary>
        public PELVOROPositions(PELVOROPositions positions)
        {
            foreach (PELVOROPosition pos in positions) Add(pos);
        }

        public PELVOROPositions(List<PELVOROPosition> positions)
        {
            foreach (PELVOROPosition pos in positions) Add(pos);
        }

        public PELVOROPositions(PELVOROPosition position)
        {
            Add(position);
        }

        public void Add(PELVOROPositions positions)
        {
            foreach (PELVOROPosition pos in positions) Add(pos);
        }

        #region Calcualtions

        /// <summary>
        /// Sums PurchasePrice times Shares. For 10 shares at 20 and 5 shares at 40 it gives 200 +
        /// 200 = 400, and an empty list gives 0.
        /// </summary>
        public double Exposure
        {
            get { return this.Cast<PELVOROPosition>().Select(position => position.PurchasePrice * position.Shares).Sum(); }
        }

        /// <summary>
        /// Same sum using CurrentPrice. A single position with a NaN CurrentPrice makes the whole
        /// total NaN, because NaN carries through double multiplication and addition.
        /// </summary>
        public double MarketValue
        {
            get { return this.Cast<PELVOROPosition>().Select(position => position.CurrentPrice * position.Shares).Sum(); }
        }

        #endregion

        /// <summary>
        /// Returns one symbol per position in list order, so a symbol held twice appears twice.
        /// </summary>
        public List<string> Symbols()
        {
            List<string> symbols = new List<string>();
            foreach (PELVOROPosition position in this)
            {
                symbols.Add(position.Symbol);
            }
            return symbols;
        }

        #region NVPs

        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (PELVOROPosition position in this)
            {
                nvpCollections.Add(position.ToNVPCollection());
            }
            return nvpCollections;
        }

        /// <summary>
        /// Rebuilds positions from the shape ToNVPCollections writes, calling
        /// PELVOROPosition.FromNVPCollection once per entry.
        /// </summary>
        public static PELVOROPositions FromNVPCollections(NVPCollections nvpCollections)
        {
            PELVOROPositions positions = new PELVOROPositions();
            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                positions.Add(PELVOROPosition.FromNVPCollection(nvpCollection));
            }
            return positions;
        }

        #endregion
        #region Display

        public void DisplayTopFive()
        {
            // Ranks by GainLossPcnt highest first and keeps at most five, or fewer when the list
            // is shorter. OrderByDescending is stable, so ties keep list order. NaN values sort
            // last because double comparison places NaN below every number.
            PELVOROPositions positions = new PELVOROPositions(this.OrderByDescending(x => x.GainLossPcnt).Take(5).ToList());
            PELVOROPosition.DisplayHeader();
            for (int i = 0; i < positions.Count; i++)
            {
                PELVOROPosition position = positions[i];
                position.Display();
            }
        }

        public void DisplayBottomFive()
        {
            // Ascending counterpart of the top-five report. Here positions with a NaN GainLossPcnt
            // come first and can fill the bottom five.
            PELVOROPositions positions = new PELVOROPositions(this.OrderBy(x => x.GainLossPcnt).Take(5).ToList());
            PELVOROPosition.DisplayHeader();
            for (int i = 0; i < positions.Count; i++)
            {
                PELVOROPosition position = positions[i];
                position.Display();
            }
        }

        public void Display()
        {
            PELVOROPosition.DisplayHeader();
            for (int i = 0; i < Count; i++)
            {
                PELVOROPosition position = this[i];
                position.Display();
            }
            // A single position whose SellDate passes Utility.IsEpoch, or whose CurrentPrice is
            // NaN, switches the footer from the GainLoss total to Exposure. An empty list matches
            // neither test and logs a gain/loss of 0.
            if (this.Any(x => Utility.IsEpoch(x.SellDate) || Double.IsNaN(x.CurrentPrice)))
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("EXPOSURE:{0}", Utility.FormatCurrency(Exposure)));
            } 
            else
            {
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("GAIN/LOSS {0}", Utility.FormatCurrency(this.Sum(x => x.GainLoss))));
            }
            MDTrace.WriteLine(LogLevel.DEBUG, "****************************************************************************************************************************");
        }

        #endregion
    }

    /// <summary>
    /// Nothing merges duplicates, so the same symbol can appear in several entries.
    /// </summary>
    public class PELVOROPricingExceptions : List<PELVOROPricingException>
    {
        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (PELVOROPricingException pricingException in this)
            {
                nvpCollections.Add(pricingException.ToNVPCollection());
            }
            return nvpCollections;
        }

        public static PELVOROPricingExceptions FromNVPCollections(NVPCollections nvpCollections)
        {
            PELVOROPricingExceptions pricingExceptions = new PELVOROPricingExceptions();
            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                pricingExceptions.Add(PELVOROPricingException.FromNVPCollection(nvpCollection));
            }
            return pricingExceptions;
        }

        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            Add(PELVOROPricingException.FromNVPCollection(nvpCollection));
        }
    }

    public class PELVOROPricingException
    {
        public PELVOROPricingException()
        {
        }

        public PELVOROPricingException(PELVOROPricingException pricingException)
        {
            Symbol = pricingException.Symbol;
            ExceptionCount = pricingException.ExceptionCount;
        }

        public PELVOROPricingException(String symbol, int exceptionCount)
        {
            Symbol = symbol;
            ExceptionCount = exceptionCount;
        }

        public String Symbol { get; set; }
        public int ExceptionCount { get; set; }

        /***********************************************************************************/

        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            // Symbol must be non-null here because ToString is called on it. The names Symbol and
            // ExceptionCount are the keys FromNVPCollection reads back.
            nvpCollection.Add(new NVP("Symbol", Symbol.ToString()));
            nvpCollection.Add(new NVP("ExceptionCount", ExceptionCount.ToString()));
            return nvpCollection;
        }

        public static PELVOROPricingException FromNVPCollection(NVPCollection nvpCollection)
        {
            PELVOROPricingException pelvoroPricingException = new PELVOROPricingException();
            NVPDictionary nvps = nvpCollection.ToDictionary();
            pelvoroPricingException.Symbol = nvps["Symbol"].Get<String>();
            pelvoroPricingException.ExceptionCount = nvps["ExceptionCount"].Get<int>();
            return pelvoroPricingException;
        }
    }
}
