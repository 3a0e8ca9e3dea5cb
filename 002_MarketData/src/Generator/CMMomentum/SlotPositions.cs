/*
 * Tags momentum positions with an integer slot and converts them to and from name-value pair
 * collections. SlotPositions is a list whose constructor wraps every position of a Positions list
 * with one slot number. Its ToNVPCollections and FromNVPCollections map each element through
 * SlotPosition's per-item methods and keep the list order. SlotPosition extends Position with
 * Slot, which is written as the first pair ahead of the base pairs and read back by name.
 */
using System.Collections.Generic;
using MarketData.Utils;
using MarketData.Generator;
using MarketData.MarketDataModel;
using Position = MarketData.Generator.Momentum.Position;
using Positions = MarketData.Generator.Momentum.Positions;


namespace MarketData.Generator.CMMomentum
{
  public class SlotPositions : List<SlotPosition>
  {
    public SlotPositions() { }

    /// <summary>
    /// Every position in the list receives the same slot.
    /// </summary>
    public SlotPositions(int slot, Positions positions)
    {
      for (int i = 0; i < positions.Count; i++)
      {
        this.Add(new SlotPosition(slot, positions[i]));
      }
    }

    /// <summary>
    /// ToNVPCollections:
    /// </summary>
    /// <returns></returns>
    public NVPCollections ToNVPCollections()
    {
      NVPCollections nvpCollections = new NVPCollections();

      foreach (SlotPosition slotPosition in this)
      {
        nvpCollections.Add(slotPosition.ToNVPCollection());
      }

      return nvpCollections;
    }

    /// <summary>
    /// FromNVPCollections:
    /// </summary>
    /// <param name="nvpCollections"></param>
    /// <returns></returns>
    public static SlotPositions FromNVPCollections(NVPCollections nvpCollections)
    {
      SlotPositions slotPositions = new SlotPositions();

      foreach (NVPCollection nvpCollection in nvpCollections)
      {
        slotPositions.Add(SlotPosition.FromNVPCollection(nvpCollection));
      }

      return slotPositions;
    }
  }

  public class SlotPosition : Position
  {
    public SlotPosition() { }

    public SlotPosition(int slot, Position position) : base(position) { this.Slot = slot; }

    /// <summary>
    /// Slot stays 0 until it is set.
    /// </summary>
    public SlotPosition(Position position) : base(position) { }

    /// <summary>
    /// ToPosition:
    /// </summary>
    /// <returns></returns>
    public Position ToPosition()
    {
      Position position = new Position(this);

      return position;
    }

    /// <summary>
    /// Slot:
    /// </summary>
    public int Slot { get; set; }

    /// <summary>
    /// ToNVPCollection:
    /// </summary>
    /// <returns></returns>
    public override NVPCollection ToNVPCollection()
    {
      NVPCollection nvpCollection = base.ToNVPCollection();

      // Inserting at index 0 puts Slot first and leaves the base fields in their own order after
      // it.
      nvpCollection.Insert(0, new NVP("Slot", this.Slot.ToString()));

      return nvpCollection;
    }

    /// <summary>
    /// FromNVPCollection:
    /// </summary>
    /// <param name="nvpCollection"></param>
    /// <returns></returns>
    public static SlotPosition FromNVPCollection(NVPCollection nvpCollection)
    {
      NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
      // The base parser receives the whole collection, including the Slot pair.
      Position position = Position.FromNVPCollection(nvpCollection);
      SlotPosition slotPosition = new SlotPosition(position);

      // Slot is read by name, so its place in the collection doesn't matter when reading.
      slotPosition.Slot = nvpDictionary["Slot"].Get<int>();

      return slotPosition;
    }
  }
}
