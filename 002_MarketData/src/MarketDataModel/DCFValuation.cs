/*
 * Holds the inputs and results of a discounted-cash-flow valuation for one symbol and writes them
 * as one CSV row. Numeric fields start as NaN, so a value the caller never sets appears as NaN in
 * the row, not as zero. The Cashflows, ReturnItems and Enhancements objects are created with the
 * valuation. Cashflows and ReturnItems are exposed read-only, so callers fill the existing lists.
 * Header and ToString must stay in step: both produce 37 comma-separated columns in the same
 * order. ToString writes either a full row or a mostly blank row, depending on Success.
 */
using MarketData.Utils;
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class DCFValuation
    {
        /// <summary>
        /// Default for marketReturn; the UseMarketReturn setter switches between this value and
        /// zero.
        /// </summary>
        public const double MARKET_RETURN = .11;
        /// <summary>
        /// Every numeric field below starts at NaN, so an unset input or result can be told apart
        /// from a real zero in the output row.
        /// </summary>
        private double wacc = Double.NaN;
        private double costOfEquity = Double.NaN;
        private double costOfDebt = Double.NaN;
        private double marketValueOfEquity = Double.NaN;
        private double marketValueOfDebt = Double.NaN;
        private double totalCapitalInvested = Double.NaN;
        private double corporateTaxRate = Double.NaN;
        private double beta = Double.NaN;
        private double riskFreeRate = Double.NaN;
        private double interestExpense = Double.NaN;
        private double interestRate = Double.NaN;
        private double totalDebt = Double.NaN;
        private double outstandingShares = Double.NaN;
        private double freeCashflowGrowth = Double.NaN;
        private double presentValue = Double.NaN;
        private double stockPriceValuation = Double.NaN;
        private string symbol;
        private Price currentPrice;
        private string message;
        /// <summary>
        /// Starts at the constant. It can be overwritten directly through MarketReturn or by the
        /// UseMarketReturn setter, and whichever runs last wins.
        /// </summary>
        private double marketReturn = MARKET_RETURN;
        /// <summary>
        /// These three objects exist from construction, so their getters return null only if
        /// Enhancements is later set to null.
        /// </summary>
        private Cashflows cashflows = new Cashflows();
        private ReturnItems returnItems = new ReturnItems();
        private Enhancements enhancements = new Enhancements();
        private bool useMarketReturn = false;
        /// <summary>
        /// Read and written through the Success property; ToString chooses between its two row
        /// layouts from this flag.
        /// </summary>
        public bool success = false;

        public DCFValuation()
        {

        }

        public bool UseMarketReturn
        {
            get
            {
                return this.useMarketReturn;
            }
            // Setting true forces MarketReturn to 0 and setting false restores 0.11, replacing any
            // value set earlier through MarketReturn. To use a custom rate, set MarketReturn after
            // this property.
            set
            {
                useMarketReturn = value;
                if (useMarketReturn)
                    this.marketReturn = 0d;
                else
                    this.marketReturn = DCFValuation.MARKET_RETURN;
            }
        }
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public Price CurrentPrice
        {
            get { return currentPrice; }
            set { currentPrice = value; }
        }

        public double WACC
        {
            get { return wacc; }
            set { wacc = value; }
        }

        public double CostOfEquity
        {
            get { return costOfEquity; }
            set { costOfEquity = value; }
        }

        public double CostOfDebt
        {
            get { return costOfDebt; }
            set { costOfDebt = value; }
        }

        public double MarketValueOfEquity
        {
            get { return marketValueOfEquity; }
            set { marketValueOfEquity = value; }
        }

        public double MarketValueOfDebt
        {
            get { return marketValueOfDebt; }
            set { marketValueOfDebt = value; }
        }

        public double TotalCapitalInvested
        {
            get { return totalCapitalInvested; }
            set { totalCapitalInvested = value; }
        }

        public double CorporateTaxRate
        {
            get { return corporateTaxRate; }
            set { corporateTaxRate = value; }
        }

        public double Beta
        {
            get { return beta; }
            set { beta = value; }
        }

        public double RiskFreeRate
        {
            get { return riskFreeRate; }
            set { riskFreeRate = value; }
        }

        public double InterestExpense
        {
            get { return interestExpense; }
            set { interestExpense = value; }
        }

        public double InterestRate
        {
            get { return interestRate; }
            set { interestRate = value; }
        }

        public double TotalDebt
        {
            get { return totalDebt; }
            set { totalDebt = value; }
        }

        public double FreeCashflowGrowth
        {
            get { return freeCashflowGrowth; }
            set { freeCashflowGrowth = value; }
        }

        public double OutstandingShares
        {
            get { return outstandingShares; }
            set { outstandingShares = value; }
        }

        /// <summary>
        /// Get-only: callers add items to this list in place; they cannot swap in a different
        /// instance.
        /// </summary>
        public ReturnItems ReturnItems
        {
            get { return returnItems; }
        }

        public Cashflows Cashflows
        {
            get { return cashflows; }
        }

        public double StockPriceValuation
        {
            get { return stockPriceValuation; }
            set { stockPriceValuation = value; }
        }

        public double PresentValue
        {
            get { return presentValue; }
            set { presentValue = value; }
        }

        public double MarketReturn
        {
            get { return marketReturn; }
            set { marketReturn = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Unlike Cashflows and ReturnItems, this object can be replaced. ToString reads its
        /// members directly when Success is true, so a null here makes that call throw.
        /// </summary>
        public Enhancements Enhancements
        {
            get { return enhancements; }
            set { enhancements = value; }
        }
        /// <summary>
        /// Column names for the row that ToString builds: 21 core columns through PRICING_DATE, 15
        /// from Enhancements, then MESSAGE, 37 in all. Any column added or moved here needs the
        /// same change in both branches of ToString.
        /// </summary>
        public static string Header
        {
            get
            {
                StringBuilder retVal = new StringBuilder();
                retVal.Append("SYMBOL,STATUS,WACC,MARKET_RETURN,COST_OF_EQUITY,COST_OF_DEBT,MARKET_VALUE_OF_EQUITY,MARKET_VALUE_OF_DEBT,TOTAL_CAPITAL_INVESTED,CORPORATE_TAX_RATE,BETA,RISK_FREE_RATE,INTEREST_EXPENSE,INTEREST_RATE,TOTAL_DEBT,OUTSTANDING_SHARES,FREE_CASHFLOW_GROWTH,PRESENT_VALUE,STOCK_PRICE_VALUATION,CURRENT_STOCK_PRICE,PRICING_DATE,");
                retVal.Append("DEBT_LOAD,");
                retVal.Append("ROIC,");
                retVal.Append("ROIC_GROWTH,");
                retVal.Append("EPS_GROWTH,");
                retVal.Append("REVENUE_GROWTH,");
                retVal.Append("BVPS,");
                retVal.Append("PBVPS,");
                retVal.Append("EPS,");
                retVal.Append("PEG,");
                retVal.Append("MOS,");
                retVal.Append("MOS80,");
                retVal.Append("INTRINSIC_VALUE,");
                retVal.Append("INSTRINSIC_VALUE_REVISED,");
                retVal.Append("RGV_INSTRINSIC_VALUE,");
                retVal.Append("RGV_INSTRINSIC_VALUE_REVISED,");
                retVal.Append("MESSAGE");
                return retVal.ToString();
            }
        }

        /// <summary>
        /// Builds one CSV row that lines up with Header. SYMBOL and STATUS are always written, and
        /// STATUS is the Success flag rendered as True or False.
        /// </summary>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();
            retVal.Append(Symbol).Append(",");
            retVal.Append(Success).Append(",");
            // A failed valuation keeps only symbol, status and message. The 34 commas below leave
            // the 34 columns from WACC through RGV_INSTRINSIC_VALUE_REVISED empty, so the message
            // still lands in the 37th column, MESSAGE.
            if (!Success)
            {
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(",");  retVal.Append(",");
                retVal.Append(Message);
            }
            else
            {
                // These are the seventeen core values in Header order, from WACC to
                // STOCK_PRICE_VALUATION. Each is appended with the double's default formatting, so
                // unset ones appear as NaN.
                retVal.Append(WACC).Append(",");
                retVal.Append(MarketReturn).Append(",");
                retVal.Append(CostOfEquity).Append(",");
                retVal.Append(CostOfDebt).Append(",");
                retVal.Append(MarketValueOfEquity).Append(",");
                retVal.Append(MarketValueOfDebt).Append(",");
                retVal.Append(TotalCapitalInvested).Append(",");
                retVal.Append(CorporateTaxRate).Append(",");
                retVal.Append(Beta).Append(",");
                retVal.Append(RiskFreeRate).Append(",");
                retVal.Append(InterestExpense).Append(",");
                retVal.Append(InterestRate).Append(",");
                retVal.Append(TotalDebt).Append(",");
                retVal.Append(OutstandingShares).Append(",");
                retVal.Append(FreeCashflowGrowth).Append(",");
                retVal.Append(PresentValue).Append(",");
                retVal.Append(StockPriceValuation).Append(",");
                // With no current price, the CURRENT_STOCK_PRICE and PRICING_DATE columns are left
                // blank by two commas, so later columns keep their positions.
                if (null == currentPrice)
                {
                    retVal.Append(",");
                    retVal.Append(",");
                }
                else
                {
                    retVal.Append(this.CurrentPrice.Close).Append(",");
                    retVal.Append(Utility.DateTimeToStringMMSDDSYYYY(this.CurrentPrice.Date)).Append(",");
                }
                // DEBT_LOAD is written as PASS or FAIL. A fresh Enhancements has DebtLoad false,
                // so the column reads FAIL until a caller sets it.
                retVal.Append((this.Enhancements.DebtLoad ? "PASS" : "FAIL")).Append(",");
                // The remaining Enhancements values follow Header order from ROIC to
                // RGV_INSTRINSIC_VALUE_REVISED. Metrics that were never computed stay NaN from the
                // Enhancements constructor.
                retVal.Append(this.Enhancements.ROIC).Append(",");
                retVal.Append(this.Enhancements.ROICGrowth).Append(",");
                retVal.Append(this.Enhancements.EPSGrowth).Append(",");
                retVal.Append(this.Enhancements.RevenueGrowth).Append(",");
                retVal.Append(this.Enhancements.BVPS).Append(",");
                retVal.Append(this.Enhancements.PBVPS).Append(",");
                retVal.Append(this.Enhancements.EPS).Append(",");
                retVal.Append(this.Enhancements.PEG).Append(",");
                retVal.Append(this.Enhancements.MOS).Append(",");
                retVal.Append(this.Enhancements.MOS80).Append(",");
                retVal.Append(this.Enhancements.IntrinsicValue).Append(",");
                retVal.Append(this.Enhancements.IntrinsicValueRevised).Append(",");
                retVal.Append(this.Enhancements.RGVIntrinsic).Append(",");
                retVal.Append(this.Enhancements.RGVIntrinsicRevised).Append(",");
                // MESSAGE closes the row with no trailing comma, matching Header's last column.
                retVal.Append(Message);
            }
            return retVal.ToString();
        }
    }
}
