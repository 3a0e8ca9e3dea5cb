/*
 * Carries extra valuation metrics that DCFValuation writes into its CSV row. The constructor sets
 * every double to NaN and DebtLoad to false. As a result, an unset metric prints as NaN and an
 * unset debt check prints as FAIL instead of passing by default.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class Enhancements
    {
         public Enhancements()
        {
            DebtLoad = false;
            ROIC = Double.NaN;
            ROICGrowth = Double.NaN;
            EPSGrowth = Double.NaN;
            RevenueGrowth = Double.NaN;
            BVPS = Double.NaN;
            PBVPS = Double.NaN;
            EPS = Double.NaN;
            PE = Double.NaN;
            PEG = Double.NaN;
            MOS = Double.NaN;
            MOS80 = Double.NaN;
            IntrinsicValue = Double.NaN;
            RGVIntrinsic = Double.NaN;
            IntrinsicValueRevised = Double.NaN;
            RGVIntrinsicRevised = Double.NaN;
    }
    /// <summary>
    /// DCFValuation writes true as PASS and false as FAIL.
    /// </summary>
    public bool DebtLoad { get; set; }
        public Double ROIC { get; set; }
        public Double ROICGrowth { get; set; }
        public Double EPSGrowth { get; set; }
        public Double RevenueGrowth { get; set; }
        public Double BVPS { get; set; }
        public Double PBVPS { get; set; }
        public Double EPS { get; set; }
        public Double PE { get; set; }
        public Double PEG { get; set; }
        public Double MOS { get; set; }
        public Double MOS80 { get; set; }
        public Double IntrinsicValue { get; set; }
        public Double IntrinsicValueRevised { get; set; }
        public Double RGVIntrinsic { get; set; }
        public Double RGVIntrinsicRevised { get; set; }


    }
}
