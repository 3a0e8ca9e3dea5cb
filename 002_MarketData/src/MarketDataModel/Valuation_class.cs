/*
 * Carries the valuation figures for one symbol, mostly plain doubles, plus four comparers that
 * each rank valuations by a single figure. Only LatestROICDate, PExPBVPS and PCF compute anything.
 * They read the stored ROICDates, PE, PBVPS, LatestPrice, OperatingCashflow and SharesOutstanding.
 * Each comparer places NaN before every number and treats two NaNs as equal, so List.Sort gets a
 * consistent order when figures are missing. ValuationsByAcquirersMultiple alone sorts the numbers
 * in descending order.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class Valuation
    {
        public string Symbol { get; set; }
        public string Company { get; set; }
        public double Beta90 { get; set; }
        public double Beta720 { get; set; }
        public DateTime NextEarningsDate { get; set; }
        public double LongTermDebt { get; set; }
        public double Revenue { get; set; }
        public string DebtLoad { get; set; }
        public double AverageROIC { get; set; }
        public double LatestROIC { get; set; }
        public double LatestROC { get; set; }
        public double ROICSlope { get; set; }
        public string ROICDates { get; set; }
        /// <summary>
        /// A null ROICDates gives DateTime.MinValue. Otherwise the text that Utility.BetweenString
        /// extracts, with - as the start marker, is parsed by DateTime.Parse, which throws
        /// FormatException when that text is not a date.
        /// </summary>
        public DateTime LatestROICDate
        {
            get
            {
                return ROICDates == null ? DateTime.MinValue : DateTime.Parse(Utility.BetweenString(ROICDates, "-", null));
            }
        }
        public string BVPSDates { get; set; }
        public double AverageEquityGrowth { get; set; }
        public double AverageEquityGrowth2Y { get; set; }
        public double AverageEquityGrowth4Y { get; set; }
        public string EPSDates { get; set; }
        public double AverageEPSGrowth { get; set; }
        public double AverageEPSGrowth2Y { get; set; }
        public double AverageEPSGrowth4Y { get; set; }
        public string RevenueDates { get; set; }
        public double AverageBVPSGrowth { get; set; }
        public double AverageRevenueGrowth { get; set; }
        public double AverageRevenueGrowth2Y { get; set; }
        public double AverageRevenueGrowth4Y { get; set; }
        public double AverageFreeCashflowGrowth { get; set; }
        public double AverageOperatingCashflow { get; set; }
        public double AverageWorkingCapital { get; set; }
        public double BVPS { get; set; }
        public double PBVPS { get; set; }
        public double EPS { get; set; }
        public double PE { get; set; }
        /// <summary>
        /// NaN when either factor is negative; zero passes through, so PE 15 and PBVPS 1.5 give
        /// 22.5, and PE 0 gives 0.
        /// </summary>
        public double PExPBVPS
        {
            get
            {
                if (PE < 0 || PBVPS < 0)
                    return double.NaN;

                return PE * PBVPS;
            }
        }
        /// <summary>
        /// Divides price by operating cash flow per share, using LatestPrice when no price is
        /// passed. A zero price returns 0 before the other checks; a zero or NaN cash flow or share
        /// count returns NaN. A price of 50, cash flow of 1,000,000 and 200,000 shares give 50 / 5
        /// = 10.
        /// </summary>
        public double PCF(double price = double.NaN)
        {
            if (double.IsNaN(price))
                price = LatestPrice;

            if (price == 0)
                return 0;

            if (SharesOutstanding == 0 || double.IsNaN(OperatingCashflow) || OperatingCashflow == 0 || double.IsNaN(SharesOutstanding))
                return double.NaN;

            return price / (OperatingCashflow / SharesOutstanding);
        }
        public double PEG { get; set; }
        public double ImpliedEarningsGrowth { get; set; }
        public double LowPE { get; set; }
        public double TrailingPE { get; set; }
        public double AverageLowTrailing { get; set; }
        public double CurrentStockEstimatePrice { get; set; }
        public double PriceEstimate10Y { get; set; }
        public double TodaysPriceForRequiredReturn { get; set; }
        public double MOS { get; set; }
        public double MOS80 { get; set; }
        public double IntrinsicValue { get; set; }
        public double FundamentalValue { get; set; }
        public double NetCurrentAssetValuePerShare { get; set; }
        public double RGV { get; set; }
        public double LatestPrice { get; set; }
        public double UpsidePcnt { get; set; }
        public double DownsidePcnt { get; set; }
        public double MeanTargetPrice { get; set; }
        public double LowTargetPrice { get; set; }
        public double HighTargetPrice { get; set; }
        public double MarketCap { get; set; }
        public double EarningsYield { get; set; }
        public double EBIT { get; set; }
        public double DebtToEquity { get; set; }
        public double EnterpriseValue { get; set; }
        public double TLBRankROIC { get; set; }
        public double TLBRankROC { get; set; }
        public double AMRank { get; set; }
        public double OperatingEarnings { get; set; }
        public double AcquirersMultiple { get; set; }
        public bool Bargain { get; set; }
        public bool Bargain80 { get; set; }
        public bool SEC13 { get; set; }
        public DateTime SEC13FilingDate { get; set; }
        public string Sector { get; set; }
        public string Industry { get; set; }
        public ReturnItems BVPSItems { get; set; }
        public double DividendYield { get; set; }
        public double OperatingCashflow { get; set; }
        public double SharesOutstanding { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// Ascending LatestROIC with NaN ahead of every number; a null Valuation throws
    /// NullReferenceException.
    /// </summary>
    public class ValuationsByROIC : IComparer<Valuation>
    {
        public int Compare(Valuation v1, Valuation v2)
        {
            if (double.IsNaN(v1.LatestROIC) && double.IsNaN(v2.LatestROIC))
                return 0;

            if (double.IsNaN(v1.LatestROIC))
                return -1;

            if (double.IsNaN(v2.LatestROIC))
                return 1;

            return v1.LatestROIC.CompareTo(v2.LatestROIC);
        }
    }

    /// <summary>
    /// Sorts NaN LatestROC values first, ascending after that.
    /// </summary>
    public class ValuationsByROC : IComparer<Valuation>
    {
        public int Compare(Valuation v1, Valuation v2)
        {
            if (double.IsNaN(v1.LatestROC) && double.IsNaN(v2.LatestROC)) return 0;
            if (double.IsNaN(v1.LatestROC)) return -1;
            if (double.IsNaN(v2.LatestROC)) return 1;
            return v1.LatestROC.CompareTo(v2.LatestROC);
        }
    }

    /// <summary>
    /// Sorts NaN EarningsYield values first, ascending after that.
    /// </summary>
    public class ValuationsByEarningsYield : IComparer<Valuation>
    {
        public int Compare(Valuation v1, Valuation v2)
        {
            if (double.IsNaN(v1.EarningsYield) && double.IsNaN(v2.EarningsYield)) return 0;
            if (double.IsNaN(v1.EarningsYield)) return -1;
            if (double.IsNaN(v2.EarningsYield)) return 1;
            return v1.EarningsYield.CompareTo(v2.EarningsYield);
        }
    }

    /// <summary>
    /// Sorts NaN AcquirersMultiple values first, descending after that, as AcquirersMultipleItemSorter does.
    /// </summary>
    public class ValuationsByAcquirersMultiple : IComparer<Valuation>
    {
        public int Compare(Valuation v1, Valuation v2)
        {
            if (double.IsNaN(v1.AcquirersMultiple) && double.IsNaN(v2.AcquirersMultiple)) return 0;
            if (double.IsNaN(v1.AcquirersMultiple)) return -1;
            if (double.IsNaN(v2.AcquirersMultiple)) return 1;
            // Swapping the operands gives descending order, so 12 sorts before 8.
            return v2.AcquirersMultiple.CompareTo(v1.AcquirersMultiple);
        }
    }
}
