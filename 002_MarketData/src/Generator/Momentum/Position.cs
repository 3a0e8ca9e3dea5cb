/*
 * Represents one momentum holding: symbol, purchase date, cost and current value. The copy
 * constructor and the name/value round trip carry the same four fields.
 */
using System;
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    /// <summary>
    /// One holding of a momentum model: its cost (Exposure) and its current MarketValue.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(Position position)
        {
            // All four properties are a string, a DateTime or doubles, so the copy shares no
            // mutable state with the source.
            Symbol = position.Symbol;
            PurchaseDate = position.PurchaseDate;
            Exposure = position.Exposure;
            MarketValue = position.MarketValue;
        }

        public string Symbol { get; set; }
        public DateTime PurchaseDate { get; set; }
        public double Exposure { get; set; }
        public double MarketValue { get; set; }

        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            // Symbol must be non-null here, because ToString is called on it.
            nvpCollection.Add(new NVP("Symbol", Symbol.ToString()));
            // The date is written with DateTime.ToString and read back by Get<DateTime>, so both
            // sides need the same culture.
            nvpCollection.Add(new NVP("PurchaseDate", PurchaseDate.ToString()));
            nvpCollection.Add(new NVP("Exposure", Exposure.ToString()));
            nvpCollection.Add(new NVP("MarketValue", MarketValue.ToString()));
            return nvpCollection;
        }

        public static Position FromNVPCollection(NVPCollection nvpCollection)
        {
            Position position = new Position();
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            // All four keys are required; there is no check for missing ones.
            position.Symbol = nvpDictionary["Symbol"].Get<string>();
            position.PurchaseDate = nvpDictionary["PurchaseDate"].Get<DateTime>();
            position.Exposure = nvpDictionary["Exposure"].Get<double>();
            position.MarketValue = nvpDictionary["MarketValue"].Get<double>();
            return position;
        }
    }
}
