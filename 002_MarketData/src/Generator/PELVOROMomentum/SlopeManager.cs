/*
 * Describes how the Bollinger band width K minus L is trending over five trailing windows: 90, 60,
 * 30, 10 and 5 days. For each window it fits a least-squares line to the log widths, all computed
 * once in the constructor for the analysis date. Each slope is coded as "+", "-" or "0" and joined
 * into a five-character string ordered from 90 down to 5. Callers either read that string, match
 * it against a pattern where "?" is a wildcard, or find which window a given symbol appears in.
 */
using MarketData.MarketDataModel;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MarketData.Generator.PELVOROMomentum
{
    public class SlopeManager
    {
        /// <summary>
        /// These five slopes are the only analysis state. They are fixed at construction and never
        /// recomputed.
        /// </summary>
        private double bandSlopeSpreadKL5;
        private double bandSlopeSpreadKL10;
        private double bandSlopeSpreadKL30;
        private double bandSlopeSpreadKL60;
        private double bandSlopeSpreadKL90;
        /// <summary>
        /// Verbose only controls whether Display writes trace output. It defaults to true.
        /// </summary>
        public bool Verbose { get; set; } = true;

        public SlopeManager(BollingerBandElementsByDate bollingerBandElementsByDate, DateTime analysisDate)
        {
            // All five windows are evaluated eagerly, so each one's data lookup happens on
            // construction.
            bandSlopeSpreadKL5 = GetKLBandSpreadSlope(bollingerBandElementsByDate, analysisDate, 5);
            bandSlopeSpreadKL10 = GetKLBandSpreadSlope(bollingerBandElementsByDate, analysisDate, 10);
            bandSlopeSpreadKL30 = GetKLBandSpreadSlope(bollingerBandElementsByDate, analysisDate, 30);
            bandSlopeSpreadKL60 = GetKLBandSpreadSlope(bollingerBandElementsByDate, analysisDate, 60);
            bandSlopeSpreadKL90 = GetKLBandSpreadSlope(bollingerBandElementsByDate, analysisDate, 90);
        }

        /// <summary>
        /// The pattern must be exactly five characters in 90-60-30-10-5 order. For example, "+?-??"
        /// matches "+0-+-" because only positions 0 and 2 are compared.
        /// </summary>
        public bool IsMatchKLSpread(string bandStringKLSpread)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetValue(bandSlopeSpreadKL90)).Append(GetValue(bandSlopeSpreadKL60)).Append(GetValue(bandSlopeSpreadKL30)).Append(GetValue(bandSlopeSpreadKL10)).Append(GetValue(bandSlopeSpreadKL5));
            return AreEqual(bandStringKLSpread, sb.ToString());
        }

        public string GetKLSpread()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetValue(bandSlopeSpreadKL90)).Append(GetValue(bandSlopeSpreadKL60)).Append(GetValue(bandSlopeSpreadKL30)).Append(GetValue(bandSlopeSpreadKL10)).Append(GetValue(bandSlopeSpreadKL5));
            return sb.ToString();
        }

        /// <summary>
        /// The scan runs right to left, so the shortest window containing the symbol wins. With
        /// "++-0-", the character "-" returns 5 and "+" returns 60. When the character is absent,
        /// the result is 10.
        /// </summary>
        public int FindFirstMatchRtoL(string bandString, char match)
        {
            for (int i = bandString.Length - 1; i >= 0; --i)
            {
                if (bandString[i].Equals(match))
                {
                    switch (i)
                    {
                        case 0: return 90;
                        case 1: return 60;
                        case 2: return 30;
                        case 3: return 10;
                        case 4: return 5;
                        // The default case is reached only by a match at index 5 or beyond, which
                        // a string longer than five characters would allow.
                        default: return 10;
                    }
                }
            }
            return 10;
        }

        ///<summary>Compare strings, ? always matches</summary>
        private bool AreEqual(string str1, string str2)
        {
            // Strings of different lengths never match. Only a "?" in the first argument acts as a
            // wildcard; a "?" in the second must match exactly.
            if (!(str1.Length == str2.Length))
                return false;

            for(int i = 0; i < str1.Length; ++i)
            {
                char c1 = str1[i];
                char c2 = str2[i];
                if (c1.Equals('?'))
                    continue;
                else if (!c1.Equals(c2))
                    return false;
            }
                
            return true;
        }


        private string GetValue(double value)
        {
            // Slopes within 0.0001 of zero count as flat. For example, 0.00005 is coded "0" and
            // -0.0002 is coded "-".
            if (Math.Abs(value) < .0001)
                value = 0;

            if (value == 0)
                return "0";
            else if (value > 0)
                return "+";
            else
                return "-";
        }

        /// <summary>
        /// Dates come from GenerateHistoricalDates(fromDate, dayCount). Dates missing from the
        /// dictionary are skipped, so gaps shorten the regression input instead of failing. The
        /// returned slope is per point on a log scale.
        /// </summary>
        private double GetKLBandSpreadSlope(BollingerBandElementsByDate bollingerBandElementsByDate, DateTime fromDate, int dayCount)
        {
            List<BollingerBandElement> bbelements = new List<BollingerBandElement>();
            DateGenerator dg = new DateGenerator();
            List<DateTime> pdates = dg.GenerateHistoricalDates(fromDate, dayCount);
            foreach (DateTime pdate in pdates)
            {
                if (!bollingerBandElementsByDate.ContainsKey(pdate))
                    continue;
                bbelements.Add(bollingerBandElementsByDate[pdate]);
            }
            List<double> values = new List<double>();
            foreach (BollingerBandElement bbelement in bbelements)
            {
                values.Add(bbelement.K-bbelement.L);
            }
            double[] doubles = values.ToArray();
            // The widths are reversed before fitting, so the regression index runs opposite to the
            // order of pdates.
            doubles = Numerics.Reverse(ref doubles);
            double[] logDoubles = new double[doubles.Length];
            for (int k = 0; k < doubles.Length; ++k)
            {
                // A width of zero gives negative infinity from Math.Log, and a negative width
                // gives NaN. Either value reaches the fit.
                logDoubles[k] = Math.Log(doubles[k]);
            }
            LeastSquaresResultWithR2 result = LeastSquaresHelper.CalculateLeastSquaresWithR2(logDoubles);
            return result.Slope;
        }

        /// <summary>
        /// Uses the same date selection, reversal, log and fit as GetKLBandSpreadSlope, applied to
        /// K alone.
        /// </summary>
        private double GetKBandSlope(BollingerBandElementsByDate bollingerBandElementsByDate, DateTime fromDate, int dayCount)
        {
            List<BollingerBandElement> bbelements = new List<BollingerBandElement>();
            DateGenerator dg = new DateGenerator();
            List<DateTime> pdates = dg.GenerateHistoricalDates(fromDate, dayCount);
            foreach (DateTime pdate in pdates)
            {
                if (!bollingerBandElementsByDate.ContainsKey(pdate))
                    continue;
                bbelements.Add(bollingerBandElementsByDate[pdate]);
            }
            List<double> values = new List<double>();
            foreach (BollingerBandElement bbelement in bbelements)
            {
                values.Add(bbelement.K);
            }
            double[] doubles = values.ToArray();
            doubles = Numerics.Reverse(ref doubles);
            double[] logDoubles = new double[doubles.Length];
            for (int k = 0; k < doubles.Length; ++k)
            {
                logDoubles[k] = Math.Log(doubles[k]);
            }
            LeastSquaresResultWithR2 result = LeastSquaresHelper.CalculateLeastSquaresWithR2(logDoubles);
            return result.Slope;
        }

        /// <summary>
        /// Uses the same procedure again, applied to L alone.
        /// </summary>
        private double GetLBandSlope(BollingerBandElementsByDate bollingerBandElementsByDate, DateTime fromDate, int dayCount)
        {
            List<BollingerBandElement> bbelements = new List<BollingerBandElement>();
            DateGenerator dg = new DateGenerator();
            List<DateTime> pdates = dg.GenerateHistoricalDates(fromDate, dayCount);
            foreach (DateTime pdate in pdates)
            {
                if (!bollingerBandElementsByDate.ContainsKey(pdate))
                    continue;
                bbelements.Add(bollingerBandElementsByDate[pdate]);
            }
            List<double> values = new List<double>();
            foreach (BollingerBandElement bbelement in bbelements)
            {
                values.Add(bbelement.L);
            }
            double[] doubles = values.ToArray();
            doubles = Numerics.Reverse(ref doubles);
            double[] logDoubles = new double[doubles.Length];
            for (int k = 0; k < doubles.Length; ++k)
            {
                logDoubles[k] = Math.Log(doubles[k]);
            }
            LeastSquaresResultWithR2 result = LeastSquaresHelper.CalculateLeastSquaresWithR2(logDoubles);
            return result.Slope;
        }

        public void DisplaySlopes()
        {
            Display("      90              60             30                 10                 5");
            // The columns follow the same 90-to-5 order as the code string.
            Display("K-L   " + GetValue(bandSlopeSpreadKL90) + "               " + GetValue(bandSlopeSpreadKL60) + "              " + GetValue(bandSlopeSpreadKL30) + "                  " + GetValue(bandSlopeSpreadKL10) + "                  " + GetValue(bandSlopeSpreadKL5) + " ");
        }

        public void DisplaySlopesNumeric()
        {
            Display("      90              60             30                 10                 5");
            Display("L-L     " + Utility.FormatNumber(bandSlopeSpreadKL90, 10, false) + "               " + Utility.FormatNumber(bandSlopeSpreadKL60, 10, false) + "              " + Utility.FormatNumber(bandSlopeSpreadKL30, 10, false) + "                  " + Utility.FormatNumber(bandSlopeSpreadKL10, 10, false) + "                  " + Utility.FormatNumber(bandSlopeSpreadKL5, 10, false) + " ");
        }

        private void Display(string message)
        {
            // With Verbose off, both display methods produce nothing.
            if (Verbose)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, message);
            }
        }
    }
}
