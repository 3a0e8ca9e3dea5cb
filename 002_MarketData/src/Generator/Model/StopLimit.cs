/*
 * Holds stop-limit records, each with a symbol, an analysis date, the previous and new stop, the
 * day's low and close, and a trend slope. It converts them to and from name/value pair
 * collections, and also writes a CSV header and line. StopLimits is a list of these records; its
 * conversions call the per-item methods in list order, using the same key names in both
 * directions.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;

using System.Text;

namespace MarketData.Generator.Model
{
    public class StopLimits : List<StopLimit>
    {
        public StopLimits()
        { }

        /// <summary>
        /// Adds the same StopLimit references to this list, so the items are shared with the source
        /// list, not cloned.
        /// </summary>
        public StopLimits(List<StopLimit> stopLimits)
        {
            foreach(StopLimit sl in stopLimits)
                Add(sl);
        }
        public NVPCollections ToNVPCollections()
        {
            NVPCollections nvpCollections = new NVPCollections();

            foreach (StopLimit sl in this)
            {
                nvpCollections.Add(sl.ToNVPCollection());
            }
            return nvpCollections;

        }

        public static StopLimits FromNVPCollections(NVPCollections nvpCollections)
        {
            StopLimits result = new StopLimits();

            foreach (NVPCollection nvpCollection in nvpCollections)
            {
                result.Add(StopLimit.FromNVPCollection(nvpCollection));
            }

            return result;
        }

        public void AddFromNVPCollection(NVPCollection nvpCollection)
        {
            Add(StopLimit.FromNVPCollection(nvpCollection));

        }
    }
    public class StopLimit
    {
        public StopLimit()
        { }
        /// <summary>
        /// Copy constructor that copies every property, including StopLimitId.
        /// </summary>
        public StopLimit(StopLimit stopLimit)
        {
            Symbol = stopLimit.Symbol;
            AnalysisDate = stopLimit.AnalysisDate;
            PreviousStop = stopLimit.PreviousStop;
            NewStop = stopLimit.NewStop;
            CurrentPriceLow = stopLimit.CurrentPriceLow;
            CurrentPriceClose = stopLimit.CurrentPriceClose;
            PriceTrendIndicatorSlope = stopLimit.PriceTrendIndicatorSlope;
            StopLimitId = stopLimit.StopLimitId;
        }

        /// <summary>
        /// StopLimitId is left null here, and ToString and ToNVPCollection write a null id as an
        /// empty string.
        /// </summary>
        public StopLimit(string symbol, DateTime analysisDate,
            double previousStop, double newStop,
            double currentPriceLow, double currentPriceClose, double priceTrendIndicatorSlope)
        {
            Symbol = symbol;
            AnalysisDate = analysisDate;
            PreviousStop = previousStop;
            NewStop = newStop;
            CurrentPriceLow = currentPriceLow;
            CurrentPriceClose = currentPriceClose;
            PriceTrendIndicatorSlope = priceTrendIndicatorSlope;
        }

        public string Symbol { get; set; }
        public DateTime AnalysisDate { get; set; }
        public double PreviousStop { get; set; }
        public double NewStop { get; set; }
        public double CurrentPriceLow { get; set; }
        public double CurrentPriceClose { get; set; }
        public double PriceTrendIndicatorSlope { get; set; }
        public string StopLimitId { get; set; }

        /// <summary>
        /// The column order matches the values written by ToString, with the id first.
        /// </summary>
        public static string Header()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Id,Symbol,AnalysisDate,PreviousStop,NewStop,CurrentPriceLow,CurrentPriceClose,PriceTrendIndicatorSlope");
            return sb.ToString();

        }


        /// <summary>
        /// Builds one CSV line. Money fields go through Utility.FormatCurrency, and the slope goes
        /// through Utility.FormatNumber with 4 and false as its other arguments.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(((StopLimitId == null) ? "" : StopLimitId)).Append(",");
            sb.Append(this.Symbol).Append(",");
            sb.Append(this.AnalysisDate.ToShortDateString()).Append(",");
            sb.Append(Utility.FormatCurrency(this.PreviousStop)).Append(",");
            sb.Append(Utility.FormatCurrency(this.NewStop)).Append(",");
            sb.Append(Utility.FormatCurrency(this.CurrentPriceLow)).Append(",");
            sb.Append(Utility.FormatCurrency(this.CurrentPriceClose)).Append(",");
            sb.Append(Utility.FormatNumber(this.PriceTrendIndicatorSlope, 4, false));
            return sb.ToString();
        }

        /// <summary>
        /// Symbol must be set, since Symbol.ToString() is called on it. Numbers and the date use
        /// their default ToString, and a null StopLimitId is stored as an empty string. The method
        /// is virtual, so a derived type can change the pairs it writes.
        /// </summary>
        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection collection = new NVPCollection();
            collection.Add( new NVP("Symbol", Symbol.ToString()));
            collection.Add(new NVP("AnalysisDate", AnalysisDate.ToString()));
            collection.Add( new NVP("PreviousStop", PreviousStop.ToString()));
            collection.Add( new NVP("NewStop", NewStop.ToString()));
            collection.Add( new NVP("CurrentPriceLow", CurrentPriceLow.ToString()));
            collection.Add( new NVP("CurrentPriceClose", CurrentPriceClose.ToString()));
            collection.Add( new NVP("PriceTrendIndicatorSlope", PriceTrendIndicatorSlope.ToString()));
            collection.Add(new NVP("StopLimitId", ((StopLimitId == null) ? "": StopLimitId)));
            return collection;

        }

        /// <summary>
        /// Reads each value by key from the collection's dictionary form. StopLimitId is the only
        /// optional key and stays null when it is absent.
        /// </summary>
        public static StopLimit FromNVPCollection(NVPCollection nvpCollection)
        {
            StopLimit stopLimit = new StopLimit();
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            stopLimit.Symbol = nvpDictionary["Symbol"].Get<string>();
            stopLimit.AnalysisDate = nvpDictionary["AnalysisDate"].Get<DateTime>();
            stopLimit.PreviousStop = nvpDictionary["PreviousStop"].Get<double>();
            stopLimit.NewStop = nvpDictionary["NewStop"].Get<double>();
            stopLimit.CurrentPriceLow = nvpDictionary["CurrentPriceLow"].Get<double>();
            stopLimit.CurrentPriceClose = nvpDictionary["CurrentPriceClose"].Get<double>();
            stopLimit.PriceTrendIndicatorSlope = nvpDictionary["PriceTrendIndicatorSlope"].Get<double>();
            if(nvpDictionary.ContainsKey("StopLimitId"))
                stopLimit.StopLimitId = nvpDictionary["StopLimitId"].Get<string>();


            return stopLimit;
        }

    }
}
