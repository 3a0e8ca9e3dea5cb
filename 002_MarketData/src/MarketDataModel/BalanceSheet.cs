using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One balance sheet for a symbol, as-of date and period. Amounts start as NaN, meaning "not reported".
    /// </summary>
    public class BalanceSheet
    {
        public enum PeriodType { Annual, Quarterly }

        public string Symbol { get; set; }
        public DateTime AsOf { get; set; }
        /// <summary>
        /// NaN marks an amount as not reported; MergeFrom treats 0 the same way.
        /// </summary>
        public double LongTermDebt { get; set; } = double.NaN;
        public double OtherLiabilities { get; set; } = double.NaN;
        public double DeferredLongTermLiabilities { get; set; } = double.NaN;
        public double MinorityInterest { get; set; } = double.NaN;
        public double NegativeGoodwill { get; set; } = double.NaN;
        public double TotalStockHolderEquity { get; set; } = double.NaN;
        public double Inventory { get; set; } = double.NaN;
        public double PropertyPlantAndEquipment { get; set; } = double.NaN;
        public double IntangibleAssets { get; set; } = double.NaN;
        public double AccumulatedAmortization { get; set; } = double.NaN;
        public double Goodwill { get; set; } = double.NaN;
        public double TotalAssets { get; set; } = double.NaN;
        /// <summary>
        /// If this or TotalLiabilities is NaN, NetCurrentAssetValue is NaN too. 500 of current
        /// assets and 300 of total liabilities give 200.
        /// </summary>
        public double TotalCurrentAssets { get; set; } = double.NaN;
        public double TotalLiabilities { get; set; } = double.NaN;
        public double TotalCurrentLiabilities { get; set; } = double.NaN;
        public double CashAndCashEquivalents { get; set; } = double.NaN;
        /// <summary>
        /// Defaults to Annual, the first enum value.
        /// </summary>
        public PeriodType Period { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// Graham's net current asset value: current assets less all liabilities.
        /// </summary>
        public double NetCurrentAssetValue { get { return TotalCurrentAssets - TotalLiabilities; } }

        /// <summary>
        /// Net property, plant and equipment.
        /// </summary>
        public double NetFixedAssets { get { return PropertyPlantAndEquipment; } }

        public static string Heading
        {
            // Nineteen columns. ToString writes Symbol, AsOf, the sixteen amounts and Period in
            // this order; Modified has no column.
            get { return "Symbol,AsOf,LongTermDebt,OtherLiabilities,DeferredLongTermLiabilities,MinorityInterest,NegativeGoodwill,TotalStockHolderEquity,Inventory,PropertyPlantAndEquipment,IntangibleAssets,AccumulatedAmortization,Goodwill,TotalAssets,TotalCurrentAssets,TotalLiabilities,TotalCurrentLiabilities,CashAndCashEquivalents,Period"; }
        }

        public BalanceSheet() { }

        /// <summary>
        /// Fills only the amounts this sheet lacks (0 or NaN) from a stored copy of the same symbol, as-of date and period.
        /// </summary>
        public void MergeFrom(BalanceSheet previous)
        {
            // Symbol must not be null on this sheet. Sheets for another symbol, day or period are
            // ignored. AsOf is compared by date only, so the times of day may differ.
            if (null == previous) return;
            if (!Symbol.Equals(previous.Symbol) || !AsOf.Date.Equals(previous.AsOf.Date) || !Period.Equals(previous.Period)) return;
            // A reported 0 counts as missing and is overwritten. If the stored value is also NaN,
            // the amount stays NaN.
            if (Utility.IsZeroOrNaN(LongTermDebt)) LongTermDebt = previous.LongTermDebt;
            if (Utility.IsZeroOrNaN(OtherLiabilities)) OtherLiabilities = previous.OtherLiabilities;
            if (Utility.IsZeroOrNaN(DeferredLongTermLiabilities)) DeferredLongTermLiabilities = previous.DeferredLongTermLiabilities;
            if (Utility.IsZeroOrNaN(MinorityInterest)) MinorityInterest = previous.MinorityInterest;
            if (Utility.IsZeroOrNaN(NegativeGoodwill)) NegativeGoodwill = previous.NegativeGoodwill;
            if (Utility.IsZeroOrNaN(TotalStockHolderEquity)) TotalStockHolderEquity = previous.TotalStockHolderEquity;
            if (Utility.IsZeroOrNaN(Inventory)) Inventory = previous.Inventory;
            if (Utility.IsZeroOrNaN(PropertyPlantAndEquipment)) PropertyPlantAndEquipment = previous.PropertyPlantAndEquipment;
            if (Utility.IsZeroOrNaN(IntangibleAssets)) IntangibleAssets = previous.IntangibleAssets;
            if (Utility.IsZeroOrNaN(AccumulatedAmortization)) AccumulatedAmortization = previous.AccumulatedAmortization;
            if (Utility.IsZeroOrNaN(Goodwill)) Goodwill = previous.Goodwill;
            if (Utility.IsZeroOrNaN(TotalAssets)) TotalAssets = previous.TotalAssets;
            if (Utility.IsZeroOrNaN(TotalCurrentAssets)) TotalCurrentAssets = previous.TotalCurrentAssets;
            if (Utility.IsZeroOrNaN(TotalLiabilities)) TotalLiabilities = previous.TotalLiabilities;
            if (Utility.IsZeroOrNaN(TotalCurrentLiabilities)) TotalCurrentLiabilities = previous.TotalCurrentLiabilities;
            if (Utility.IsZeroOrNaN(CashAndCashEquivalents)) CashAndCashEquivalents = previous.CashAndCashEquivalents;
        }

        /// <summary>
        /// Amounts are currency-formatted and quoted, in the order of Heading.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Symbol).Append(",").Append(Utility.DateTimeToStringMMSDDSYYYY(AsOf)).Append(",");
            foreach (double amount in new double[] { LongTermDebt, OtherLiabilities, DeferredLongTermLiabilities, MinorityInterest, NegativeGoodwill, TotalStockHolderEquity, Inventory, PropertyPlantAndEquipment, IntangibleAssets, AccumulatedAmortization, Goodwill, TotalAssets, TotalCurrentAssets, TotalLiabilities, TotalCurrentLiabilities, CashAndCashEquivalents })
            {
                // Currency text can contain thousands separators, as in 1,234.00, so each amount
                // is quoted to keep the columns aligned.
                sb.Append(Utility.AddQuotes(String.Format("{0:C}", amount))).Append(",");
            }
            // Any Period other than Quarterly is written as Annual.
            sb.Append(PeriodType.Quarterly.Equals(Period) ? "Quarterly" : "Annual");
            return sb.ToString();
        }
    }
}
