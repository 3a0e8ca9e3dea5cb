/*
 * Holds open positions grouped into numbered slots, with each dictionary key being a slot number
 * and each value being that slot's list of positions. Every query walks a copy of the key list and
 * then each slot's positions, to search, flatten, total or remove. Slots are created lazily by
 * AddFromNVPCollection and written back out one NVPCollections per slot by ToNVPCollections.
 * Totals combine each position's Exposure and MarketValue into portfolio-wide gain figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    public class ActivePositions : Dictionary<int, Positions>
    {
        public ActivePositions() { }

        /// <summary>
        /// Sums Exposure across all slots, skipping null or empty slot lists; an empty dictionary
        /// gives 0.
        /// </summary>
        public double GetExposure()
        {
            double exposureTotal = 0;

            List<int> keyList = new List<int>(Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                List<Position> positionList = this[keyList[keyIndex]];
                if (positionList == null || positionList.Count == 0) { continue; }

                exposureTotal += positionList.Cast<Position>().Select(position => position.Exposure).Sum();
            }

            return exposureTotal;
        }

        public List<string> GetSymbols()
        {
            return SymbolsHeld();
        }

        /// <summary>
        /// Matches on exact, case-sensitive symbol and on calendar day only, so a purchase at any
        /// time of that day matches.
        /// </summary>
        public Position FindPosition(string symbol, DateTime purchaseDate)
        {
            Position foundPosition = null;

            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions positions = this[keyList[keyIndex]];

                foreach (Position position in positions)
                {
                    if (position.Symbol.Equals(symbol) && position.PurchaseDate.Date.Equals(purchaseDate.Date))
                    {
                        // The break leaves only the inner loop, so a match found in a later slot
                        // replaces one found earlier; null is returned when nothing matches.
                        foundPosition = position;
                        break;
                    }
                }
            }
            return foundPosition;
        }

        /// <summary>
        /// Slots are searched in key enumeration order and the first slot holding that exact object
        /// wins.
        /// </summary>
        public int FindSlotForPosition(Position searchPosition)
        {
            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions positions = this[keyList[keyIndex]];

                foreach (Position position in positions)
                {
                    // This returns the slot key itself, so callers may use it with this[]. It
                    // returns -1 when no slot holds the position.
                    if (position == searchPosition) return keyList[keyIndex];
                }
            }

            return -1;
        }


        /// <summary>
        /// Overloads the dictionary's Remove(int key): this one takes a position, uses the same ==
        /// test as FindSlotForPosition and removes it from its slot, while the slot key itself
        /// stays in the dictionary even if its list becomes empty.
        /// </summary>
        public bool Remove(Position searchPosition)
        {
            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions positions = this[keyList[keyIndex]];

                foreach (Position position in positions)
                {
                    if (position == searchPosition)
                    {
                        // Returning straight after the removal keeps the foreach from advancing
                        // over a list it has just changed.
                        positions.Remove(searchPosition);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new container each call, but the Position objects inside are the same instances
        /// held in the slots, so changes to them show up here.
        /// </summary>
        public Positions GetPositions()
        {
            Positions positions = new Positions();

            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions heldPositions = this[keyList[keyIndex]];

                foreach (Position heldPosition in heldPositions)
                {
                    positions.Add(heldPosition);
                }
            }
            return positions;
        }

        public List<string> SymbolsHeld()
        {
            List<int> keyList = new List<int>(this.Keys);

            // The dictionary is used as a set, so a symbol held in several slots, or several times
            // in one slot, appears once.
            Dictionary<string, string> uniqueSymbols = new Dictionary<string, string>();

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions heldPositions = this[keyList[keyIndex]];

                foreach (Position heldPosition in heldPositions)
                {
                    if (!uniqueSymbols.ContainsKey(heldPosition.Symbol)) uniqueSymbols.Add(heldPosition.Symbol, heldPosition.Symbol);
                }
            }

            return new List<string>(uniqueSymbols.Keys);
        }

        public double GetMarketValue()
        {
            double marketValue = 0;

            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                List<Position> positionList = this[keyList[keyIndex]];
                if (positionList == null || positionList.Count == 0) { continue; }

                marketValue += positionList.Cast<Position>().Select(position => position.MarketValue).Sum();
            }

            return marketValue;
        }

        /// <summary>
        /// Gives the absolute gain as market value minus exposure; for example, exposure 1000 and
        /// market value 1100 gives 100.
        /// </summary>
        public double GetGainLoss()
        {
            double marketValue = 0;
            double exposureTotal = 0;

            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                List<Position> positionList = this[keyList[keyIndex]];
                if (positionList == null || positionList.Count == 0) { continue; }

                exposureTotal += positionList.Cast<Position>().Select(position => position.Exposure).Sum();
                marketValue += positionList.Cast<Position>().Select(position => position.MarketValue).Sum();
            }

            return marketValue - exposureTotal;
        }

        /// <summary>
        /// Returns a fraction rather than a percentage, so 1000 exposure and 1100 market value
        /// gives 0.1.
        /// </summary>
        public double GetGainLossPercent()
        {
            double exposureTotal = GetExposure();
            double marketValue = GetMarketValue();

            // A zero exposure returns 0 instead of dividing by zero.
            if (0 == exposureTotal) return exposureTotal;

            return (marketValue - exposureTotal) / exposureTotal;
        }
        public void Display()
        {                
            List<int> keyList = new List<int>(this.Keys);

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions positions = this[keyList[keyIndex]];

                // Takes the first distinct purchase date in the slot as the header date; an empty
                // slot yields default(DateTime).
                DateTime purchaseDate = positions.Cast<Position>().Select(position => position.PurchaseDate).Distinct().FirstOrDefault();
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("******************* B U Y S  F O R  {0} *****************", MarketData.Utils.Utility.DateTimeToStringMMHDDHYYYY(purchaseDate)));

                positions.Display();
            }
        }

        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            SlotPosition slotPosition = SlotPosition.FromNVPCollection(nvpCollection);

            // The first position read for a slot creates that slot's list, and later ones are
            // appended to it.
            if (!ContainsKey(slotPosition.Slot))
            {
                Add(slotPosition.Slot, new Positions());
            }

            this[slotPosition.Slot].Add(slotPosition.ToPosition());
        }

        /// <summary>
        /// Produces one NVPCollections per slot, each built with its slot key alongside that slot's
        /// positions.
        /// </summary>
        public List<NVPCollections> ToNVPCollections()
        {
            List<int> keyList = new List<int>(this.Keys);

            List<NVPCollections> nvpCollectionList = new List<NVPCollections>();

            for (int keyIndex = 0; keyIndex < keyList.Count; keyIndex++)
            {
                Positions positions = this[keyList[keyIndex]];
                SlotPositions slotPositions = new SlotPositions(keyList[keyIndex], positions);
                NVPCollections nvpCollection = slotPositions.ToNVPCollections();
                nvpCollectionList.Add(nvpCollection);
            }

            return nvpCollectionList;
        }
    }
}
