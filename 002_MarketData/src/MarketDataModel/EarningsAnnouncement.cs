/*
 * One earnings announcement for a symbol: its date, period end, estimate, reported figure,
 * surprise in absolute and percent terms, and a time string.
 */
using MarketData.Utils;
using System;

namespace MarketData.MarketDataModel
{
    public class EarningsAnnouncement
    {
        public EarningsAnnouncement() { }
        public string Symbol { get; set; }
        public DateTime Date { get; set; }
        public DateTime PeriodEnding { get; set; }
        public double Estimate { get; set; }
        public double Reported { get; set; }
        public double Surprise { get; set; }
        public double SurprisePct { get; set; }
        public string Time { get; set; }

    }
}
