/*
 * A list of slot positions that can be built from a plain position list, with every entry given
 * one slot number. It converts to and from name-value collections one element at a time, keeping
 * the list order.
 */
using MarketData.Utils;
using System.Collections.Generic;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROSlotPositions : List<PELVOROSlotPosition>
    {
        public PELVOROSlotPositions() : base()
        {
        }

        /// <summary>
        /// Every position receives the same slot value. An empty positions list yields an empty
        /// result.
        /// </summary>
        public PELVOROSlotPositions(int slot, PELVOROPositions positions) : base()
        {
            for (int i = 0; i < positions.Count; ++i)
            {
                Add(new PELVOROSlotPosition(slot, positions[i]));
            }
        }

        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (PELVOROSlotPosition pos in this)
            {
                nvpCollections.Add(pos.ToNVPCollection());
            }
            return nvpCollections;
        }

        /// <summary>
        /// Each collection is parsed by PELVOROSlotPosition.FromNVPCollection, so each one must
        /// contain a Slot entry.
        /// </summary>
        public static PELVOROSlotPositions FromNVPCollections(NVPCollections nvpCollections)
        {
            PELVOROSlotPositions positions = new PELVOROSlotPositions();
            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                positions.Add(PELVOROSlotPosition.FromNVPCollection(nvpCollection));
            }
            return positions;
        }
    }
}
