/*
 * Holds one symbol's fundamental snapshot as plain settable fields, and treats zero or NaN in a
 * numeric field as a missing value. MergeFrom fills those gaps from an earlier snapshot of the
 * same symbol. IsZero and GetLoad score how many of the tracked numbers are present. Header and
 * ToString give a matching comma-separated row layout. There is no shared state beyond the
 * instance fields and nothing is checked on set, so a caller that wants gaps filled must call
 * MergeFrom before reading the load or writing the row, since both read the current values only.
 */
using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class Fundamental
    {
        /// <summary>
        /// Backing fields start at their defaults: null for the strings, DateTime.MinValue for the
        /// dates and 0 for the numbers, so a newly built instance reads as fully empty to the
        /// zero-or-NaN checks below.
        /// </summary>
        private String symbol;
        private DateTime asOf;
        private DateTime nextEarningsDate;
        private Double beta;
        private Double low52;
        private Double high52;
        private Int64 volume;
        private Double marketCap;
        private Double pe;
        private Double eps;
        private Double peg;
        private Double returnOnAssets;
        private Double returnOnEquity;
        private Double totalCash;
        private Double totalDebt;
        private Double sharesOutstanding;
        private Double revenue;
        private Double revenuePerShare;
        private Double qtrlyRevenueGrowth;
        private Double grossProfit;
        private Double ebitda;
        private Double netIncomeAvailableToCommon;
        private Double bookValuePerShare;
        private Double operatingCashflow;
        private Double leveragedFreeCashflow;
        private Double equity;
        private Double trailingPE;
        private Double enterpriseValue;
        private Double ebit;
        private Double debtToEquity;
        private String source;

        public Fundamental() { }

        /// <summary>
        /// Each property reads and writes its field directly with no checks, so NaN, negative or
        /// sentinel values pass through unchanged and are only judged later by MergeFrom, IsZero
        /// and GetLoad.
        /// </summary>
        public String Symbol { get => symbol; set => symbol = value; }
        public DateTime AsOf { get => asOf; set => asOf = value; }
        public String Source { get => source; set => source = value; }
        public DateTime NextEarningsDate { get => nextEarningsDate; set => nextEarningsDate = value; }
        public Double Beta { get => beta; set => beta = value; }
        public Double Low52 { get => low52; set => low52 = value; }
        public Double High52 { get => high52; set => high52 = value; }
        public Int64 Volume { get => volume; set => volume = value; }
        public Double MarketCap { get => marketCap; set => marketCap = value; }
        public Double PE { get => pe; set => pe = value; }
        public Double EPS { get => eps; set => eps = value; }
        public Double PEG { get => peg; set => peg = value; }
        public Double ReturnOnAssets { get => returnOnAssets; set => returnOnAssets = value; }
        public Double ReturnOnEquity { get => returnOnEquity; set => returnOnEquity = value; }
        public Double TotalCash { get => totalCash; set => totalCash = value; }
        public Double TotalDebt { get => totalDebt; set => totalDebt = value; }
        public Double SharesOutstanding { get => sharesOutstanding; set => sharesOutstanding = value; }
        public Double Revenue { get => revenue; set => revenue = value; }
        public Double RevenuePerShare { get => revenuePerShare; set => revenuePerShare = value; }
        public Double QtrlyRevenueGrowth { get => qtrlyRevenueGrowth; set => qtrlyRevenueGrowth = value; }
        public Double GrossProfit { get => grossProfit; set => grossProfit = value; }
        public Double EBITDA { get => ebitda; set => ebitda = value; }
        public Double EBIT { get => ebit; set => ebit = value; }
        public Double EnterpriseValue { get => enterpriseValue; set => enterpriseValue = value; }
        public Double NetIncomeAvailableToCommon { get => netIncomeAvailableToCommon; set => netIncomeAvailableToCommon = value; }
        public Double BookValuePerShare { get => bookValuePerShare; set => bookValuePerShare = value; }
        public Double OperatingCashflow { get => operatingCashflow; set => operatingCashflow = value; }
        public Double LeveragedFreeCashflow { get => leveragedFreeCashflow; set => leveragedFreeCashflow = value; }
        public Double Equity { get => equity; set => equity = value; }
        public Double TrailingPE { get => trailingPE; set => trailingPE = value; }
        public Double DebtToEquity { get => debtToEquity; set => debtToEquity = value; }

        // if we have a previous fundamental, this is the most recent
        public void MergeFrom(Fundamental previousFundamental)
        {
            // Fills each empty field of this, the newer snapshot, from previousFundamental; a null
            // argument leaves this instance untouched.
            if (previousFundamental == null)
                return;

            // Symbol must be non-null here because Equals is called on it; a previous snapshot for
            // another symbol, compared case-sensitively by String.Equals, is ignored entirely.
            if ( ! Symbol.Equals(previousFundamental.Symbol))
                return;

            // The earnings date counts as missing when Utility.IsEpoch says so, rather than by the
            // zero-or-NaN test used for the numbers.
            if (Utility.IsEpoch(NextEarningsDate))
                NextEarningsDate = previousFundamental.NextEarningsDate;

            // Only missing values are replaced, field by field, so any value already present wins;
            // the previous value is copied even if it is empty too. Symbol, AsOf and Source are
            // never merged, so the result keeps this snapshot's date and source.
            if (Utility.IsZeroOrNaN(Beta))
                Beta = previousFundamental.Beta;

            if (Utility.IsZeroOrNaN(Low52))
                Low52 = previousFundamental.Low52;

            if (Utility.IsZeroOrNaN(High52))
                High52 = previousFundamental.High52;

            // Volume is judged differently: only Int64.MinValue or Int64.MaxValue mark it as
            // missing, so a volume of 0 is kept. Example: 0 stays 0, while Int64.MaxValue becomes
            // the previous snapshot's volume.
            if (Int64.MinValue.Equals(Volume) || Int64.MaxValue.Equals(Volume))
                Volume = previousFundamental.Volume;

            if (Utility.IsZeroOrNaN(MarketCap) )
                MarketCap = previousFundamental.MarketCap;

            if (Utility.IsZeroOrNaN(PE))
                PE = previousFundamental.PE;

            if (Utility.IsZeroOrNaN(EPS))
                EPS = previousFundamental.EPS;

            if (Utility.IsZeroOrNaN(PEG))
                PEG = previousFundamental.PEG;

            if (Utility.IsZeroOrNaN(ReturnOnAssets))
                ReturnOnAssets = previousFundamental.ReturnOnAssets;

            if (Utility.IsZeroOrNaN(ReturnOnEquity))
                ReturnOnEquity = previousFundamental.ReturnOnEquity;

            if (Utility.IsZeroOrNaN(TotalCash))
                TotalCash = previousFundamental.TotalCash;

            if (Utility.IsZeroOrNaN(TotalDebt) )
                TotalDebt = previousFundamental.TotalDebt;

            if (Utility.IsZeroOrNaN(SharesOutstanding))
                SharesOutstanding = previousFundamental.SharesOutstanding;

            if (Utility.IsZeroOrNaN(Revenue))
                Revenue = previousFundamental.Revenue;

            if (Utility.IsZeroOrNaN(RevenuePerShare))
                RevenuePerShare = previousFundamental.RevenuePerShare;

            if (Utility.IsZeroOrNaN(QtrlyRevenueGrowth))
                QtrlyRevenueGrowth = previousFundamental.QtrlyRevenueGrowth;

            if (Utility.IsZeroOrNaN(GrossProfit))
                GrossProfit = previousFundamental.GrossProfit;

            if (Utility.IsZeroOrNaN(EBITDA))
                EBITDA = previousFundamental.EBITDA;

            if (Utility.IsZeroOrNaN(EBIT))
                EBIT = previousFundamental.EBIT;

            if (Utility.IsZeroOrNaN(EnterpriseValue))
                EnterpriseValue = previousFundamental.EnterpriseValue;

            if (Utility.IsZeroOrNaN(NetIncomeAvailableToCommon))
                NetIncomeAvailableToCommon = previousFundamental.NetIncomeAvailableToCommon;

            if (Utility.IsZeroOrNaN(BookValuePerShare))
                BookValuePerShare = previousFundamental.BookValuePerShare;

            if (Utility.IsZeroOrNaN(OperatingCashflow))
                OperatingCashflow = previousFundamental.OperatingCashflow;

            if (Utility.IsZeroOrNaN(LeveragedFreeCashflow))
                LeveragedFreeCashflow = previousFundamental.LeveragedFreeCashflow;

            if (Utility.IsZeroOrNaN(Equity))
                Equity = previousFundamental.Equity;

            if (Utility.IsZeroOrNaN(TrailingPE))
                TrailingPE = previousFundamental.TrailingPE;

            if (Utility.IsZeroOrNaN(DebtToEquity))
                DebtToEquity = previousFundamental.DebtToEquity;
        }


        /// <summary>
        /// Returns true when the snapshot is mostly empty, that is when more than 85 percent of the
        /// checked numeric fields are zero or NaN, and logs the resulting load at DEBUG level.
        /// NextEarningsDate, Symbol, AsOf and Source play no part in the score.
        /// </summary>
        public Boolean IsZero()
        {
            // Counts empty (zero or NaN) fields.
            Double emptyFieldCount = 0.0;
            // The divisor is a fixed 29, not derived from the checks below, so adding or removing
            // a field check means updating this number here and in GetLoad by hand.
            Double totalFields = 29.0;
            Double emptyPercent = 0.0;

            if (Utility.IsZeroOrNaN(Beta))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Low52))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(High52))
                emptyFieldCount++;

            // Volume is tested with the same zero-or-NaN helper as the doubles, unlike in
            // MergeFrom, so a volume of 0 counts as empty here even though MergeFrom would not
            // refill it.
            if (Utility.IsZeroOrNaN(Volume))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(MarketCap))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(PE))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EPS))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(PEG))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(ReturnOnAssets))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(ReturnOnEquity))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TotalCash))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TotalDebt))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(SharesOutstanding))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Revenue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(SharesOutstanding))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Revenue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(RevenuePerShare))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(QtrlyRevenueGrowth))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(GrossProfit))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EBITDA))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(NetIncomeAvailableToCommon))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(BookValuePerShare))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(OperatingCashflow))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(LeveragedFreeCashflow))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Equity))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TrailingPE))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EnterpriseValue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EBIT))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(DebtToEquity))
                emptyFieldCount++;

            // Example: 25 empty fields give 25 / 29 * 100 = 86.2, above 85, so the method returns
            // true; 24 give 82.8, so it returns false.
            emptyPercent = emptyFieldCount / totalFields * 100.0;
            // The logged load is 100 minus the empty percent, the same number GetLoad returns.
            MDTrace.WriteLine(LogLevel.DEBUG, String.Format("Fundamental load for {0} is {1}%", symbol, 100.0 - emptyPercent));

            if (emptyPercent > 85.0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Returns the percentage of checked fields that hold a value, running the same checks in
        /// the same order as IsZero but without logging; IsZero is true exactly when this result is
        /// below 15.
        /// </summary>
        public double GetLoad()
        {
            Double emptyFieldCount = 0.0;
            // Must stay equal to the divisor in IsZero so that the two methods agree.
            Double totalFields = 29.0;
            Double emptyPercent = 0.0;

            if (Utility.IsZeroOrNaN(Beta))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Low52))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(High52))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Volume))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(MarketCap))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(PE))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EPS))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(PEG))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(ReturnOnAssets))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(ReturnOnEquity))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TotalCash))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TotalDebt))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(SharesOutstanding))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Revenue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(SharesOutstanding))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Revenue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(RevenuePerShare))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(QtrlyRevenueGrowth))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(GrossProfit))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EBITDA))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(NetIncomeAvailableToCommon))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(BookValuePerShare))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(OperatingCashflow))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(LeveragedFreeCashflow))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(Equity))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(TrailingPE))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EnterpriseValue))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(EBIT))
                emptyFieldCount++;

            if (Utility.IsZeroOrNaN(DebtToEquity))
                emptyFieldCount++;

            emptyPercent = emptyFieldCount / totalFields * 100.0;
            // Example: 3 empty fields give 3 / 29 * 100 = 10.34, so the load is 89.66; with no
            // empty fields it is 100.
            return 100.0 - emptyPercent;
        }

        /// <summary>
        /// Column names for the row that ToString builds, in the same order and with no trailing
        /// comma; a column added to or moved in one must be mirrored in the other, or rows will sit
        /// under the wrong headings.
        /// </summary>
        public static String Header
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Symbol").Append(",");
                sb.Append("AsOf").Append(",");
                sb.Append("Source,");
                sb.Append("NextEarningsDate").Append(",");
                sb.Append("Beta").Append(",");
                sb.Append("Low52").Append(",");
                sb.Append("High52").Append( ",");
                sb.Append("Volume").Append(",");
                sb.Append("MarketCap").Append(",");
                sb.Append("PE").Append(",");
                sb.Append("EPS").Append( ",");
                sb.Append("PEG").Append(",");
                sb.Append("Return On Assets").Append(",");
                sb.Append("Return On Equity").Append(",");
                sb.Append("Total Cash").Append(",");
                sb.Append("Total Debt").Append(",");
                sb.Append("Shares Outstanding").Append(",");
                sb.Append("Revenue").Append(",");
                sb.Append("RevenuePerShare").Append(",");
                sb.Append("QtrlyRevenueGrowth").Append(",");
                sb.Append("GrossProfit").Append(",");
                sb.Append("EBITDA").Append(",");
                sb.Append("NetIncomeAvailableToCommon").Append(",");
                sb.Append("BookValuePerShare").Append(",");
                sb.Append("OperatingCashflow").Append(",");
                sb.Append("LeveragedFreeCashflow").Append(",");
                sb.Append("Equity").Append(",");
                // The last four columns, Trailing PE, EBIT, EnterpriseValue and DebtToEquity,
                // follow ToString's order rather than the order the properties are declared in.
                sb.Append("Trailing PE,");
                sb.Append("EBIT,");
                sb.Append("EnterpriseValue,");
                sb.Append("DebtToEquity");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Builds one comma-separated row in Header's column order. Values are written without
        /// quoting, so Symbol and Source must contain no commas for the columns to line up.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",");
            // Both dates go through Utility.DateTimeToStringMMSDDSYYYY, and a null Source is
            // written as an empty field so the column count stays fixed.
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(AsOf)).Append(",");
            sb.Append(Source == null ? "" : Source).Append(",");
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(NextEarningsDate)).Append(",");
            // Numbers use the custom format 0.00, which rounds to two decimals with the current
            // culture's decimal separator; Volume, though an Int64, is printed the same way, so
            // 1500 becomes 1500.00.
            sb.Append(String.Format("{0:0.00}", Beta)).Append(",");
            sb.Append(String.Format("{0:0.00}", Low52)).Append(",");
            sb.Append(String.Format("{0:0.00}", High52)).Append( ",");
            sb.Append(String.Format("{0:0.00}", Volume)).Append(",");
            sb.Append(String.Format("{0:0.00}", MarketCap)).Append(",");
            sb.Append(String.Format("{0:0.00}", PE)).Append(",");
            sb.Append(String.Format("{0:0.00}", EPS)).Append( ",");
            sb.Append(String.Format("{0:0.00}", PEG)).Append(",");
            sb.Append(String.Format("{0:0.00}", ReturnOnAssets)).Append(",");
            sb.Append(String.Format("{0:0.00}", ReturnOnEquity)).Append(",");
            sb.Append(String.Format("{0:0.00}", TotalCash)).Append(",");
            sb.Append(String.Format("{0:0.00}", TotalDebt)).Append(",");
            sb.Append(String.Format("{0:0.00}", SharesOutstanding)).Append(",");
            sb.Append(String.Format("{0:0.00}", Revenue)).Append(",");
            sb.Append(String.Format("{0:0.00}", RevenuePerShare)).Append(",");
            sb.Append(String.Format("{0:0.00}", QtrlyRevenueGrowth)).Append(",");
            sb.Append(String.Format("{0:0.00}", GrossProfit)).Append(",");
            sb.Append(String.Format("{0:0.00}", EBITDA)).Append(",");
            sb.Append(String.Format("{0:0.00}", NetIncomeAvailableToCommon)).Append(",");
            sb.Append(String.Format("{0:0.00}", BookValuePerShare)).Append(",");
            sb.Append(String.Format("{0:0.00}", OperatingCashflow)).Append(",");
            sb.Append(String.Format("{0:0.00}", LeveragedFreeCashflow)).Append(",");
            sb.Append(String.Format("{0:0.00}", Equity)).Append(",");
            sb.Append(String.Format("{0:0.00}", TrailingPE)).Append(",");
            sb.Append(String.Format("{0:0.00}", EBIT)).Append(",");
            // EnterpriseValue alone uses plain {0}, so it is written at its default ToString
            // precision instead of being rounded to two decimals.
            sb.Append(String.Format("{0}", EnterpriseValue)).Append(",");
            sb.Append(String.Format("{0:0.00}", DebtToEquity));

            return sb.ToString();
        }
    }
}
