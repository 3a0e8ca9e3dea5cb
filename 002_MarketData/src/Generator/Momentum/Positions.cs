/*
 * A list of momentum positions that converts to and from name/value collections while keeping list
 * order, and that can print itself to the debug trace as CSV.
 */
using System;
using System.Collections.Generic;
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    /// <summary>
    /// A list of positions that converts to and from name/value collections, one per position.
    /// </summary>
    public class Positions : List<Position>
    {
        public Positions()
        {
        }

        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach (Position position in this)
                nvpCollections.Add(position.ToNVPCollection());
            return nvpCollections;
        }

        /// <summary>
        /// This builds a new list, whereas AddFromNVPCollection appends to an existing one.
        /// </summary>
        public static Positions FromNVPCollections(NVPCollections nvpCollections)
        {
            Positions positions = new Positions();
            foreach (NVPCollection nvpCollection in nvpCollections)
                positions.Add(Position.FromNVPCollection(nvpCollection));
            return positions;
        }

        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            // The appended position goes to the end, so the load order sets the list order.
            Add(Position.FromNVPCollection(nvpCollection));
        }

        public void Display()
        {
            // The header and every row go out at DEBUG level, and the four columns line up with
            // the format string below.
            MDTrace.WriteLine(LogLevel.DEBUG, "Symbol,PurchaseDate,Exposure,MarketValue");
            foreach (Position position in this)
                MDTrace.WriteLine(LogLevel.DEBUG, String.Format("{0},{1},{2},{3}", position.Symbol, Utility.DateTimeToStringMMHDDHYYYY(position.PurchaseDate), Utility.FormatCurrency(position.Exposure), Utility.FormatCurrency(position.MarketValue)));
        }
    }
}
