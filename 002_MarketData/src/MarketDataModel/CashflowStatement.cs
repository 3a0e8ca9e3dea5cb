/*
 * Holds one cash-flow statement for a symbol, as-of date and period, with nine measures stored as
 * doubles. MergeFrom fills gaps in this statement from an earlier one for the same symbol, day and
 * period. IsValid decides whether the record carries enough data to keep. Heading and ToString
 * produce a matching CSV header and row. A value of zero or NaN counts as missing in both
 * MergeFrom and IsValid.
 */
using MarketData.CSVHelper;
using MarketData.Numerical;
using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class CashflowStatement
    {
        /// <summary>
        /// A new statement has Period Annual, since Annual is the enum's zero value.
        /// </summary>
        public enum PeriodType { Annual, Quarterly }

        private string symbol;
        private DateTime asof;
        public string Symbol { get { return symbol; } set { symbol = value; } }
        public DateTime AsOf { get { return asof; } set { asof = value; } }

        private double depreciationAndAmortization;
        public double DepreciationAndAmortization { get { return depreciationAndAmortization; } set { depreciationAndAmortization = value; } }

        private double deferredIncomeTaxes;
        public double DeferredIncomeTaxes { get { return deferredIncomeTaxes; } set { deferredIncomeTaxes = value; } }

        private double stockBasedCompensation;
        public double StockBasedCompensation { get { return stockBasedCompensation; } set { stockBasedCompensation = value; } }

        private double accountsReceivable;
        public double AccountsReceivable { get { return accountsReceivable; } set { accountsReceivable = value; } }

        private double inventory;
        public double Inventory { get { return inventory; } set { inventory = value; } }

        private double accountsPayable;
        public double AccountsPayable { get { return accountsPayable; } set { accountsPayable = value; } }

        private double accruedLiabilities;
        public double AccruedLiabilities { get { return accruedLiabilities; } set { accruedLiabilities = value; } }

        private double operatingCashflow;
        public double OperatingCashflow { get { return operatingCashflow; } set { operatingCashflow = value; } }

        private double freeCashflow;
        public double FreeCashflow { get { return freeCashflow; } set { freeCashflow = value; } }

        private PeriodType period;
        public PeriodType Period { get { return period; } set { period = value; } }
        /// <summary>
        /// Any period other than Quarterly prints as Annual.
        /// </summary>
        public string PeriodAsString { get { return PeriodType.Quarterly.Equals(period) ? "Quarterly" : "Annual"; } }

        private DateTime modified;
        public DateTime Modified { get { return modified; } set { modified = value; } }

        /// <summary>
        /// The column order here must match the field order written by ToString; together they make
        /// a CSV file with twelve columns.
        /// </summary>
        public static string Heading
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Symbol,AsOf,DepreciationAndAmortization,DeferredIncomeTaxes,StockBasedCompensation,AccountsReceivable,Inventory,AccountsPayable,AccruedLiabilities,OperatingCashflow,FreeCashflow,Period");
                return sb.ToString();
            }
        }
        public CashflowStatement() { }
        /// <summary>
        /// Copies a field from previousCashflowStatement only where this statement holds zero or
        /// NaN, so values already present here always win. The merge happens only when the symbol,
        /// the calendar day of AsOf (time of day ignored) and Period all match; otherwise the call
        /// does nothing. Example: Inventory 0 here and 5,000,000 in the previous statement gives
        /// 5,000,000, while OperatingCashflow 1,200 here stays 1,200. Symbol, AsOf, Period and
        /// Modified are never changed.
        /// </summary>
        public void MergeFrom(CashflowStatement previousCashflowStatement)
        {
            if (null == previousCashflowStatement) return;
            // symbol is compared with Equals, so this instance needs its symbol set before
            // merging.
            if (!symbol.Equals(previousCashflowStatement.Symbol)) return;
            if (!AsOf.Date.Equals(previousCashflowStatement.AsOf.Date)) return;
            if (!Period.Equals(previousCashflowStatement.Period)) return;

            if (Utility.IsZeroOrNaN(DepreciationAndAmortization)) DepreciationAndAmortization = previousCashflowStatement.DepreciationAndAmortization;
            if (Utility.IsZeroOrNaN(DeferredIncomeTaxes)) DeferredIncomeTaxes = previousCashflowStatement.DeferredIncomeTaxes;
            if (Utility.IsZeroOrNaN(StockBasedCompensation)) StockBasedCompensation = previousCashflowStatement.StockBasedCompensation;
            if (Utility.IsZeroOrNaN(AccountsReceivable)) AccountsReceivable = previousCashflowStatement.AccountsReceivable;
            if (Utility.IsZeroOrNaN(Inventory)) Inventory = previousCashflowStatement.Inventory;
            if (Utility.IsZeroOrNaN(AccountsPayable)) AccountsPayable = previousCashflowStatement.AccountsPayable;
            if (Utility.IsZeroOrNaN(AccruedLiabilities)) AccruedLiabilities = previousCashflowStatement.AccruedLiabilities;
            if (Utility.IsZeroOrNaN(OperatingCashflow)) OperatingCashflow = previousCashflowStatement.OperatingCashflow;
            if (Utility.IsZeroOrNaN(FreeCashflow)) FreeCashflow = previousCashflowStatement.FreeCashflow;
        }
        /// <summary>
        /// A statement is valid when it has a symbol, an AsOf day other than Utility.Epoch, and at
        /// least one of the nine measures that is neither zero nor NaN; Period is not checked.
        /// </summary>
        public bool IsValid()
        {
            if (String.IsNullOrEmpty(symbol)) return false;
            if (AsOf.Date.Equals(Utility.Epoch))
                return false;
            if (Utility.IsZeroOrNaN(DepreciationAndAmortization) && Utility.IsZeroOrNaN(DeferredIncomeTaxes) && Utility.IsZeroOrNaN(StockBasedCompensation) &&
                Utility.IsZeroOrNaN(AccountsReceivable) && Utility.IsZeroOrNaN(Inventory) && Utility.IsZeroOrNaN(AccountsPayable) && Utility.IsZeroOrNaN(AccruedLiabilities)
                && Utility.IsZeroOrNaN(OperatingCashflow) && Utility.IsZeroOrNaN(FreeCashflow))
                return false;
            return true;
        }
        /// <summary>
        /// Writes one CSV row in Heading's column order. Each measure uses the current culture's
        /// currency format (C), which can insert group separators such as commas, so it is passed
        /// through Utility.AddQuotes; the symbol is written as is.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(symbol).Append(",");
            sb.Append(Utility.DateTimeToStringMMSDDSYYYY(asof)).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", DepreciationAndAmortization))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", DeferredIncomeTaxes))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", StockBasedCompensation))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", AccountsReceivable))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", Inventory))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", AccountsPayable))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", AccruedLiabilities))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", OperatingCashflow))).Append(",");
            sb.Append(Utility.AddQuotes(String.Format("{0:C}", FreeCashflow))).Append(",");
            sb.Append(PeriodAsString);
            return sb.ToString();
        }
    }
}
