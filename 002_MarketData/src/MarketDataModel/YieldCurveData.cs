/*
 * One day's curve as a plain record. Each tenor starts as NaN, so a maturity not quoted that day
 * stays NaN instead of reading as a zero yield. Date starts at DateTime.MinValue unless it is set.
 */
using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Treasury yields (in percent) of one date, from 1 month to 30 years (yieldcurve table).
    /// </summary>
    public class YieldCurveData
    {
        public YieldCurveData() { }
        public DateTime Date { get; set; }
        public double Mo1 { get; set; } = double.NaN;
        public double Mo3 { get; set; } = double.NaN;
        public double Mo6 { get; set; } = double.NaN;
        public double Yr1 { get; set; } = double.NaN;
        public double Yr2 { get; set; } = double.NaN;
        public double Yr3 { get; set; } = double.NaN;
        public double Yr5 { get; set; } = double.NaN;
        public double Yr7 { get; set; } = double.NaN;
        public double Yr10 { get; set; } = double.NaN;
        public double Yr20 { get; set; } = double.NaN;
        public double Yr30 { get; set; } = double.NaN;
    }
}
