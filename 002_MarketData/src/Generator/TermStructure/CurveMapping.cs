using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MarketData.DataAccess;
using MarketData.Utils;

namespace MarketData.Generator.TermStructure {
  /// <summary>
  /// Mapping for creating and managing curve data
  /// </summary>
  public class CurveMapping
    {
        public CurveMapping()
        {
            
        }

        /// <summary>
        /// Curve name to map
        /// </summary>
        public string CurveName { get; set; }

        /// <summary>
        /// Curve USD,KRW,CHF whatever
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Bloomberg Mnemonic
        /// </summary>
        public string BloombergMnemonic { get; set; }

        /// <summary>
        /// Bloomberg Field ( for bloomberg data on demand only )
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Attribute name
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// For reporting, etc serves as the name of the curve
        /// </summary>
        public string CurveId { get; set; }

        /// <summary>
        /// The tenors for the curve inputs 
        /// </summary>
        public Tenors TenorMappings { get; set; }

        /// <summary>
        /// Pricing date
        /// </summary>
        public DateTime PricingDate { get; set; }

        /// <summary>
        /// SET the tenor values from comma deliited string
        /// </summary>
        /// <param name="strValues">30,40,58.9,80</param>
        public void SetTenorValues(string strValues)
        {
            // Split keeps empty entries, so "1,,3" yields three values, and an empty or trailing
            // item is stored as an empty string rather than skipped.
            string[] strTenorValues = strValues.Split(',');
            // Values are matched to tenors by position only, so the count must agree exactly; a
            // mismatch throws before any value is written, leaving the mapping unchanged.
            if (strTenorValues.Length != this.TenorMappings.Count) throw new Exception("Tenor mapping count does not match tenor value count");
            for (int i = 0; i < this.TenorMappings.Count; i++)            
                this.TenorMappings[i].Value = strTenorValues[i];                
        }
    }

    /// <summary>
    /// collection of tenors
    /// </summary>
    public class Tenors : List<Tenor>
    {
        public Tenors()
        {
        }

        /// <summary>
        /// remove a tenor from the list
        /// </summary>
        /// <param name="strTenor"></param>
        public void Remove(string strTenor)
        {
            for (int i = 0; i < Count; i++)
            {
                // Matching is exact and case-sensitive, so "1m" does not remove "1M"; only the
                // first match is removed, and an unknown tenor is silently ignored.
                if (this[i].Item.Equals(strTenor))
                {
                    RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Make tenore from comma deliited list
        /// </summary>
        /// <param name="strTenors"></param>
        /// <returns></returns>
        public static Tenors FromString(string strTenors)
        {
            Tenors tenors = new Tenors();
            string[] temp = strTenors.Split(',');
            for (int i = 0; i < temp.Length; i++)
            {                
                // Items are not trimmed, so "1M, 3M" produces a tenor " 3M" whose day count still
                // parses because int.Parse tolerates surrounding whitespace.
                tenors.Add(new Tenor(temp[i]));
            }
            return tenors;
        }

        /// <summary>
        /// Get tenor values comma deliited
        /// </summary>
        /// <returns></returns>
        public string GetTenorValues()
        {
            StringBuilder stbr = new StringBuilder();
            for (int i=0;i<Count;i++)
            {
                // A null value still gets its separator, so the output keeps one slot per tenor,
                // e.g. values 4.1, null, 4.3 give "4.1,,4.3".
                string temp = this[i].Value;
                if (temp != null)
                    stbr.Append(temp);
                
                 if (i < Count-1)
                    stbr.Append(",");
            }
            return stbr.ToString();
        }
    }

    /// <summary>
    /// A curve tenor and its value
    /// </summary>
    public class Tenor
    {
        public Tenor()
        {           
        }

        /// <summary>
        /// Initialize with tenor (as in "1d, 2w, 3m, 4y") and value
        /// </summary>
        /// <param name="tenor"></param>
        /// <param name="value"></param>
        public Tenor(string tenor, string value)
        {
            Item = tenor;
            Value = value;
        }

        /// <summary>
        /// if only tenor i.e "1day" is desired mostly used in just specifying tenors 
        /// </summary>
        /// <param name="tenor"></param>
        public Tenor(string tenor)
        {
            Item = tenor;
        }

        /// <summary>
        /// Tenor format now is dayscount plus DWMY as in 1d, 2w, 3m and 4y
        /// </summary>
        public String Item { get; set; }

        /// <summary>
        /// Value for the tenor, e.g. a rate
        /// </summary>
        public String Value { get; set; }

        /// <summary>
        /// returns the value in a double. Will raise exception if not found or invalid
        /// </summary>
        public double ValueNum 
         { get { return double.Parse(Value); } }

        /// <summary>
        /// Number of days in the tenor
        /// </summary>
        public int Days
        { get { return GetTenorDays(this.Item); } }

        /// <summary>
        /// Converts a tenor like "3M" to days using a 30/360 convention: D=1, W=7, M=30, Y=360, so
        /// "3M" is 90 and "2Y" is 720.
        /// </summary>
        public static int GetTenorDays(string strTenor)
        {
            int multiplier = 1;
            strTenor = strTenor.ToUpper();
            // An unrecognised suffix keeps multiplier 1, but the last character is still dropped
            // below, so "15" becomes 1 day rather than 15.
            if (strTenor.EndsWith("D"))
                multiplier = 1;
            else if (strTenor.EndsWith("W"))
                multiplier = 7;
            else if (strTenor.EndsWith("M"))
                multiplier = 30;
            else if (strTenor.EndsWith("Y"))
                multiplier = 360;

            // Assumes at least two characters; an empty string makes Substring throw and a
            // non-numeric prefix makes int.Parse throw.
            strTenor = strTenor.Substring(0, strTenor.Length - 1);

            return int.Parse(strTenor) * multiplier;
        }

    }

    /// <summary>
    /// One interpolator per trade date; each entry holds its own loaded curve and daily spline
    /// table.
    /// </summary>
    public class TermStructureInterpolatorByDate : Dictionary<DateTime, TermStructureInterpolator> {
        public TermStructureInterpolatorByDate() { 
        }
    }

    /// <summary>
    /// Makes curve but then also has interpolation to get number of days, could be zero or beyond the curve
    /// </summary>
    public class TermStructureInterpolator
    {

        private DateTime tradeDate;
        private Dictionary<int, double> splineRates = new Dictionary<int, double>();
        private CurveData curveData = null;

        /// <summary>
        /// generate curvedata
        /// </summary>
        public TermStructureInterpolator(DateTime tradeDate)
        {
            this.tradeDate = tradeDate;
            TradeDate = tradeDate;
            SetCurveData();
        }

        /// <summary>
        /// Trade date
        /// </summary>
        public DateTime TradeDate { get; private set; }

        /// <summary>
        /// Curve data for the trade date
        /// </summary>
        public CurveData CurveData { get { return curveData; } }

        /// <summary>
        /// Spline rates by day
        /// </summary>
        public Dictionary<int, double> SplineRates
        {
            // Empty when no yield curve exists for the trade date; otherwise holds keys 0 through
            // 10800 days.
            get { return splineRates; }
        }

        /// <summary>
        /// get a specific days rate
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public double GetRate(int days)
        {
            // Linear interpolation on the raw tenors, not a lookup into SplineRates, so results
            // can differ from the spline for the same day count.
            int i = 0;
            // NaN rather than an exception when no curve was loaded for the trade date.
            if (curveData == null)
                return double.NaN;

            // Relies on CurveTenors being sorted by ascending days; the loop stops at the first
            // tenor past the requested day count.
            for (; i < curveData.CurveTenors.Count; i++)
            {
                Tenor t = curveData.CurveTenors[i];
                int curveTnorDays = Tenor.GetTenorDays(t.Item);
                if (curveTnorDays == days)
                    return double.Parse(t.Value);
                else if (curveTnorDays > days)
                {
                    break;
                }
            }
            // Beyond the last tenor, the last two points are extrapolated, e.g. 12000 days uses
            // the 20Y/30Y slope.
            if (i > curveData.CurveTenors.Count - 1)
                i = curveData.CurveTenors.Count - 1;
            // Before the second tenor, the first segment is used; days below zero extrapolate
            // backwards along that line.
            if (i < 1)
                i = 1;
            double rem = days - Tenor.GetTenorDays(curveData.CurveTenors[i].Item);
            // Because "1D" parses to 1 day and "1M" to 30, the first segment spans 29 days; two
            // tenors with equal days would divide by zero and yield infinity or NaN.
            double slope = (curveData.CurveTenors[i].ValueNum - curveData.CurveTenors[i - 1].ValueNum) / (curveData.CurveTenors[i].Days - curveData.CurveTenors[i - 1].Days);
            double val = curveData.CurveTenors[i].ValueNum + rem * slope;
            return val;
        }

        /// <summary>
        /// Loads the yield curve for the trade date and splines it to daily rates from 0 through 10800 days
        /// </summary>
        private void SetCurveData()
        {
            MarketData.MarketDataModel.YieldCurveData yieldCurveData = YieldCurveDA.GetYieldCurve(tradeDate);
            if (yieldCurveData == null)
                return;

            this.curveData = new CurveData();
            Tenors tenors = new Tenors();
            this.curveData.CurveTenors = tenors;
            // The 1D point reuses the one-month yield, so the very short end of the curve is flat
            // from day 0 to day 30.
            tenors.Add(new Tenor("1D", Utility.FormatNumber(yieldCurveData.Mo1, 2, false)));
            tenors.Add(new Tenor("1M", Utility.FormatNumber(yieldCurveData.Mo1, 2, false)));
            tenors.Add(new Tenor("3M", Utility.FormatNumber(yieldCurveData.Mo3, 2, false)));
            tenors.Add(new Tenor("6M", Utility.FormatNumber(yieldCurveData.Mo6, 2, false)));
            tenors.Add(new Tenor("1Y", Utility.FormatNumber(yieldCurveData.Yr1, 2, false)));
            tenors.Add(new Tenor("2Y", Utility.FormatNumber(yieldCurveData.Yr2, 2, false)));
            tenors.Add(new Tenor("3Y", Utility.FormatNumber(yieldCurveData.Yr3, 2, false)));
            tenors.Add(new Tenor("5Y", Utility.FormatNumber(yieldCurveData.Yr5, 2, false)));
            tenors.Add(new Tenor("7Y", Utility.FormatNumber(yieldCurveData.Yr7, 2, false)));
            tenors.Add(new Tenor("10Y", Utility.FormatNumber(yieldCurveData.Yr10, 2, false)));
            tenors.Add(new Tenor("20Y", Utility.FormatNumber(yieldCurveData.Yr20, 2, false)));
            tenors.Add(new Tenor("30Y", Utility.FormatNumber(yieldCurveData.Yr30, 2, false)));

            List<Numerical.Element> elements = new List<Numerical.Element>();
            List<Numerical.Element> workingElements = new List<Numerical.Element>();
            // Spline knots are placed at 30/360 day counts matching GetTenorDays, except the 1D
            // rate is anchored at day 0 rather than day 1.
            elements.Add(new Numerical.Element(0, double.Parse(this.curveData.GetTenorValue("1D"))));
            elements.Add(new Numerical.Element(30, double.Parse(this.curveData.GetTenorValue("1M"))));
            elements.Add(new Numerical.Element(90, double.Parse(this.curveData.GetTenorValue("3M"))));
            elements.Add(new Numerical.Element(180, double.Parse(this.curveData.GetTenorValue("6M"))));
            elements.Add(new Numerical.Element(360, double.Parse(this.curveData.GetTenorValue("1Y"))));
            elements.Add(new Numerical.Element(720, double.Parse(this.curveData.GetTenorValue("2Y"))));
            elements.Add(new Numerical.Element(1080, double.Parse(this.curveData.GetTenorValue("3Y"))));
            elements.Add(new Numerical.Element(1800, double.Parse(this.curveData.GetTenorValue("5Y"))));
            elements.Add(new Numerical.Element(2520, double.Parse(this.curveData.GetTenorValue("7Y"))));
            elements.Add(new Numerical.Element(3600, double.Parse(this.curveData.GetTenorValue("10Y"))));
            elements.Add(new Numerical.Element(7200, double.Parse(this.curveData.GetTenorValue("20Y"))));
            elements.Add(new Numerical.Element(10800, double.Parse(this.curveData.GetTenorValue("30Y"))));

            // One working point per day from 0 through 10800, the 30Y tenor, inclusive: 10801
            // points.
            for (int i = 0; i <= 10800; i++)
                workingElements.Add(new Numerical.Element(i, 0));

            Numerical.Element[] elementsArr = elements.ToArray();
            Numerical.Element[] workingElementsArr = workingElements.ToArray();

            MarketData.Numerical.CatmullRom.PerformSpline(elementsArr, workingElementsArr);
            for (int i = 0; i < workingElementsArr.Length; i++)
            {
                // Guards against duplicate day keys so Add cannot throw if the spline returns
                // repeated columns.
                if (!splineRates.ContainsKey((int)workingElementsArr[i].Column))
                {
                    splineRates.Add((int)workingElementsArr[i].Column, workingElementsArr[i].Row);
                }
            }

        }
    }


    /// <summary>
    /// class to generate term strcuture interpolator for dates.
    /// </summary>
    public class TermStructureRatesGenerator
    {
        private TermStructureInterpolatorByDate termStructureInterpolatorByDate = new TermStructureInterpolatorByDate();

        /// <summary>
        /// TermStructureRatesGenerator glue
        /// </summary>
        public TermStructureRatesGenerator()
        {
        }

        /// <summary>
        /// add a tradeate TermStructureRatesGenerator
        /// </summary>
        /// <param name="tradeDate"></param>
        public void Add(DateTime tradeDate)
        {
            // Idempotent per date: the curve is only loaded once per trade date, and repeated
            // calls are no-ops.
            if (termStructureInterpolatorByDate.ContainsKey(tradeDate))
                return;

            termStructureInterpolatorByDate.Add(tradeDate, new TermStructureInterpolator(tradeDate));
        }

        /// <summary>
        /// get term strcuture for the give date
        /// </summary>
        /// <param name="tradeDate"></param>
        /// <returns></returns>
        public CurveData GetTermStructureCurve(DateTime tradeDate)
        {
            if (termStructureInterpolatorByDate == null)
                return null;

            // Dates must be added first; there is no lazy loading here.
            if (!termStructureInterpolatorByDate.ContainsKey(tradeDate))
                return null;

            TermStructureInterpolator items = termStructureInterpolatorByDate[tradeDate];
            return items.CurveData;
        }

        /// <summary>
        /// Get the rate for no of days
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public double GetRate(DateTime tradeDate, int days)
        {
            // NaN for dates never added, consistent with TermStructureInterpolator.GetRate when no
            // curve exists.
            if (!termStructureInterpolatorByDate.ContainsKey(tradeDate))
                return double.NaN;

            TermStructureInterpolator items = termStructureInterpolatorByDate[tradeDate];
            return items.GetRate(days);

        }
    }
}
