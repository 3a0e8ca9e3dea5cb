/*
 * Values a stock by discounted cash flow and works out its weighted average cost of capital. Each
 * stage fills one shared DCFValuation. The stages are cost of equity, cost of debt, WACC and
 * discounting. On missing data a stage sets Message and returns false, so the entry points stop at
 * the first failure. Later stages read earlier results: WACC needs both costs and the capital
 * split, Discount needs WACC and the share count, and the enhancement step needs CurrentPrice and
 * StockPriceValuation. The asOf overloads repeat the equity and debt stages on data dated on or
 * before asOf.
 */
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Numerical;
using System;
using System.Collections.Generic;

namespace MarketData.Generator
{
    public class DCFGenerator
    {
        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private DCFGenerator()
        {
        }

        /// <summary>
        /// Point-in-time WACC for asOf. Missing fundamentals, prices or debt data, or any thrown
        /// exception, give NaN instead of a partial object. It never discounts cash flows.
        /// </summary>
        public static double CalculateWACC(string symbol, DateTime asOf)
        {
            try
            {
                var dcfValuation = new DCFValuation();
                dcfValuation.Symbol = symbol;
                var fundamental = FundamentalDA.GetFundamentalMaxDate(symbol, asOf);
                if (fundamental == null)
                    return double.NaN;
                if (!CalculateCostOfEquity(dcfValuation, asOf))
                    return double.NaN;

                if (!CalculateCostOfDebt(dcfValuation, fundamental.TotalDebt, asOf))
                    return double.NaN;

                dcfValuation.MarketValueOfDebt = fundamental.TotalDebt;
                dcfValuation.MarketValueOfEquity = fundamental.MarketCap;
                dcfValuation.OutstandingShares = fundamental.SharesOutstanding;
                // Capital V = D + E, the denominator of both WACC weights; e.g. debt 200 and
                // market cap 800 give 1000.
                dcfValuation.TotalCapitalInvested = dcfValuation.MarketValueOfDebt + dcfValuation.MarketValueOfEquity;

                if (!CalculateWACC(dcfValuation))
                    return double.NaN;
                return dcfValuation.WACC;
            }
            catch (Exception)
            {
                // Every failure collapses to NaN, so callers test with double.IsNaN rather than
                // catching.
                return double.NaN;
            }
        }

        /// <summary>
        /// Never returns null. success is set only when every stage passed; otherwise Message names
        /// the first stage that failed.
        /// </summary>
        public static DCFValuation GenerateDCFValuation(string symbol)
        {
            var dcfValuation = new DCFValuation();
            dcfValuation.Symbol = symbol;

            var fundamental = FundamentalDA.GetFundamental(symbol);
            if (fundamental == null)
            {
                dcfValuation.Message = "Missing fundamental data.";
                return dcfValuation;
            }

            if (!CalculateCostOfEquity(dcfValuation))
                return dcfValuation;

            if (!CalculateCostOfDebt(dcfValuation, fundamental.TotalDebt))
                return dcfValuation;

            dcfValuation.MarketValueOfDebt = fundamental.TotalDebt;
            dcfValuation.MarketValueOfEquity = fundamental.MarketCap;
            dcfValuation.OutstandingShares = fundamental.SharesOutstanding;
            dcfValuation.TotalCapitalInvested = dcfValuation.MarketValueOfDebt + dcfValuation.MarketValueOfEquity;

            if (!CalculateWACC(dcfValuation))
                return dcfValuation;

            // Needs WACC and OutstandingShares already set; fills Cashflows, PresentValue and
            // StockPriceValuation.
            if (!Discount(dcfValuation))
                return dcfValuation;

            // Runs only after a successful discount because MOS and MOS80 scale
            // StockPriceValuation. It has no failure path and may leave NaN values.
            EnhanceValuation(dcfValuation, fundamental);

            dcfValuation.success = true;
            return dcfValuation;
        }

        /// <summary>
        /// Missing inputs become NaN rather than stopping the method. The price ratios use
        /// CurrentPrice from CalculateCostOfEquity, so on a fresh valuation they come out NaN.
        /// </summary>
        public static void EnhanceValuation(DCFValuation dcfValuation, Fundamental fundamental)
        {
            var tsBVPS = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.BVPS);
            var tsROIC = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.ROIC);
            var tsRevenue = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.Revenue);
            var tsEPS = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.EPS);
            var yc = YieldCurveDA.GetYieldCurve();

            // tsROIC[0] is stored as a fraction, e.g. 15 becomes 0.15.
            if (tsROIC != null && tsROIC.Count > 0)
            {
                dcfValuation.Enhancements.ROICGrowth = Numerics.AverageReturn(tsROIC);
                dcfValuation.Enhancements.ROIC = tsROIC[0].Value / 100;
            }

            // True when three times revenue exceeds total debt; e.g. revenue 100 with debt 250 is
            // true, with debt 350 false.
            dcfValuation.Enhancements.DebtLoad = fundamental.Revenue * 3 > fundamental.TotalDebt;
            dcfValuation.Enhancements.EPSGrowth = Numerics.AverageReturn(tsEPS);
            dcfValuation.Enhancements.RevenueGrowth = Numerics.AverageReturn(tsRevenue);
            dcfValuation.Enhancements.BVPS = fundamental.BookValuePerShare;
            // Price-to-book is close over book value per share, e.g. 50 / 20 = 2.5.
            if (dcfValuation.CurrentPrice == null || double.NaN.Equals(dcfValuation.CurrentPrice.Close))
                dcfValuation.Enhancements.PBVPS = double.NaN;
            else
                dcfValuation.Enhancements.PBVPS = dcfValuation.CurrentPrice.Close / dcfValuation.Enhancements.BVPS;
            dcfValuation.Enhancements.EPS = fundamental.EPS;
            dcfValuation.Enhancements.PE = fundamental.PE;
            dcfValuation.Enhancements.PEG = fundamental.PEG;
            // Half and 80% of the DCF per-share value, e.g. 40 gives 20 and 32.
            dcfValuation.Enhancements.MOS = dcfValuation.StockPriceValuation * .5;
            dcfValuation.Enhancements.MOS80 = dcfValuation.StockPriceValuation * .8;
            // EPSGrowth is a fraction and is multiplied by 100 inside, e.g. EPS 2 and growth 0.05
            // give 2 × (8.5 + 10) = 37.
            dcfValuation.Enhancements.IntrinsicValue = GrahamGenerator.IntrinsicValue(fundamental.EPS, dcfValuation.Enhancements.EPSGrowth);
            if (yc == null || double.NaN.Equals(yc[0].Yr20))
                dcfValuation.Enhancements.IntrinsicValueRevised = double.NaN;
            else
                dcfValuation.Enhancements.IntrinsicValueRevised = GrahamGenerator.IntrinsicValueRevised(
                    fundamental.EPS, dcfValuation.Enhancements.EPSGrowth,
                    yc[0].Yr30);
            // Above 1 means the Graham value exceeds the close, e.g. 37 / 30 ≈ 1.23.
            if (dcfValuation.CurrentPrice == null || double.NaN.Equals(dcfValuation.CurrentPrice.Close))
                dcfValuation.Enhancements.RGVIntrinsic = double.NaN;
            else
                dcfValuation.Enhancements.RGVIntrinsic = dcfValuation.Enhancements.IntrinsicValue / dcfValuation.CurrentPrice.Close;
            if (dcfValuation.CurrentPrice == null || double.NaN.Equals(dcfValuation.CurrentPrice.Close))
                dcfValuation.Enhancements.RGVIntrinsicRevised = double.NaN;
            else
                dcfValuation.Enhancements.RGVIntrinsicRevised = dcfValuation.Enhancements.IntrinsicValueRevised / dcfValuation.CurrentPrice.Close;
        }

        /// <summary>
        /// Projects free cash flow from the series' element 0, one year per period. Each year's
        /// growth rate is spline-interpolated between two anchors. The last year becomes a terminal
        /// value, each year is discounted at WACC, and debt is subtracted to give a per-share
        /// price.
        /// </summary>
        private static bool Discount(DCFValuation dcfValuation, int years = 10)
        {
            List<Element> elements = new List<Element>();
            List<Element> result = null;
            var tsFreecashflow = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.FreeCashflow);
            if (tsFreecashflow == null || tsFreecashflow.Count == 0)
            {
                dcfValuation.Message = "Missing Freecashflows";
                return false;
            }

            // A NaN growth rate ends the valuation because every projected year depends on it.
            dcfValuation.FreeCashflowGrowth = Numerics.AverageReturnWithSpline(tsFreecashflow, dcfValuation.ReturnItems);
            if (dcfValuation.FreeCashflowGrowth.Equals(double.NaN))
            {
                dcfValuation.Message = "Freecashflow growth is undefined";
                return false;
            }

            // Year 1 uses the historical growth; the final year uses it capped at 3%. For example,
            // 0.12 gives anchors (1, 0.12) and (10, 0.03), while 0.02 gives a flat 0.02.
            elements.Add(new Element(1, dcfValuation.FreeCashflowGrowth));
            elements.Add(new Element(years, 0.03 < dcfValuation.FreeCashflowGrowth ? 0.03 : dcfValuation.FreeCashflowGrowth));

            var date = tsFreecashflow[0].AsOf;
            var cf = tsFreecashflow[0].Value;
            for (int i = 1; i <= years; i++)
            {
                date = date.AddYears(1);
                result = new List<Element>();
                result.Add(new Element(i, 0));
                // The spline fills the Row of the single requested element with the interpolated
                // rate for year i.
                CatmullRom.PerformSpline(elements.ToArray(), result.ToArray());
                double row = result[0].Row;
                // Earlier years compound by that year's rate. The last year becomes a
                // growing-perpetuity value cf × (1 + g) / |WACC − g|; e.g. cf 100, g 0.03 and WACC
                // 0.088 give 103 / 0.058 ≈ 1776.
                if (i < years)
                    cf *= (1 + row);
                else
                    cf = cf * (1 + row) / Math.Abs(dcfValuation.WACC - row);

                dcfValuation.Cashflows.Add(new CashflowElement(date, cf));
            }

            // Entry i is year i+1, so it is divided in place by (1 + WACC)^(i+1); e.g. 1.088 for
            // year 1 and about 1.184 for year 2.
            for (int i = 0; i < dcfValuation.Cashflows.Count; i++)
            {
                dcfValuation.Cashflows[i].Cashflow /= Math.Pow(1 + dcfValuation.WACC, i + 1);
            }

            dcfValuation.PresentValue = 0;
            for (int i = 0; i < dcfValuation.Cashflows.Count; i++)
            {
                dcfValuation.PresentValue += dcfValuation.Cashflows[i].Cashflow;
            }
            // TotalDebt comes from CalculateCostOfDebt. For example, 1500 − 200 over 100 shares
            // gives 13 per share.
            dcfValuation.PresentValue -= dcfValuation.TotalDebt;
            dcfValuation.StockPriceValuation = dcfValuation.PresentValue / dcfValuation.OutstandingShares;
            if (dcfValuation.PresentValue.Equals(double.NaN))
            {
                dcfValuation.Message = "PresentValue is undefined";
                return false;
            }

            if (dcfValuation.StockPriceValuation.Equals(double.NaN))
            {
                dcfValuation.Message = "Stock price valuation is undefined";
                return false;
            }
            return true;
        }

        /// <summary>
        /// WACC is E/V*Re + D/V*Rd*(1-t); CostOfDebt already includes (1-t). The method always
        /// returns true.
        /// </summary>
        private static bool CalculateWACC(DCFValuation dcfValuation)
        {
            // E.g. E 800, D 200, V 1000, CostOfEquity 0.10 and CostOfDebt 0.0315 give 0.8 × 0.10 +
            // 0.2 × 0.0315 = 0.0863.
            dcfValuation.WACC =
                dcfValuation.MarketValueOfEquity / dcfValuation.TotalCapitalInvested * dcfValuation.CostOfEquity +
                dcfValuation.MarketValueOfDebt / dcfValuation.TotalCapitalInvested * dcfValuation.CostOfDebt;

            return true;
        }

        /// <summary>
        /// CAPM on the latest data: Re = Rf + β(Rm − Rf). Symbol and market prices are loaded
        /// first, so missing data is reported before any beta or yield work.
        /// </summary>
        private static bool CalculateCostOfEquity(DCFValuation dcfValuation)
        {
            string symbolMarket = "SPY";
            Prices prices = null;
            Prices pricesMarket = null;
            prices = PricingDA.GetPrices(dcfValuation.Symbol, 365 * 3); // 3 years
            if (prices == null || prices.Count == 0)
            {
                dcfValuation.Message = "Missing prices for symbol.";
                return false;
            }

            // EnhanceValuation compares its valuations against this price.
            dcfValuation.CurrentPrice = prices[0];
            // Asks for as many market prices as the symbol returned, so both cover a matching
            // span.
            pricesMarket = PricingDA.GetPrices(symbolMarket, prices.Count);
            if (prices != null && prices.Count > 0 && pricesMarket != null && pricesMarket.Count > 0)
            {
                dcfValuation.Beta =
                    BetaGenerator.Beta(dcfValuation.Symbol, PricingDA.GetLatestDate(dcfValuation.Symbol), 36, true);
                dcfValuation.RiskFreeRate = YieldCurveDA.GetRiskFreeRate();
                // The rate arrives in percent, e.g. 4.2 becomes 0.042.
                dcfValuation.RiskFreeRate /= 100;
                // With UseMarketReturn, Rm is the annual return of the market's full price
                // history; otherwise the fixed MARKET_RETURN is used.
                if (dcfValuation.UseMarketReturn)
                {
                    pricesMarket = PricingDA.GetPrices(symbolMarket);
                    var closePrices = pricesMarket.GetPrices();
                    dcfValuation.MarketReturn = Numerics.AnnualReturn(ref closePrices);
                }
                else
                    dcfValuation.MarketReturn = DCFValuation.MARKET_RETURN;
                // E.g. Rf 0.04, beta 1.2 and Rm 0.09 give 0.04 + 1.2 × 0.05 = 0.10.
                dcfValuation.CostOfEquity = dcfValuation.RiskFreeRate + dcfValuation.Beta *
                    (dcfValuation.MarketReturn - dcfValuation.RiskFreeRate);

                return true;
            }
            else
            {
                dcfValuation.Message = "Missing prices for market.";
            }
            return false;
        }

        /// <summary>
        /// Same CAPM, but the price, beta, yield and market-history lookups are bounded by asOf.
        /// </summary>
        private static bool CalculateCostOfEquity(DCFValuation dcfValuation, DateTime asOf)
        {
            string symbolMarket = "SPY";
            Prices prices = null;
            Prices pricesMarket = null;
            prices = PricingDA.GetPrices(dcfValuation.Symbol, asOf, 365 * 3); // 3 years
            if (prices == null || prices.Count == 0)
            {
                dcfValuation.Message = "Missing prices for symbol.";
                return false;
            }

            dcfValuation.CurrentPrice = prices[0];
            pricesMarket = PricingDA.GetPrices(symbolMarket, asOf, prices.Count);
            if (prices != null && prices.Count > 0 && pricesMarket != null && pricesMarket.Count > 0)
            {
                dcfValuation.Beta =
                    BetaGenerator.Beta(dcfValuation.Symbol, asOf, 36, true);
                dcfValuation.RiskFreeRate = YieldCurveDA.GetRiskFreeRate(asOf);
                dcfValuation.RiskFreeRate /= 100;
                if (dcfValuation.UseMarketReturn)
                {
                    pricesMarket = PricingDA.GetPricesOnOrBefore(symbolMarket, asOf);
                    var closePrices = pricesMarket.GetPrices();
                    dcfValuation.MarketReturn = Numerics.AnnualReturn(ref closePrices);
                }
                else
                    dcfValuation.MarketReturn = DCFValuation.MARKET_RETURN;
                dcfValuation.CostOfEquity = dcfValuation.RiskFreeRate + dcfValuation.Beta *
                    (dcfValuation.MarketReturn - dcfValuation.RiskFreeRate);

                return true;
            }
            else
            {
                dcfValuation.Message = "Missing prices for market.";
            }
            return false;
        }
        /// <summary>
        /// Interest expense comes from the interest series, else the annual income statement; only
        /// a missing statement fails. Also stores TotalDebt for Discount.
        /// </summary>
        private static bool CalculateCostOfDebt(DCFValuation dcfValuation, double totalDebt)
        {
            var interestExpenses = HistoricalDA.GetTimeSeries(dcfValuation.Symbol,
                TimeSeriesElement.ElementType.InterestExpense);
            if (interestExpenses == null || interestExpenses.Count == 0)
            {
                var incomeStatement = IncomeStatementDA.GetIncomeStatement(dcfValuation.Symbol,
                    IncomeStatement.PeriodType.Annual);
                // A NaN statement value counts as zero interest rather than a failure.
                if (incomeStatement != null && incomeStatement.InterestExpense.Equals(double.NaN))
                {
                    dcfValuation.InterestExpense = 0;
                }
                else
                {
                    if (incomeStatement == null)
                    {
                        dcfValuation.Message = "Missing IncomeStatement or Interest Expense ";
                        return false;
                    }
                    dcfValuation.InterestExpense = incomeStatement.InterestExpense;
                }
            }
            else
            {
                if (interestExpenses[0].Value.Equals(double.NaN))
                    dcfValuation.InterestExpense = 0;
                else
                    dcfValuation.InterestExpense = interestExpenses[0].Value;
            }

            // Tax Rate
            var tsTaxRates = HistoricalDA.GetTimeSeries(dcfValuation.Symbol, TimeSeriesElement.ElementType.TaxRate);
            // Defaults to 37 percent, i.e. CorporateTaxRate 0.37, when no tax series exists.
            var taxElement = (tsTaxRates == null || tsTaxRates.Count == 0)
                ? new TimeSeriesElement() { Value = 37 }
                : tsTaxRates[0];
            dcfValuation.CorporateTaxRate = taxElement.Value / 100;

            dcfValuation.TotalDebt = totalDebt;
            // Zero debt avoids dividing by zero; its WACC weight is zero as well.
            if (0 == totalDebt)
            {
                dcfValuation.InterestRate = 0;
                dcfValuation.CostOfDebt = 0;
            }
            else
            {
                // E.g. interest 10 on debt 200 is 0.05, and at 0.37 tax the cost is 0.05 × 0.63 =
                // 0.0315.
                dcfValuation.InterestRate = dcfValuation.InterestExpense / dcfValuation.TotalDebt;
                dcfValuation.CostOfDebt = dcfValuation.InterestRate * (1 - dcfValuation.CorporateTaxRate);
            }

            return true;
        }

        /// <summary>
        /// Same as the other overload, with interest, statement and tax lookups bounded by asOf.
        /// </summary>
        private static bool CalculateCostOfDebt(DCFValuation dcfValuation, double totalDebt, DateTime asOf)
        {
            var interestExpenses = HistoricalDA.GetTimeSeriesMaxAsOf(dcfValuation.Symbol,asOf,
                TimeSeriesElement.ElementType.InterestExpense);
            if (interestExpenses == null || interestExpenses.Count == 0)
            {
                var incomeStatement = IncomeStatementDA.GetIncomeStatementMaxAsOf(dcfValuation.Symbol,asOf,
                    IncomeStatement.PeriodType.Annual);
                if (incomeStatement != null && incomeStatement.InterestExpense.Equals(double.NaN))
                {
                    dcfValuation.InterestExpense = 0;
                }
                else
                {
                    if (incomeStatement == null)
                    {
                        dcfValuation.Message = "Missing IncomeStatement or Interest Expense ";
                        return false;
                    }
                    dcfValuation.InterestExpense = incomeStatement.InterestExpense;
                }
            }
            else
            {
                if (interestExpenses[0].Value.Equals(double.NaN))
                    dcfValuation.InterestExpense = 0;
                else
                    dcfValuation.InterestExpense = interestExpenses[0].Value;
            }

            // Tax Rate
            var tsTaxRates = HistoricalDA.GetTimeSeriesMaxAsOf(dcfValuation.Symbol,asOf, TimeSeriesElement.ElementType.TaxRate);
            var taxElement = (tsTaxRates == null || tsTaxRates.Count == 0)
                ? new TimeSeriesElement() { Value = 37 }
                : tsTaxRates[0];
            dcfValuation.CorporateTaxRate = taxElement.Value / 100;

            dcfValuation.TotalDebt = totalDebt;
            if (0 == totalDebt)
            {
                dcfValuation.InterestRate = 0;
                dcfValuation.CostOfDebt = 0;
            }
            else
            {
                dcfValuation.InterestRate = dcfValuation.InterestExpense / dcfValuation.TotalDebt;
                dcfValuation.CostOfDebt = dcfValuation.InterestRate * (1 - dcfValuation.CorporateTaxRate);
            }

            return true;
        }

    }
}
