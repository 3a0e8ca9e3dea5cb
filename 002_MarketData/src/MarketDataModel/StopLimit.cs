/*
 * Models stop limits per symbol (stop price, shares, type, an integer active flag and an effective
 * date) and converts them to and from name/value collections. StopLimits applies the single-item
 * conversions to every entry in turn, so a round trip keeps list order. ToNVPCollection and
 * FromNVPCollection must keep the same six key names.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class StopLimitConstants
    {
        public StopLimitConstants() { }

        /// <summary>
        /// Declared static readonly rather than const, so its value is read at run time instead of
        /// being copied into callers when they compile.
        /// </summary>
        public readonly static String STOP_QUOTE = "Stop Quote";
    }
    public class StopLimits : List<StopLimit>
    {
        public StopLimits() { }
        /// <summary>
        /// Adds the given list's items in order; a null list throws.
        /// </summary>
        public StopLimits(List<StopLimit> stopLimits)
        {
            foreach (StopLimit stopLimit in stopLimits)
                this.Add(stopLimit);
        }

        /// <summary>
        /// Produces one collection per stop limit, in list order; an empty list gives an empty
        /// result.
        /// </summary>
        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();
            foreach( StopLimit stopLimit in this )
            {
                nvpCollections.Add(stopLimit.ToNVPCollection());
            }
            return nvpCollections;
        }

        /// <summary>
        /// Each collection is parsed in turn, so one bad collection throws and no list is returned.
        /// </summary>
        public static StopLimits FromNVPCollections(NVPCollections nvpCollections)
        {
            StopLimits stopLimits = new StopLimits();
            foreach( NVPCollection nvpCollection in nvpCollections )
            {
                stopLimits.Add(StopLimit.FromNVPCollection(nvpCollection));
            }
            return stopLimits;
        }

        /// <summary>
        /// Parses one collection and then appends it, so a parse failure propagates and nothing is
        /// added.
        /// </summary>
        public void AddFromNVPCollection( NVPCollection nvpCollection )
        {
            this.Add(StopLimit.FromNVPCollection(nvpCollection));
        }

        /// <summary>
        /// An overload that appends every item of another StopLimits; the single-item Add from
        /// List&lt;StopLimit&gt; is still available.
        /// </summary>
        public new void Add(StopLimits stopLimits)
        {
            foreach (StopLimit stopLimit in stopLimits)
                base.Add(stopLimit);
        }
    }

    public class StopLimit
    {
        public string Symbol { get; set; }
        public double StopPrice { get; set; }
        public double Shares { get; set; }
        public string StopType { get; set; }
        public int Active { get; set; }
        public DateTime EffectiveDate { get; set; }

        public StopLimit() { }
        /// <summary>
        /// EffectiveDate is not a parameter and stays DateTime.MinValue. Shares arrive as an int
        /// and are stored in the double Shares property.
        /// </summary>
        public StopLimit(string symbol, double stopPrice, int shares, string stopType, int active )
        {
            this.Symbol = symbol;
            this.StopPrice = stopPrice;
            this.Shares = shares;
            this.StopType = stopType;
            this.Active = active;
        }

        /// <summary>
        /// Builds one unquoted comma-separated line, with the price formatted as currency and the
        /// date written in short form without its time.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(this.Symbol).Append(",");
            sb.Append(Utility.FormatCurrency(this.StopPrice)).Append(",");
            sb.Append(Utility.FormatNumber(this.Shares, 3, false)).Append(",");
            sb.Append(this.StopType).Append(",");
            sb.Append(this.Active.ToString() ).Append(",");
            sb.Append(this.EffectiveDate.ToShortDateString());
            return sb.ToString();
        }

        /// <summary>
        /// Writes each value with its default ToString, which follows the current culture, and the
        /// date as a short date string, so any time of day on EffectiveDate is lost on a round
        /// trip. Symbol and StopType must be set, because ToString is called on them.
        /// </summary>
        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            nvpCollection.Add(new NVP("Symbol", this.Symbol.ToString()));
            nvpCollection.Add(new NVP("StopPrice", this.StopPrice.ToString()));
            nvpCollection.Add(new NVP("Shares", this.Shares.ToString()));
            nvpCollection.Add(new NVP("StopType", this.StopType.ToString()));
            nvpCollection.Add(new NVP("Active", this.Active.ToString()));
            nvpCollection.Add(new NVP("EffectiveDate", this.EffectiveDate.ToShortDateString()));
            return nvpCollection;
        }

        /// <summary>
        /// The keys must match the names written by ToNVPCollection, and a missing key throws.
        /// Active is read back along with the other fields.
        /// </summary>
        public static StopLimit FromNVPCollection(NVPCollection nvpCollection)
        {
            StopLimit stopLimit = new StopLimit();
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            stopLimit.Symbol = nvpDictionary["Symbol"].Get<String>();
            stopLimit.StopPrice = nvpDictionary["StopPrice"].Get<double>();
            stopLimit.Shares = nvpDictionary["Shares"].Get<double>();
            stopLimit.StopType = nvpDictionary["StopType"].Get<String>();
            stopLimit.Active = nvpDictionary["Active"].Get<int>();
            stopLimit.EffectiveDate = nvpDictionary["EffectiveDate"].Get<DateTime>();
            return stopLimit;
        }
    }
}
