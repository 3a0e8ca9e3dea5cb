/*
 * Turns a set of portfolio trades into a day-by-day series of cumulative gain/loss, percent
 * return, exposure and market value. Each method fills the shared price cache from the trades and
 * checks that every trade and sell date falls on a market day. It then walks the historical dates,
 * marking open positions to the cached close and booking the realized gain of trades closed that
 * day. Each day's change in gain goes into a ModelPerformanceSeries, which computes the cumulative
 * return, and a second pass sums those changes into a running total per date. The dividend variant
 * also folds dividends paid to date into market value and gain.
 */
using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
namespace MarketData.Generator.GainLoss
{
    public class GainLossGeneratorCum : ITotalGainLossGenerator
    {

        /// <summary>
        /// Used by ValidatePortfolioTrades; the two generator methods create their own local
        /// DateGenerator for the date walk and the market-day checks.
        /// </summary>
        DateGenerator dateGenerator = new DateGenerator();

        /// <summary>
        /// Returns null when any trade or sell date is not a market day, and an empty collection
        /// when an exception is thrown inside the try. Otherwise it returns one item per market day
        /// on which at least one trade is open or closed.
        /// </summary>
        public TotalGainLossCollection GenerateTotalGainLoss(PortfolioTrades portfolioTrades, DateTime? maxDateRef = null)
        {
            DateGenerator dateGenerator = new DateGenerator();
            ModelPerformanceSeries modelPerformanceSeriesInReutrnsOrder = new ModelPerformanceSeries();
            List<TotalGainLossItem> resultSeries = new List<TotalGainLossItem>();

            // step 1: We need to load the prices for all symbols so we global local cache containing all the prices
            LocalPriceCache.GetInstance().Add(portfolioTrades);


            try
            {
                // A single trade dated on a non-market day makes the whole result null rather than
                // just skipping that trade.
                if (!ValidatePortfolioTrades(portfolioTrades))
                    return null;

                DateTime minDate = portfolioTrades.GetMinTradeDate();
                DateTime maxDate = PricingDA.GetLatestDate();
                if (maxDateRef != null)
                    maxDate = maxDateRef.Value;

                // NaN marks that no day has been tallied yet, so the first recorded day takes its
                // whole open gain as its day-over-day change.
                double prevDayProfit = Double.NaN;

                // prevDayProfit carries across iterations, so each day's change depends on the
                // order in which this list yields the dates.
                List<DateTime> historicalDates = dateGenerator.GenerateHistoricalDates(minDate, maxDate);
                foreach (DateTime historicalDate in historicalDates)
                {

                    PortfolioTrades openTradesOnDate = portfolioTrades.GetOpenTradesOn(historicalDate);
                    PortfolioTrades closedTradesOnDate = portfolioTrades.GetClosedTradesOn(historicalDate);
                    // Days where nothing is held or sold, and days the market is closed, add no
                    // item and leave prevDayProfit unchanged.
                    if (openTradesOnDate.Count == 0 && closedTradesOnDate.Count == 0)
                        continue; // no trades on this day

               

                    double totalGainLoss = 0;
                    double closedGainLoss = 0;
                    double totalExposure = 0;
                    double totalMarketValue = 0;

                    // skip days when markets are closed
                    if (!dateGenerator.IsMarketOpen(historicalDate))
                    {
                        continue;
                    }


                    ModelPerformanceItem cumulativePerfItem = new ModelPerformanceItem();
                    // open trades
                    {
                        foreach (PortfolioTrade pt in openTradesOnDate)
                        {
                            // Exposure is the purchase cost of every open trade and is counted
                            // even when no close price is found, whereas gain and market value
                            // skip that trade for the day.
                            totalExposure += pt.Shares * pt.Price;
                            Price priceInfo = LocalPriceCache.GetInstance().GetPrice(pt.Symbol, historicalDate);
                            if (priceInfo == null)
                            {
                                MDTrace.WriteLine(LogLevel.DEBUG,
                                    string.Format("No price for {0} on {1}", pt.Symbol, historicalDate.ToShortDateString()));
                                continue;
                            }
                                
                            // Unrealized gain is (close - buy price) * shares; for example, 10
                            // shares bought at 20 and closing at 25 give 50.
                            totalGainLoss += (priceInfo.Close * pt.Shares) - ((pt.Price * pt.Shares));
                            totalMarketValue += priceInfo.Close * pt.Shares; // market value
                        }
                    }

                    // closed trades
                    {
                        foreach (PortfolioTrade pt in closedTradesOnDate)
                        {
                            // Realized gain of a trade closed on this day, taken from its sell
                            // price; it enters closedGainLoss only for this day and never enters
                            // prevDayProfit.
                            double gainLoss = (pt.SellPrice * pt.Shares) - (pt.Price * pt.Shares);
                            closedGainLoss += gainLoss;
                        }
                    }

                    // populate cumulative perf
                    cumulativePerfItem.Date = historicalDate;
                    cumulativePerfItem.Exposure = totalExposure;
                    cumulativePerfItem.MarketValue = totalMarketValue;
                    // prevDayProfit holds only the previous day's open gain, so the change is
                    // today's open gain minus yesterday's, plus gains realized today. For example,
                    // 100 of open gain yesterday, 0 today and 150 realized today give 0 - 100 +
                    // 150 = 50.
                    cumulativePerfItem.GainLossDOD = (double.IsNaN(prevDayProfit)) ? totalGainLoss : totalGainLoss - prevDayProfit + closedGainLoss;
                    // GainLoss is the day's own open plus realized gain; the running total that is
                    // returned is built from GainLossDOD instead.
                    cumulativePerfItem.GainLoss = totalGainLoss + closedGainLoss;
                    cumulativePerfItem.ClosedPositions = (closedTradesOnDate.Count > 0);
                    modelPerformanceSeriesInReutrnsOrder.Add(cumulativePerfItem);

                    // after tally
                  
                    prevDayProfit = totalGainLoss ;

                }
                

                // now let's calcualte cumulative performance
                modelPerformanceSeriesInReutrnsOrder.CalculatePerformance();

                // By cancellation, summing GainLossDOD over the series gives the latest day's open
                // gain plus the gains realized on every later day. NaN again marks the first item,
                // which starts the sum.
                double runningTotalGainLossDOD = double.NaN;
                foreach (ModelPerformanceItem perfItem in modelPerformanceSeriesInReutrnsOrder)
                {

                    if (double.IsNaN(runningTotalGainLossDOD))
                        runningTotalGainLossDOD = perfItem.GainLossDOD;
                    else
                        runningTotalGainLossDOD += perfItem.GainLossDOD;

                    // The percent column is CumProdMinusOne scaled by 100, read only after
                    // CalculatePerformance has run over the whole series; for example, 0.12
                    // becomes 12.
                    TotalGainLossItem tglItem = new TotalGainLossItem(perfItem.Date, runningTotalGainLossDOD, perfItem.CumProdMinusOne * 100, perfItem.Exposure, perfItem.MarketValue);
                    resultSeries.Add(tglItem);

                }


                TotalGainLossCollection retVal = new TotalGainLossCollection(resultSeries);
                retVal.Sort();
                return retVal;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception: {0}", ex.ToString()));
                // Any failure is logged at debug level and returned as an empty collection, so
                // callers must tell it apart from the null returned by failed validation.
                return new TotalGainLossCollection(new List<TotalGainLossItem>());
            }


        }

        /// <summary>
        /// Follows the same walk as GenerateTotalGainLoss. Here the first date is the minimum
        /// TradeDate found with LINQ and the last is the latest pricing date.
        /// </summary>
        public TotalGainLossCollection GenerateTotalGainLossWithDividends(PortfolioTrades portfolioTrades,
            DividendPayments dividendPayments,
            DateTime? maxDateRef = null)
        {
            DateGenerator dateGenerator = new DateGenerator();
            ModelPerformanceSeries modelPerformanceSeriesInReutrnsOrder = new ModelPerformanceSeries();
            List<TotalGainLossItem> resultSeries = new List<TotalGainLossItem>();

            // step 1: We need to load the prices for all symbols so we global local cache containing all the prices
            LocalPriceCache.GetInstance().Add(portfolioTrades);


            try
            {
                if (!ValidatePortfolioTrades(portfolioTrades))
                    return null;

                DateTime minDate = portfolioTrades.Min(x => x.TradeDate);
                DateTime maxDate = PricingDA.GetLatestDate();

                double prevDayProfit = Double.NaN;

                List<DateTime> historicalDates = dateGenerator.GenerateHistoricalDates(minDate, maxDate);
                foreach (DateTime historicalDate in historicalDates)
                {

                    PortfolioTrades openTradesOnDate = portfolioTrades.GetOpenTradesOn(historicalDate);
                    PortfolioTrades closedTradesOnDate = portfolioTrades.GetClosedTradesOn(historicalDate);
                    if (openTradesOnDate.Count == 0 && closedTradesOnDate.Count == 0)
                        continue; // no trades on this day

                    double totalGainLoss = 0;
                    double closedGainLoss = 0;
                    double totalExposure = 0;
                    double totalMarketValue = 0;

                    // skip days when markets are closed
                    if (!dateGenerator.IsMarketOpen(historicalDate))
                    {
                        continue;
                    }


                    ModelPerformanceItem cumulativePerfItem = new ModelPerformanceItem();
                    // open trades
                    {
                        foreach (PortfolioTrade pt in openTradesOnDate)
                        {
                            totalExposure += pt.Shares * pt.Price;
                            Price priceInfo = LocalPriceCache.GetInstance().GetPrice(pt.Symbol, historicalDate);
                            if (priceInfo == null)
                            {
                                MDTrace.WriteLine(LogLevel.DEBUG,
                                     string.Format("No price for {0} on {1}", pt.Symbol, historicalDate.ToShortDateString()));
                                continue;
                            }

                            totalGainLoss += (priceInfo.Close * pt.Shares) - ((pt.Price * pt.Shares));
                            totalMarketValue += priceInfo.Close * pt.Shares; // market value
                        }
                    }

                    // closed trades
                    {
                        foreach (PortfolioTrade pt in closedTradesOnDate)
                        {
                            double gainLoss = (pt.SellPrice * pt.Shares) - (pt.Price * pt.Shares);
                            closedGainLoss += gainLoss;
                        }
                    }

                    // apply the dividend income to the price returns
                    // ie. just add dividends to the total market value and gain loss
                    double dividendPayentsToDate = dividendPayments.GetDividendPaymentsToDate(historicalDate);
                    // Dividends to date are cumulative, so they sit in each day's totalGainLoss
                    // and in prevDayProfit, and the day-over-day change picks up only dividends
                    // paid since the last tallied day. For example, 30 paid to date yesterday and
                    // 45 today add 15 to today's change.
                    totalMarketValue += dividendPayentsToDate;
                    totalGainLoss +=dividendPayentsToDate;

                    // populate cumulative perf
                    cumulativePerfItem.Date = historicalDate;
                    cumulativePerfItem.Exposure = totalExposure;
                    cumulativePerfItem.MarketValue = totalMarketValue;
                    cumulativePerfItem.GainLossDOD = (double.IsNaN(prevDayProfit)) ? totalGainLoss : totalGainLoss - prevDayProfit + closedGainLoss;
                    cumulativePerfItem.GainLoss = totalGainLoss + closedGainLoss;
                    cumulativePerfItem.ClosedPositions = (closedTradesOnDate.Count > 0);
                    modelPerformanceSeriesInReutrnsOrder.Add(cumulativePerfItem);

                    // after tally
                    prevDayProfit = totalGainLoss ;

                }
                

                // now let's calcualte cumulative performance
                modelPerformanceSeriesInReutrnsOrder.CalculatePerformance();

                double runningTotalGainLossDOD = double.NaN;
                foreach (ModelPerformanceItem perfItem in modelPerformanceSeriesInReutrnsOrder)
                {
                    // The dividend figure stored with each item is looked up again for that item's
                    // date and is already included in its gain and market value.
                    double dividendPayentsToDate = dividendPayments.GetDividendPaymentsToDate(perfItem.Date);
                    if (double.IsNaN(runningTotalGainLossDOD))
                        runningTotalGainLossDOD = perfItem.GainLossDOD ;
                    else
                        runningTotalGainLossDOD += (perfItem.GainLossDOD);

                    TotalGainLossItem tglItem = new TotalGainLossItem(
                        perfItem.Date,
                        runningTotalGainLossDOD,
                        perfItem.CumProdMinusOne * 100,
                        perfItem.Exposure,
                        perfItem.MarketValue,
                        dividendPayentsToDate);
                    resultSeries.Add(tglItem);

                }


                TotalGainLossCollection retVal = new TotalGainLossCollection(resultSeries);
                retVal.Sort();
                return retVal;
            }
            catch (Exception ex)
            {
                MDTrace.WriteLine(LogLevel.DEBUG, string.Format("Exception: {0}", ex.ToString()));
                return new TotalGainLossCollection(new List<TotalGainLossItem>());
            }


        }

        /// <summary>
        /// Returns true for an empty set. Each trade's TradeDate and SellDate are both checked, and
        /// the first date that IsMarketOpen rejects ends the check with false.
        /// </summary>
        public bool ValidatePortfolioTrades(PortfolioTrades portfolioTrades)
        {
            foreach (PortfolioTrade pt in portfolioTrades)
            {
                if (!dateGenerator.IsMarketOpen(pt.TradeDate))
                    return false;
                if (!dateGenerator.IsMarketOpen(pt.SellDate))
                    return false;
            }

            return true;

        }





    }
}
