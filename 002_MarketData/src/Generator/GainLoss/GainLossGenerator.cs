using MarketData.Cache;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.MarketDataModel.GainLoss;
using MarketData.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace MarketData.Generator.GainLoss
{
    /// <summary>
    /// Old method that I didn't like, I didn't think it really represented the sum actually owned
    /// </summary>
    public class GainLossGenerator : ITotalGainLossGenerator
    {
        /// <summary>
        /// The older approach sums the Total* helper values over all trades on or before each date,
        /// so realized trades keep contributing after their sale.
        /// </summary>
        public GainLossGenerator() { }

        public TotalGainLossCollection GenerateTotalGainLoss(
            PortfolioTrades portfolioTrades, 
            DateTime? maxDateRef = null)
        {
            // A null or empty portfolio gives null, not an empty collection.
            if (portfolioTrades == null || portfolioTrades.Count == 0)
                return null;

            // step 1: We need to load the prices for all symbols so we global local cache containing all the prices
            LocalPriceCache.GetInstance().Add(portfolioTrades);

            DateTime minDate = portfolioTrades.GetMinTradeDate();
            DateTime maxDate = PricingDA.GetLatestDate();
            if (maxDateRef != null)
                maxDate = maxDateRef.Value;

            Dictionary<DateTime, TotalGainLossItem> results = new Dictionary<DateTime, TotalGainLossItem>();
            DateGenerator dg = new DateGenerator();
            // Arguments are passed max first and the list is walked from the end, unlike the Cum
            // generator; results go into a dictionary keyed by date, so a date appearing twice
            // would throw on Add.
            List<DateTime> historicalDates = dg.GenerateHistoricalDates(maxDate, minDate);
            for (int i = historicalDates.Count - 1; i >= 0; i--)
            {
                DateTime dt = historicalDates[i];
                double totalGainLoss = 0;
                double totalExposure = 0;
                double totalCostBasis = 0;
                double totalMarketValue = 0;

                // key, is get all trades on or before, and then look up the price for the date

                PortfolioTrades tradesOnOrBefore = portfolioTrades.GetTradesOnOrBefore(dt);

                if (tradesOnOrBefore == null || tradesOnOrBefore.Count == 0)
                {
                    // Dates before the first trade still get a zero row, so the series covers the
                    // whole range.
                    results.Add(dt, new TotalGainLossItem(dt, 0, 0, 0, 0));
                }
                else
                {
                    foreach (PortfolioTrade pt in tradesOnOrBefore)
                    {
                        // what we pay
                        // if it's closed then Sell Date and Price or required attributes, else only Sell Date
                        // if not it will stop us at the sell date with null data
                        double? gainLoss = GainLossHelper.GetTotalGainLoss(dt, pt);
                        double? costBasis = GainLossHelper.GetTotalCostBasis(dt, pt);
                        double? marketValue = GainLossHelper.GetTotalMarketValue(dt, pt);
                        double? exposure = GainLossHelper.GetTotalExposure(dt, pt);

                        // A trade missing any of gain, cost or market value, usually because it
                        // has no price that day, is dropped completely, so the totals stay
                        // consistent with each other. The HasValue checks below are then always
                        // true.
                        if (!gainLoss.HasValue || !costBasis.HasValue || !marketValue.HasValue)
                        {
                            continue;
                        }

                        if (gainLoss.HasValue)
                            totalGainLoss += gainLoss.Value;
                        if (exposure.HasValue)
                            totalExposure += exposure.Value;
                        if (costBasis.HasValue)
                            totalCostBasis += costBasis.Value;
                        if (marketValue.HasValue)
                            totalMarketValue += marketValue.Value;


                    }

                    TotalGainLossItem tgl = null;

                    double gainLossPercent = 0;
                    if (0 != totalCostBasis)
                        gainLossPercent = ((totalMarketValue - totalCostBasis) / totalCostBasis) * 100;
                    tgl = new TotalGainLossItem(dt, totalGainLoss, gainLossPercent, totalExposure, totalMarketValue);

                    results.Add(dt, tgl);
                }
            }

            TotalGainLossCollection retVal = new TotalGainLossCollection(results.Values);
            retVal.Sort();
            return retVal;

        }
        /// <summary>
        /// Same as GenerateTotalGainLoss, with dividends to date added before the percent is
        /// computed, so they raise the percent return.
        /// </summary>
        public TotalGainLossCollection GenerateTotalGainLossWithDividends(
            PortfolioTrades portfolioTrades,
            DividendPayments dividendPayments,
            DateTime? maxDateRef = null)
        {
            if (portfolioTrades == null || portfolioTrades.Count == 0)
                return null;

            // step 1: We need to load the prices for all symbols so we global local cache containing all the prices
            LocalPriceCache.GetInstance().Add(portfolioTrades);

            DateTime minDate = portfolioTrades.GetMinTradeDate();
            DateTime maxDate = PricingDA.GetLatestDate();
            if (maxDateRef != null)
                maxDate = maxDateRef.Value;

            Dictionary<DateTime, TotalGainLossItem> results = new Dictionary<DateTime, TotalGainLossItem>();
            DateGenerator dg = new DateGenerator();
            List<DateTime> historicalDates = dg.GenerateHistoricalDates(maxDate, minDate);
            for (int i = historicalDates.Count - 1; i >= 0; i--)
            {
                DateTime dt = historicalDates[i];
                double totalGainLoss = 0;
                double totalExposure = 0;
                double totalCostBasis = 0;
                double totalMarketValue = 0;

                // key, is get all trades on or before, and then look up the price for the date

                PortfolioTrades tradesOnOrBefore = portfolioTrades.GetTradesOnOrBefore(dt);
             
                if (tradesOnOrBefore == null || tradesOnOrBefore.Count == 0)
                {
                    results.Add(dt, new TotalGainLossItem(dt, 0, 0, 0, 0));
                }
                else
                {
                    foreach (PortfolioTrade pt in tradesOnOrBefore)
                    {
                        // what we pay
                        // if it's closed then Sell Date and Price or required attributes, else only Sell Date
                        // if not it will stop us at the sell date with null data
                        double? gainLoss = GainLossHelper.GetTotalGainLoss(dt, pt);
                        double? costBasis = GainLossHelper.GetTotalCostBasis(dt, pt);
                        double? marketValue = GainLossHelper.GetTotalMarketValue(dt, pt);
                        double? exposure = GainLossHelper.GetTotalExposure(dt, pt);

                        if (!gainLoss.HasValue || !costBasis.HasValue || !marketValue.HasValue)
                        {
                            continue;
                        }

                        if (gainLoss.HasValue)
                            totalGainLoss += gainLoss.Value;
                        if (exposure.HasValue)
                            totalExposure += exposure.Value;
                        if (costBasis.HasValue)
                            totalCostBasis += costBasis.Value;
                        if (marketValue.HasValue)
                            totalMarketValue += marketValue.Value;


                    }

                    TotalGainLossItem tgl = null;
                    double gainLossPercent = 0;
                    // This is a cumulative figure, not a daily one, so it must not be summed
                    // across dates.
                    double dividendTotal = dividendPayments.GetDividendPaymentsToDate(dt);
                    totalMarketValue += dividendTotal;
                    totalGainLoss += dividendTotal;
                    if (0 != totalCostBasis)
                        gainLossPercent = ((totalMarketValue - totalCostBasis) / totalCostBasis) * 100;
                    tgl = new TotalGainLossItem(dt, totalGainLoss, gainLossPercent, totalExposure, totalMarketValue, dividendTotal);

                    results.Add(dt, tgl);
                }
            }

            TotalGainLossCollection retVal = new TotalGainLossCollection(results.Values);
            retVal.Sort();
            return retVal;

        }
    }
}
