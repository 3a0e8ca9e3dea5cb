/*
 * Carries one row of an upcoming-earnings view for a symbol: the next earnings date, price, upside
 * and downside figures, valuation ratios, and the dates those figures come from. Through
 * CompareTo, instances sort by NextEarningsDate, earliest first.
 */
using MarketData.Utils;
using System;

namespace MarketData.MarketDataModel
{
    public class EarningsAnnouncementModel : IComparable
    {
        public EarningsAnnouncementModel()
        {

        }
        public EarningsAnnouncementModel(string symbol, DateTime nextEarningsDate)
        {
            Symbol = symbol;
            NextEarningsDate = nextEarningsDate;
        }
        /// <summary>
        /// Accepts only an object whose runtime type is exactly EarningsAnnouncementModel; any
        /// other type, subclasses included, throws. The result follows DateTime.CompareTo, so an
        /// earlier date sorts before a later one.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other.GetType() != typeof(EarningsAnnouncementModel)) throw new Exception("Expected typeof " + this.GetType().Name);
            EarningsAnnouncementModel earningsAnnouncementModel = (EarningsAnnouncementModel)other;
            return NextEarningsDate.CompareTo(earningsAnnouncementModel.NextEarningsDate);
        }

        public string Symbol { get; set; }
        public string CompanyName { get; set; }
        public DateTime NextEarningsDate { get; set; }
        public int DaysFromToday { get; set; }
        public double LastPrice { get; set; }
        public double Upside { get; set; }
        public double Downside { get; set; }
        public double UpsidePcnt { get; set; }
        public double DownsidePcnt { get; set; }
        public DateTime PricingDate { get; set; }
        public double PE { get; set; }
        public double PEG { get; set; }
        public double AnticipatedEarningsGrowth { get; set; }
        /// <summary>
        /// Shows the dashes constant when the growth is infinite or NaN; Double.NaN.Equals returns
        /// true for a NaN argument, unlike the == operator. All other values go through
        /// Utility.FormatPercent.
        /// </summary>
        public string AnticipatedEarningsGrowthStr
        {
            get
            {
                if (Double.IsInfinity(AnticipatedEarningsGrowth) ||
                    Double.NaN.Equals(AnticipatedEarningsGrowth))
                    return Constants.CONST_DASHES;
                else
                    return Utility.FormatPercent(AnticipatedEarningsGrowth);
            }
        }
        public string PEGValuation { get; set; }
        public DateTime FundamentalDate { get; set; }
        public DateTime PriceTargetDate { get; set; }
    }
}
