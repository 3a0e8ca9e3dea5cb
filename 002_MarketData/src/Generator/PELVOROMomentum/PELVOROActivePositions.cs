/*
 * Groups open PELVORO positions into numbered slots, each key mapping to a PELVOROPositions list.
 * Each method walks every slot to total counts, exposure and market value, to locate, remove or
 * list positions, or to log them. Slots are created on demand when positions are loaded from
 * name-value collections and written back one collection per slot. Removing a position leaves its
 * slot key in place, even when the slot becomes empty.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using static MarketData.Utils.Utility;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROActivePositions : Dictionary<int, PELVOROPositions>
    {
        public PELVOROActivePositions()
        {

        }
        /**
         * return -1 if no slots exist.
         */
        public int GetMaxSlotNumber()
        {
            // Copies the keys so the maximum can be taken after the explicit empty check, since
            // Max on an empty list would throw. The empty case returns -1.
            List<int> slotIds = new List<int>(this.Keys);
            if (slotIds.Count == 0)
            {
                return -1;
            }
            else
                return slotIds.Max();
        }
        public int GetCount()
        {
            // Slots that are null or empty contribute nothing. Only the lists' Count is summed, so
            // a dictionary with three slots of 2, 0 and 4 positions gives 6.
            int count = 0;
            List<int> slotIds = new List<int>(this.Keys);
            for (int j = 0; j < slotIds.Count; j++)
            {
                PELVOROPositions positions = this[slotIds[j]];
                if (positions == null || positions.Count == 0)
                {
                }
                else
                    count += positions.Count;
            }
            return count;
        }
        public double GetExposure()
        {
            // Null or empty slots are skipped before the per-position Exposure values are summed.
            double exposure = 0;

            List<int> slotIds = new List<int>(this.Keys);
            for (int j = 0; j < slotIds.Count; j++)
            {
                PELVOROPositions positions = this[slotIds[j]];
                if (positions == null || positions.Count == 0)
                {
                }
                else
                    exposure += positions.Cast<PELVOROPosition>().Select(position => position.Exposure).Sum();
            }
            return exposure;
        }
        public List<string> GetSymbols()
        {
            return SymbolsHeld();
        }
        /**
         * Find a matching position for the given purchase date and symbol.
         */
        public PELVOROPosition FindPosition(string symbol, DateTime purchaseDate)
        {
            // The break on a match leaves only the inner loop. Later slots are still scanned, so
            // when several slots match, the one found last in key order is returned. Symbol is
            // compared exactly and purchase date by day only.
            PELVOROPosition position = null;
            List<int> slotIds = new List<int>(this.Keys);
            for (int i = 0; i < slotIds.Count; i++)
            {
                PELVOROPositions positions = this[slotIds[i]];
                foreach (PELVOROPosition p in positions)
                {
                    if (p.Symbol.Equals(symbol) &&
                        p.PurchaseDate.Date.Equals(purchaseDate.Date))
                    {
                        position = p;
                        break;
                    }
                }
            }
            return position;
        }
        /// <summary>
        /// Returns the slot key holding the position, or -1. The comparison is by reference.
        /// </summary>
        public int FindSlotForPosition(PELVOROPosition searchPosition)
        {
            // Returns the key of the first slot, in key order, whose list contains this exact
            // instance.
            List<int> slotIds = new List<int>(this.Keys);
            for (int i = 0; i < slotIds.Count; i++)
            {
                PELVOROPositions positions = this[slotIds[i]];
                foreach (PELVOROPosition p in positions)
                {
                    if (p == searchPosition)
                        return slotIds[i];
                }
            }
            return -1;
        }
        public bool Remove(PELVOROPosition searchPosition)
        {
            // Removes only from the first slot holding this instance, compared by reference. The
            // slot key stays even if its list becomes empty.
            List<int> slotIds = new List<int>(this.Keys);
            for (int i = 0; i < slotIds.Count; i++)
            {
                PELVOROPositions positions = this[slotIds[i]];
                foreach (PELVOROPosition p in positions)
                {
                    if (p == searchPosition)
                    {
                        // Returning immediately after the removal means the foreach never advances
                        // over the modified list.
                        positions.Remove(searchPosition);
                        return true;
                    }
                }
            }
            return false;
        }
        public PELVOROPositions GetPositions()
        {
            // Flattens every slot into one new list. The position objects themselves are shared,
            // not copied.
            PELVOROPositions positions = new PELVOROPositions();
            List<int> slotIds = new List<int>(this.Keys);
            Dictionary<String, String> dictSymbols = new Dictionary<string, string>();

            for (int i = 0; i < slotIds.Count; i++)
            {
                PELVOROPositions slotPositions = this[slotIds[i]];
                foreach (PELVOROPosition p in slotPositions)
                {
                    positions.Add(p);
                }
            }
            return positions;
        }
        public List<string> SymbolsHeld()
        {
            List<int> slotIds = new List<int>(this.Keys);
            // The dictionary is used only to drop duplicate symbols held in more than one slot or
            // position.
            Dictionary<String, String> dictSymbols = new Dictionary<string, string>();

            for (int i = 0; i < slotIds.Count; i++)
            {
                PELVOROPositions positions = this[slotIds[i]];
                foreach (PELVOROPosition position in positions)
                {
                    if (!dictSymbols.ContainsKey(position.Symbol))
                        dictSymbols.Add(position.Symbol, position.Symbol);
                }
            }
            return new List<string>(dictSymbols.Keys);
        }
        public double GetMarketValue()
        {
            double mktValue = 0;

            List<int> slotIds = new List<int>(this.Keys);
            for (int j = 0; j < slotIds.Count; j++)
            {
                PELVOROPositions positions = this[slotIds[j]];
                if (positions == null || positions.Count == 0)
                {
                }
                else
                    mktValue += positions.Cast<PELVOROPosition>().Select(position => position.MarketValue).Sum();
            }

            return mktValue;
        }
        public double GetGainLoss()
        {
            // Exposure and market value are summed in the same pass over non-empty slots, and
            // their difference is returned.
            double exposure = 0;
            double mktValue = 0;

            List<int> slotIds = new List<int>(this.Keys);
            for (int j = 0; j < slotIds.Count; j++)
            {
                PELVOROPositions positions = this[slotIds[j]];
                if (positions == null || positions.Count == 0)
                {
                }
                else
                {
                    exposure += positions.Cast<PELVOROPosition>().Select(position => position.Exposure).Sum();
                    mktValue += positions.Cast<PELVOROPosition>().Select(position => position.MarketValue).Sum();
                }
            }
            return (mktValue - exposure);
        }
        public double GetGainLossPercent()
        {
            double exposure = GetExposure();
            double mktValue = GetMarketValue();
            // A zero exposure, including an empty container, returns 0 instead of dividing. For
            // example, exposure 1000 and market value 1100 give 0.10.
            if (0 == exposure)
                return exposure;
            return ((mktValue - exposure) / exposure);
        }
        public void Display()
        {
            List<int> slotIds = new List<int>(this.Keys);
            for (int j = 0; j < slotIds.Count; j++)
            {
                PELVOROPositions positions = this[slotIds[j]];
                // The header date is the first distinct purchase date in the slot. An empty slot
                // falls back to default(DateTime).
                DateTime analysisDate = positions.Cast<PELVOROPosition>().Select(position => position.PurchaseDate).Distinct().FirstOrDefault();

                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("******************* B U Y S  F O R  {0} *****************",
                            DateTimeToStringMMHDDHYYYY(analysisDate)));

                positions.Display();
            }
        }
        /**
         * Takes a name-value pair collection representing a slot position
         * and adds the position to that slot
         */
        public void AddFromNVPCollection(Utils.NVPCollection nvpCollection)
        {
            // Each collection describes one position together with the slot it belongs to.
            PELVOROSlotPosition pelvoroSlotPosition = PELVOROSlotPosition.FromNVPCollection(nvpCollection);
            // populate the slots/position combined data
            if (!this.ContainsKey(pelvoroSlotPosition.Slot))
            {
                // create a new Slot/PELVOROPosition
                this.Add(pelvoroSlotPosition.Slot, new PELVOROPositions());
            }
            // Appending, rather than replacing, lets several collections with the same slot number
            // build up one slot list.
            this[pelvoroSlotPosition.Slot].Add(pelvoroSlotPosition.ToPosition());
        }
        public List<NVPCollections> ToNVPCollections()
        {
            List<int> slotIds = new List<int>(this.Keys);
            List<NVPCollections> nvpCollections = new List<NVPCollections>();
            // Emits one NVPCollections per slot, in key iteration order. AddFromNVPCollection
            // reads back the per-position collections, one call per position.
            for (int i=0; i< slotIds.Count; i++)
            {
                PELVOROPositions positions = this[slotIds[i]];
                PELVOROSlotPositions slotPositions = new PELVOROSlotPositions(slotIds[i], positions);
                NVPCollections nvpSlotPosition = slotPositions.ToNVPCollections();

                nvpCollections.Add(nvpSlotPosition);
            }
            return nvpCollections;
        }
    }
}
