/*
 * Holds open positions grouped into numbered slots, with each slot key mapping to a Positions
 * list, and derives portfolio totals from them. Exposure, market value, gain/loss, the symbol list
 * and Display walk slot indices 0 through Count-1, so those methods need the keys to run without
 * gaps from zero. GetPositions and ToNVPCollections walk the actual keys instead.
 * AddFromNVPCollection rebuilds slots one stored position at a time, creating a slot on first use,
 * and ToNVPCollections writes them back out as one collection per slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MarketData.Utils;
using MarketData.Generator.Momentum;

namespace MarketData.Generator.CMMomentum
{
    /// <summary>
    /// Keys are slot numbers, and a slot may map to an empty or null Positions, which the summing
    /// methods skip.
    /// </summary>
    public class ActivePositions : Dictionary<int, Positions>
    {
        public ActivePositions()
        {

        }

        public double GetExposure()
        {
            // Indexes by position 0 to Count-1 rather than by Keys, so a gap in the slot numbers
            // makes this[i] throw KeyNotFoundException.
            var slots = Count;
            double exposure = 0;
            for (int i = 0; i < slots; i++)
            {
                var positions = this[i];
                if (null == positions || 0 == positions.Count)
                {
                    continue;
                }

                exposure += positions.Cast<Position>().Select(position => position.Exposure).Sum();
            }

            return exposure;
        }


        //
        // GetPositions() 
        //
        // Creates a set of positions from the existing slots
        //
        public Positions GetPositions()
        {
            Positions positions = new Positions();
            // Copies the keys so the loop visits every slot actually present, whatever its number;
            // slots are not null-checked here, unlike in the summing methods.
            var keys = new List<int>(Keys);

            for (int i = 0; i < keys.Count; i++)
            {
                var slotPositions = this[keys[i]];
                foreach (var position in slotPositions)
                {
                    positions.Add(position);
                }
            }

            return positions;
        }


        //
        // GetSymbols() 
        //
        // Returns a list of open securities
        //

        public List<string> GetSymbols()
        {
            // Used as a set: the symbol is both key and value, so each symbol appears once even
            // when it is held in several slots.
            Dictionary<string, string> symbols = new Dictionary<string, string>();
            var slots = Count;

            for (int i = 0; i < slots; i++)
            {
                var positions = this[i];
                if (null == positions || 0 == positions.Count)
                {
                    continue;
                }

                for (int j = 0; j < positions.Count; j++)
                {
                    var position = positions[j];
                    if (!symbols.ContainsKey(position.Symbol))
                        symbols.Add(position.Symbol, position.Symbol);

                }
            }

            return new List<string>(symbols.Keys);
        }

        //
        // GetMarketValue() 
        //
        // Computes the current market value of the open positions
        //

        public double GetMarketValue()
        {
            var slots = Count;
            double mktVal = 0;
            for (int i = 0; i < slots; i++)
            {
                var positions = this[i];
                if (null == positions || 0 == positions.Count)
                {
                    continue;
                }
                mktVal += positions.Cast<Position>().Select(position => position.MarketValue).Sum();
            }
            return mktVal;
        }


        //
        // GetGainLoss() 
        //
        // Computes the dollar value gain/loss
        //

        public double GetGainLoss()
        {
            var slots = Count;
            double mktVal = 0;
            double exposure = 0;
            for (int i = 0; i < slots; i++)
            {
                var positions = this[i];
                if (null == positions || 0 == positions.Count)
                {
                    continue;
                }

                exposure += positions.Cast<Position>().Select(position => position.Exposure).Sum();
                mktVal += positions.Cast<Position>().Select(position => position.MarketValue).Sum();
            }
            // Gain or loss in currency, computed from both sums in one pass; for example, exposure
            // 1000 and market value 1100 give 100.
            return mktVal - exposure;
        }


        //
        // GetGainLossPercent() 
        //
        // Gets the % gain/loss of all positions 
        //

        public double GetGainLossPercent()
        {
            var exposure = GetExposure();
            var mktVal = GetMarketValue();
            // With no exposure the ratio is undefined, so 0 is returned instead of dividing by
            // zero.
            if (0 == exposure) return exposure;

            // Returns a fraction rather than a percent: exposure 1000 and market value 1100 give
            // 0.10.
            return (mktVal - exposure) / exposure;
        }

        //
        // Display() 
        //
        // Displays the positions
        //

        public void Display()
        {
            for (int i = 0; i < Count; i++)
            {
                var positions = this[i];
                // Takes the first distinct purchase date in the slot as the heading date; an empty
                // slot yields the type's default value.
                var date = positions.Cast<Position>().Select(position => position.PurchaseDate).Distinct().FirstOrDefault();

                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("******************* B U Y S  F O R  {0} *****************", Utility.DateTimeToStringMMHDDHYYYY(date)));

                positions.Display();
            }
        }


        //
        // AddFromNVPCollection() 
        //
        // Adds appropriate position to the active positions
        //
        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            //
            // Make sure Active positions contains a SlotPositions for the proper slot,
            // then add the position

            SlotPosition sp = SlotPosition.FromNVPCollection(nvpCollection);

            // The slot is created on first use, so positions read back in any order land in their
            // own slot.
            if (!ContainsKey(sp.Slot))
            {
                Add(sp.Slot, new Positions());
            }

            this[sp.Slot].Add(sp.ToPosition());
        }

        //
        // ToNVPCollections()
        //
        // Gets positions as NVPCollection
        //
        public List<NVPCollections> ToNVPCollections()
        {
            var keys = new List<int>(Keys);
            List<NVPCollections> nvpCollectionsList = new List<NVPCollections>();
            foreach (var key in keys)
            {
                var positions = this[key];
                // Pairs each slot's positions with its key before converting, which gives one
                // NVPCollections per slot in Keys order.
                SlotPositions slotPositions = new SlotPositions(key, positions);
                var nvpCollections = slotPositions.ToNVPCollections();
                nvpCollectionsList.Add(nvpCollections);
            }

            return nvpCollectionsList;
        }
    }
}
