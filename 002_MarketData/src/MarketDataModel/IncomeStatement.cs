/*
 * Holds one income statement of a symbol for one as-of date and period, with NaN standing for an
 * amount not given. MergeFrom lets a newly read statement take over the amounts it lacks from an
 * older copy of the same statement. ToString writes one CSV row whose columns match Heading.
 */
using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One income statement for a symbol, as-of date and period. Amounts start as NaN, meaning "not reported".
    /// </summary>
    public class IncomeStatement
    {
        public enum PeriodType { Annual, Quarterly }

        public string Symbol { get; set; }
        public DateTime AsOf { get; set; }
        public double TotalRevenue { get; set; } = double.NaN;
        public double CostOfRevenue { get; set; } = double.NaN;
        public double IncomeTaxExpense { get; set; } = double.NaN;
        public double GrossProfit { get; set; } = double.NaN;
        public double NetIncome { get; set; } = double.NaN;
        public double SGA { get; set; } = double.NaN;
        public double NetIncomeApplicableToCommonShares { get; set; } = double.NaN;
        public double EBIT { get; set; } = double.NaN;
        public double OperatingExpenses { get; set; } = double.NaN;
        public double ResearchAndDevelopment { get; set; } = double.NaN;
        public double InterestExpense { get; set; } = double.NaN;
        public PeriodType Period { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// These are the column names of the row ToString writes, so the two must change together.
        /// </summary>
        public static string Heading
        {
            get { return "Symbol,AsOf,TotalRevenue,CostOfRevenue,IncomeTaxExpense,GrossProfit,NetIncome,SGA,NetIncomeApplicableToCommonShares,EBIT,OperatingExpenses,ResearchAndDevelopment,InterestExpense,Period"; }
        }

        public IncomeStatement() { }

        /// <summary>
        /// Fills only the amounts this statement lacks (0 or NaN) from a stored copy of the same symbol, as-of date and period.
        /// </summary>
        public void MergeFrom(IncomeStatement previous)
        {
            if (null == previous) return;
            // A copy of another symbol, day or period is ignored. Only the calendar date of AsOf
            // is compared, so a 09:00 and a 00:00 timestamp of the same day match. Symbol must be
            // set here, or Equals on null throws NullReferenceException.
            if (!Symbol.Equals(previous.Symbol) || !AsOf.Date.Equals(previous.AsOf.Date) || !Period.Equals(previous.Period)) return;
            // Each amount is filled on its own. With TotalRevenue 0 and NetIncome 5, only
            // TotalRevenue takes the stored value, even when that stored value is NaN.
            if (Utility.IsZeroOrNaN(TotalRevenue)) TotalRevenue = previous.TotalRevenue;
            if (Utility.IsZeroOrNaN(CostOfRevenue)) CostOfRevenue = previous.CostOfRevenue;
            if (Utility.IsZeroOrNaN(IncomeTaxExpense)) IncomeTaxExpense = previous.IncomeTaxExpense;
            if (Utility.IsZeroOrNaN(GrossProfit)) GrossProfit = previous.GrossProfit;
            if (Utility.IsZeroOrNaN(NetIncome)) NetIncome = previous.NetIncome;
            if (Utility.IsZeroOrNaN(SGA)) SGA = previous.SGA;
            if (Utility.IsZeroOrNaN(NetIncomeApplicableToCommonShares)) NetIncomeApplicableToCommonShares = previous.NetIncomeApplicableToCommonShares;
            if (Utility.IsZeroOrNaN(EBIT)) EBIT = previous.EBIT;
            if (Utility.IsZeroOrNaN(OperatingExpenses)) OperatingExpenses = previous.OperatingExpenses;
            if (Utility.IsZeroOrNaN(ResearchAndDevelopment)) ResearchAndDevelopment = previous.ResearchAndDevelopment;
            if (Utility.IsZeroOrNaN(InterestExpense)) InterestExpense = previous.InterestExpense;
        }

        /// <summary>
        /// Amounts are currency-formatted and quoted, in the order of Heading.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",").Append(Utility.DateTimeToStringMMSDDSYYYY(AsOf)).Append(",");
            foreach (double amount in new double[] { TotalRevenue, CostOfRevenue, IncomeTaxExpense, GrossProfit, NetIncome, SGA, NetIncomeApplicableToCommonShares, EBIT, OperatingExpenses, ResearchAndDevelopment, InterestExpense })
            {
                // The current culture's currency format adds group separators (1234.5 gives
                // "$1,234.50" in en-US). Quoting keeps each amount one CSV field; a NaN amount is
                // written as the culture's NaN text.
                sb.Append(Utility.AddQuotes(String.Format("{0:C}", amount))).Append(",");
            }
            // Any period other than Quarterly is written as Annual.
            sb.Append(PeriodType.Quarterly.Equals(Period) ? "Quarterly" : "Annual");
            return sb.ToString();
        }
    }
}
