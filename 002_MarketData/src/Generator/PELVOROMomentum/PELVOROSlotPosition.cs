/*
 * Extends a position with a Slot number and converts it to and from a name-value collection. The
 * slot entry is stored ahead of the base position fields. When reading, the base fields are parsed
 * from the same collection first, and Slot is read afterward.
 */
using MarketData.Utils;

namespace MarketData.Generator.PELVOROMomentum
{
    public class PELVOROSlotPosition : PELVOROPosition
    {
        public PELVOROSlotPosition() : base() { }

        public PELVOROSlotPosition(int slot, PELVOROPosition position) : base(position)
        {
            Slot = slot;
        }

        public PELVOROSlotPosition(PELVOROPosition position) : base(position)
        {
        }
        public int Slot { get; set; }

        public PELVOROPosition ToPosition()
        {
            // The copy goes through the base copy constructor, so Slot is dropped.
            PELVOROPosition p = new PELVOROPosition(this);
            return p;
        }

        public override NVPCollection ToNVPCollection()
        {
            NVPCollection col = base.ToNVPCollection();
            // Slot is inserted at index 0, so it comes before every base field.
            col.Insert(0, new NVP(nameof(Slot), Slot.ToString()));
            return col;
        }

        public static PELVOROSlotPosition FromNVPCollection(NVPCollection nvpCollection)
        {
            NVPDictionary dic = nvpCollection.ToDictionary();
            PELVOROPosition pelvoroPos = PELVOROPosition.FromNVPCollection(nvpCollection);
            PELVOROSlotPosition sp = new PELVOROSlotPosition(pelvoroPos);
            // Slot is read from the dictionary view of the same collection that the base parser
            // consumed.
            sp.Slot = dic[nameof(Slot)].Get<int>();
            return sp;
        }
    }
}
