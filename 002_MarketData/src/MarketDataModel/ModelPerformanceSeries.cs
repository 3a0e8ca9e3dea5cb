/*
 * Holds a model's daily performance rows and chains them into a running gain/loss and a compounded
 * return. CalculatePerformance walks the list in its stored order and fills each row's derived
 * fields from its own inputs and from the row before it. The rows must therefore already be in
 * date order, with Exposure, MarketValue and GainLossDOD set first. ModelPerformanceItem also
 * renders a row as a quoted CSV line with a matching header.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class ModelPerformanceSeries : List<ModelPerformanceItem>
    {
        public ModelPerformanceSeries() { }
        public ModelPerformanceSeries( List<ModelPerformanceItem> modelPerformanceItemList)
        {
            foreach (ModelPerformanceItem modelPerformanceItem in modelPerformanceItemList)
                Add(modelPerformanceItem);
        }

        /// <summary>
        /// Overwrites CumulativeGainLoss, R, OnePlusR, CumProd and CumProdMinusOne on every item,
        /// so calling it again after editing inputs gives fresh results; an empty list does
        /// nothing. GainLoss and ClosedPositions are not read here.
        /// </summary>
        public void CalculatePerformance()
        {
            for (int i = 0; i < this.Count; i++)
            {
                ModelPerformanceItem current = this[i];
                ModelPerformanceItem previous = i == 0 ? null : this[i - 1];
                if( previous == null )
                {
                    // The first row has no predecessor, so its return is measured against its own
                    // exposure. For example, exposure 1000 and market value 1100 give R = 0.1,
                    // CumProd = 1.1 and CumProdMinusOne = 0.1.
                    current.CumulativeGainLoss = current.GainLossDOD;
                    if (0.0 == current.Exposure)
                        current.R = 0.0;
                    else
                        current.R = (current.MarketValue - current.Exposure) / current.Exposure;
                    current.OnePlusR = 1.0 + current.R;
                    current.CumProd = current.OnePlusR;
                    current.CumProdMinusOne = current.CumProd - 1.0;
                }
                else
                {
                    // Later rows use a day-over-day return, but only while exposure is exactly
                    // unchanged under double equality. Any change in exposure sets R to 0, so
                    // CumProd carries forward unchanged. Continuing the example, a next row with
                    // exposure 1000 and market value 1210 gives R = 110/1100 = 0.1 and CumProd =
                    // 1.1 × 1.1 = 1.21, so CumProdMinusOne = 0.21.
                    current.CumulativeGainLoss = current.GainLossDOD + previous.CumulativeGainLoss;
                    if (0.0 == current.Exposure)
                        current.R = 0.0;
                    else
                        current.R = previous.Exposure.Equals(current.Exposure) ? (current.MarketValue - previous.MarketValue) / previous.MarketValue : 0.0;
                    current.OnePlusR = 1.0 + current.R;
                    current.CumProd = current.OnePlusR * previous.CumProd;
                    current.CumProdMinusOne = current.CumProd - 1.0;
                }
            }
        }
    }

    public class ModelPerformanceItem
    {
        public DateTime Date { get; set; }
        public double Exposure { get; set; }
        public double MarketValue { get; set; }
        public double GainLossDOD { get; set; }
        public double GainLoss { get; set; }
        public double CumulativeGainLoss { get; set; }
        public double R { get; set; }
        public double OnePlusR { get; set; }
        public double CumProd { get; set; }
        public double CumProdMinusOne { get; set; }
        public bool ClosedPositions { get; set; }

        public ModelPerformanceItem() { }

        public static string Header()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Date,Exposure,MarketValue,GainLossDOD,GainLoss,CumulativeGainLoss,R,OnePlusR,CumProd,CumProdMinusOne,ClosedPositions");
            return sb.ToString();
        }

        /// <summary>
        /// Columns follow the order of Header. All eleven values pass through Utility.AddQuotes
        /// after formatting: R and CumProdMinusOne as percentages, and OnePlusR and CumProd as
        /// plain numbers.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Utility.AddQuotes(Utility.DateTimeToStringMMSDDSYYYY(this.Date))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(this.Exposure))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(this.MarketValue))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(this.GainLossDOD))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(this.GainLoss))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatCurrency(this.CumulativeGainLoss))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatPercent(this.R, 2))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatNumber(this.OnePlusR, 2, false))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatNumber(this.CumProd, 2, false))).Append(",");
            sb.Append(Utility.AddQuotes(Utility.FormatPercent(this.CumProdMinusOne, 3))).Append(",");
            sb.Append(Utility.AddQuotes(this.ClosedPositions.ToString()));
            return sb.ToString();
        }
    }
}
