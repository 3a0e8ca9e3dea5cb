/*
 * Tags momentum-generator positions with an integer slot number and converts them to and from
 * name-value-pair collections. SlotPositions builds one SlotPosition per Position under a shared
 * slot, and serializes the list one element at a time. SlotPosition extends Position's
 * serialization by adding a "Slot" pair, and reads that pair back after Position parses the rest.
 */
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    public class SlotPositions : List<SlotPosition>
    {
        public SlotPositions()
        {
        }

        /// <summary>
        /// Every position gets the same slot; an empty Positions yields an empty list.
        /// </summary>
        public SlotPositions(int slot, Positions positions)
        {
            for (int p = 0; p < positions.Count; p++)
            {
                this.Add(new SlotPosition(slot, positions[p]));
            }
        }

        public NVPCollections ToNVPCollections()
        {
            NVPCollections results = new NVPCollections();
            foreach (SlotPosition slotPosition in this)
            {
                results.Add(slotPosition.ToNVPCollection());
            }
            return results;
        }

        public static SlotPositions FromNVPCollections(NVPCollections nvpCollections)
        {
            SlotPositions results = new SlotPositions();
            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                results.Add(SlotPosition.FromNVPCollection(nvpCollection));
            }
            return results;
        }
    }

    public class SlotPosition : Position
    {
        public SlotPosition()
        {
        }

        public SlotPosition(int slot, Position position) : base(position)
        {
            this.Slot = slot;
        }

        public SlotPosition(Position position) : base(position)
        {
        }

        public int Slot { get; set; }

        /// <summary>
        /// Drops the slot by copying through Position's copy constructor.
        /// </summary>
        public Position ToPosition()
        {
            Position position = new Position(this);
            return position;
        }

        public override NVPCollection ToNVPCollection()
        {
            NVPCollection results = base.ToNVPCollection();
            // Inserted at index 0 so Slot precedes the base Position pairs.
            results.Insert(0, new NVP("Slot", Slot.ToString()));
            return results;
        }

        public static SlotPosition FromNVPCollection(NVPCollection nvpCollection)
        {
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            Position position = Position.FromNVPCollection(nvpCollection);
            SlotPosition slotPosition = new SlotPosition(position);
            // Set separately because Position.FromNVPCollection returns a plain Position, and
            // wrapping it leaves Slot at 0.
            slotPosition.Slot = nvpDictionary["Slot"].Get<int>();
            return slotPosition;
        }
    }
}
