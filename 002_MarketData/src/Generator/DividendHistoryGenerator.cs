/*
 * Estimates a stock's annual dividend yield from its current-year and prior-year cash dividends
 * and a closing price. The one-argument overload fetches the price and hands it to the
 * two-argument overload. That overload pulls both years from DividendHistoryCache, infers the
 * payment frequency from payment counts, drops unusually large payments in some paths, and divides
 * an annualized payout by the close. Any exception in either overload is logged and returned as
 * NaN.
 */
using System;
using System.Linq;
using MarketData.MarketDataModel;
using MarketData.DataAccess;
using MarketData.Cache;

namespace MarketData.Generator
{
    public class DividendHistoryGenerator
    {
        /// <summary>
        /// No instances can be created; the class is used only through its static methods.
        /// </summary>
        private DividendHistoryGenerator()
        {
        }
        /// <summary>
        /// Uses the price PricingDA.GetPrice returns for the symbol; any failure there is logged
        /// and gives NaN.
        /// </summary>
        public static double GetDividendYield(string symbol)
        {
            try
            {
                Price currentPrice = PricingDA.GetPrice(symbol);
                return GetDividendYield(symbol, currentPrice);
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", ex.ToString()));
                return double.NaN;
            }
        }
        public static double GetDividendYield(string symbol, Price currentPrice)
        {
            try
            {
                // The years come from the local clock, so the same data can give a different
                // result when run in a different year.
                int currentYear = DateTime.Now.Year;
                int priorYear = currentYear - 1;
                DividendHistory dividendHistory = DividendHistoryCache.GetInstance().GetDividendHistory(symbol,new int[]{currentYear,priorYear});
                // A missing or NaN close, or a price not dated in the current calendar year, gives
                // NaN.
                if (currentPrice == null || Double.IsNaN(currentPrice.Close) || currentPrice.Date.Year.Equals(currentYear) == false)
                    return double.NaN;
                DividendHistory lastYearsDividends = new DividendHistory(dividendHistory.Cast<DividendHistoryItem>().Where(item => item.DivExDate.Year == priorYear && item.CashAmount.HasValue).ToList());
                DividendHistory dividendHistoryForCurrentYear = new DividendHistory(dividendHistory.Cast<DividendHistoryItem>().Where(item => item.DivExDate.Year == currentYear && item.CashAmount.HasValue).ToList());
                // Three consecutive payments this year are taken as a monthly payer: an average of
                // 0.10 at a close of 40 gives 0.10 * 12 / 40 = 0.03.
                if (dividendHistoryForCurrentYear.HasConsecutivePayments(3))
                {
                    return dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value)*12/currentPrice.Close;
                }
                if (lastYearsDividends.Count == 0 && dividendHistoryForCurrentYear.Count == 0)
                    return double.NaN;
                double lastYearsAveragePayment = lastYearsDividends.Count > 1 ? lastYearsDividends.Average(x => x.CashAmount.Value) : double.NaN;
                // A payment more than three times the year's smallest is treated as special: in
                // 0.25, 0.25, 0.25, 1.00 the minimum is 0.25, so 1.00 is special. With no
                // prior-year payments the special list stays empty.
                double lastYearMinDividendPayment = lastYearsDividends.Count > 0 ? lastYearsDividends.Min(x => x.CashAmount.Value) : 0;
                DividendHistory lastYearsSpecialPayments = lastYearsDividends.Count > 0 ? new DividendHistory(lastYearsDividends.Cast<DividendHistoryItem>().Where(item => item.CashAmount.Value > 3 * lastYearMinDividendPayment).ToList()): new DividendHistory();
                bool anyOfLastYearsPaymentsSpecial = lastYearsSpecialPayments.Count > 0 ? true : false;
                // Nothing paid yet this year: last year's total, minus any special payments, is
                // the annual figure. In the example above 0.75 at a close of 30 gives 0.025.
                if (dividendHistoryForCurrentYear.Count == 0)
                {
                    if (anyOfLastYearsPaymentsSpecial)
                        lastYearsDividends = new DividendHistory(lastYearsDividends.Where(x => !lastYearsSpecialPayments.Any(z => z.DivExDate == x.DivExDate)).ToList());
                    else if (lastYearsDividends.Count == 1)
                        return lastYearsDividends[0].CashAmount.Value / currentPrice.Close;
                    return lastYearsDividends.Sum(x => x.CashAmount.Value) / currentPrice.Close;
                }


                double currentYearSpecialPaymentCutoff = dividendHistoryForCurrentYear.Max(x => x.CashAmount.Value);
                double currentYearMinDividendPayment = dividendHistoryForCurrentYear.Min(x => x.CashAmount.Value);
                DividendHistory currentYearsSpecialPayments = new DividendHistory(dividendHistoryForCurrentYear.Cast<DividendHistoryItem>().Where(item => item.CashAmount.Value > 3 * currentYearMinDividendPayment).ToList());
                bool anyOfCurrentYearsPaymentsSpecial = currentYearsSpecialPayments.Count > 0 ? true : false;
                double avgPayment = dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value);
                // One payment in each year is read as an annual payer, so the single amount is the
                // whole yearly payout.
                if (1 == lastYearsDividends.Count && 1 == dividendHistoryForCurrentYear.Count)
                    return avgPayment / currentPrice.Close;
                // With no prior-year history, a rate of 25% or more from the average alone is
                // returned as is; smaller rates fall through to the quarterly estimates below.
                if (lastYearsDividends.Count == 0)
                {
                    double avg = dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value);
                    double annualRate = avg / currentPrice.Close;
                    if (annualRate >= 0.25)
                        return annualRate;
                }
                
                // Four payments last year means a quarterly payer: the average times 4 over the
                // close, with this year's specials removed first. If this year has no specials, a
                // single payment and last year had a special, last year's regular payments set the
                // average instead.
                if (lastYearsDividends.Count == 4)
                {
                    if (anyOfCurrentYearsPaymentsSpecial)
                    {
                        dividendHistoryForCurrentYear = new DividendHistory(dividendHistoryForCurrentYear.Where(x => !currentYearsSpecialPayments.Any(z => z.DivExDate == x.DivExDate)).ToList());
                        double avg = dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value);
                        avg *= 4;
                        avg /= currentPrice.Close;
                        return avg;
                    }
                    else if (dividendHistoryForCurrentYear.Count == 1 && anyOfLastYearsPaymentsSpecial)
                    {
                        lastYearsDividends = new DividendHistory(lastYearsDividends.Where(x => !lastYearsSpecialPayments.Any(z => z.DivExDate == x.DivExDate)).ToList());
                        double avg = lastYearsDividends.Average(x => x.CashAmount.Value);
                        avg *= 4;
                        avg /= currentPrice.Close;
                        return avg;
                    }
                    return (avgPayment * 4) / currentPrice.Close;
                }
                // Three payments this year are also annualized as quarterly, leaving out any
                // current-year specials.
                if (dividendHistoryForCurrentYear.Count == 3)
                {
                    if (anyOfCurrentYearsPaymentsSpecial)
                    {
                        dividendHistoryForCurrentYear = new DividendHistory(dividendHistoryForCurrentYear.Where(x => !currentYearsSpecialPayments.Any(z => z.DivExDate == x.DivExDate)).ToList());
                        double avg = dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value);
                        avg *= 4;
                        avg /= currentPrice.Close;
                        return avg;
                    }
                    return (avgPayment * 4) / currentPrice.Close;
                }
                // Two payments last year are read as semiannual, and the smaller of last year's
                // total and this year's total so far is used: 0.50 + 0.50 last year and 0.50 this
                // year give 0.50 over the close.
                if (lastYearsDividends.Count == 2)
                {
                    return Math.Min(lastYearsDividends.Sum(x => x.CashAmount.Value),dividendHistoryForCurrentYear.Sum(x=>x.CashAmount.Value)) / currentPrice.Close;
                }
                // Any other combination of counts falls back to a quarterly estimate from this
                // year's average.
                return dividendHistoryForCurrentYear.Average(x => x.CashAmount.Value) * 4 / currentPrice.Close;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("{0}", ex.ToString()));
                return double.NaN;
            }
        }

    }
}
