/*
 * Describes one PELVORO holding, exposed through IPosition. Eleven stored fields are set by
 * callers. Exposure, MarketValue, GainLoss and GainLossPcnt are computed on each read from shares
 * and prices. The copy constructor and the name/value round trip carry only the eleven stored
 * fields, so derived values always follow the current price. Display writes one CSV line at debug
 * level whose columns follow DisplayHeader.
 */
using MarketData.Generator.Interface;
using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.Generator.PELVOROMomentum
{
    /// <summary>
    /// One PELVORO holding. R is the price distance risked per share; an epoch SellDate means open,
    /// and an epoch LastStopAdjustment means the stop was never raised.
    /// </summary>
    public class PELVOROPosition : IPosition
    {
        public PELVOROPosition()
        {
        }

        /// <summary>
        /// Copying the eleven stored fields is enough, since the four derived values come from
        /// them.
        /// </summary>
        public PELVOROPosition(PELVOROPosition position)
        {
            Symbol = position.Symbol;
            PurchaseDate = position.PurchaseDate;
            SellDate = position.SellDate;
            Shares = position.Shares;
            PurchasePrice = position.PurchasePrice;
            CurrentPrice = position.CurrentPrice;
            InitialStopLimit = position.InitialStopLimit;
            TrailingStopLimit = position.TrailingStopLimit;
            PositionRiskPercentDecimal = position.PositionRiskPercentDecimal;
            R = position.R;
            LastStopAdjustment = position.LastStopAdjustment;
        }

        public string Symbol { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime SellDate { get; set; }
        /// <summary>
        /// Shares is a double, so fractional holdings are allowed; Display shows three decimals.
        /// </summary>
        public double Shares { get; set; }
        public double PurchasePrice { get; set; }
        public double CurrentPrice { get; set; }
        public double InitialStopLimit { get; set; }
        public double TrailingStopLimit { get; set; }
        /// <summary>
        /// PositionRiskPercentDecimal is a fraction.
        /// </summary>
        public double PositionRiskPercentDecimal { get; set; }
        public double R { get; set; }
        public DateTime LastStopAdjustment { get; set; }

        /// <summary>
        /// With 100 shares bought at 10 and now at 11: Exposure is 1000, MarketValue is 1100 and
        /// GainLoss is 100. The updates happen by changing CurrentPrice, with no stored totals to
        /// keep in step.
        /// </summary>
        public double Exposure { get { return PurchasePrice * Shares; } }
        public double MarketValue { get { return CurrentPrice * Shares; } }
        public double GainLoss { get { return MarketValue - Exposure; } }

        /// <summary>
        /// A fraction: bought at 10 and now at 11 gives 0.10.
        /// </summary>
        public double GainLossPcnt { get { return (CurrentPrice - PurchasePrice) / PurchasePrice; } }

        public static void DisplayHeader()
        {
            // There are twelve columns. PositionRiskPercentDecimal, R and LastStopAdjustment are
            // not printed.
            MDTrace.WriteLine(LogLevel.DEBUG, "Symbol,PurchaseDate,SellDate,Shares,PurchasePrice,CurrentPrice,Exposure,MarketValue,GainLoss,GainLossPcnt,InitialStopLimit,TrailingStopLimit");
        }

        public void Display()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",");
            sb.Append(Utility.DateTimeToStringMMHDDHYYYY(PurchaseDate)).Append(",");
            // An open position prints its epoch SellDate here.
            sb.Append(Utility.DateTimeToStringMMHDDHYYYY(SellDate)).Append(",");
            sb.Append(Utility.FormatNumber(Shares, 3)).Append(",");
            sb.Append(Utility.FormatCurrency(PurchasePrice)).Append(",");
            sb.Append(Utility.FormatCurrency(CurrentPrice)).Append(",");
            sb.Append(Utility.FormatCurrency(Exposure)).Append(",");
            sb.Append(Utility.FormatCurrency(MarketValue)).Append(",");
            sb.Append(Utility.FormatCurrency(GainLoss)).Append(",");
            sb.Append(Utility.FormatPercent(GainLossPcnt)).Append(",");
            sb.Append(Utility.FormatCurrency(InitialStopLimit)).Append(",");
            sb.Append(Utility.FormatCurrency(TrailingStopLimit));
            MDTrace.WriteLine(LogLevel.DEBUG, sb.ToString());
        }

        /// <summary>
        /// Derived values are left out and are recomputed after loading.
        /// </summary>
        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            nvpCollection.Add(new NVP("Symbol", Symbol.ToString()));
            nvpCollection.Add(new NVP("PurchaseDate", PurchaseDate.ToString()));
            // The epoch value of an open position is written as ordinary date text, so it must
            // read back to that same epoch for the position to stay open.
            nvpCollection.Add(new NVP("SellDate", SellDate.ToString()));
            nvpCollection.Add(new NVP("Shares", Shares.ToString()));
            nvpCollection.Add(new NVP("PurchasePrice", PurchasePrice.ToString()));
            nvpCollection.Add(new NVP("CurrentPrice", CurrentPrice.ToString()));
            nvpCollection.Add(new NVP("InitialStopLimit", InitialStopLimit.ToString()));
            nvpCollection.Add(new NVP("TrailingStopLimit", TrailingStopLimit.ToString()));
            nvpCollection.Add(new NVP("PositionRiskPercentDecimal", PositionRiskPercentDecimal.ToString()));
            nvpCollection.Add(new NVP("R", R.ToString()));
            nvpCollection.Add(new NVP("LastStopAdjustment", LastStopAdjustment.ToString()));
            return nvpCollection;
        }

        public static PELVOROPosition FromNVPCollection(NVPCollection nvpCollection)
        {
            PELVOROPosition position = new PELVOROPosition();
            NVPDictionary nvpDictionary = nvpCollection.ToDictionary();
            // All eleven keys are required; there is no check for missing ones.
            position.Symbol = nvpDictionary["Symbol"].Get<string>();
            position.PurchaseDate = nvpDictionary["PurchaseDate"].Get<DateTime>();
            position.SellDate = nvpDictionary["SellDate"].Get<DateTime>();
            position.Shares = nvpDictionary["Shares"].Get<double>();
            position.PurchasePrice = nvpDictionary["PurchasePrice"].Get<double>();
            position.CurrentPrice = nvpDictionary["CurrentPrice"].Get<double>();
            position.InitialStopLimit = nvpDictionary["InitialStopLimit"].Get<double>();
            position.TrailingStopLimit = nvpDictionary["TrailingStopLimit"].Get<double>();
            position.PositionRiskPercentDecimal = nvpDictionary["PositionRiskPercentDecimal"].Get<double>();
            position.R = nvpDictionary["R"].Get<double>();
            position.LastStopAdjustment = nvpDictionary["LastStopAdjustment"].Get<DateTime>();
            return position;
        }
    }
}
