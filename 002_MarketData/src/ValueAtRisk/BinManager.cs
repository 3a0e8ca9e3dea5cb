using System;
using System.Collections.Generic;
using System.Linq;


namespace MarketData.ValueAtRisk
{
    public class BinItem<T>
    {
        private double binValue;
        private long binCount;
        T binObject;

        public BinItem(double binValue)
        {
            binCount = 0;
            this.binValue = binValue;
            binObject = default(T);
        }

        public BinItem(double binValue, T binObject)
        {
            binCount = 0;
            this.binValue = binValue;
            this.binObject = binObject;
        }

        public double BinValue { get { return binValue; } set { binValue = value; } }
        public long BinCount { get { return binCount; } set { binCount = value; } }
        public T BinObject { get { return binObject; } set { binObject = value; } }
    }

    /// <summary>
    /// Required when the items are included along with the bins. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BinResult<T>
    {
        public double Value { get; private set; }
        public T Item { get; private set; }

        public BinResult()
        {
        }

        public BinResult(double value, T item)
        {
            Value = value;
            Item = item;
        }
    }

    /// <summary>
    /// Histogram-based percentile. Bins are lower edges spaced evenly from the sample minimum to
    /// its maximum. Not thread safe: each call resets the shared bin list and sample count.
    /// </summary>
    public class BinManager<T>
    {
        List<BinItem<T>> binItems;
        long binCount;
        long samples;

        public BinManager(long binCount = 100)
        {
            this.binCount = binCount;
            InitializeBins();
        }

        /// <summary>
        /// Bin values is an array of values.
        /// Bin items is a parallel list of items that match the values.
        /// The value can be used as sorting and the percentile value to get it.
        /// The items are returned for the matching value.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="items"></param>
        /// <param name="percentile"></param>
        /// <returns></returns>
        public BinResult<T> GetVaRReturn(double [] values,List<T> items, double percentile)
        {
            // Each value is paired with items[idx], so items must be at least as long as values.
            double minValue = double.NaN;
            double maxValue = double.NaN;
            double binDelta = double.NaN;

            T objRet = default(T);

            InitializeBins();
            GetMinMax(ref minValue, ref maxValue, values);

            //
            // Create the bins.
            //
            binDelta = (maxValue - minValue) / binCount;

            //
            // Increment by the bin delta.
            //
            for (double idx = minValue; idx < maxValue; idx += binDelta)
            {
                binItems.Add(new BinItem<T>(idx));
            }

            //
            // Iterate over the values and add them to the bins.
            //
            for (int idx = 0; idx < values.Length; idx++)
            {
                AddValueToBin(values[idx]);
                // A bin keeps only the last item added to it, so the returned item is one sample
                // from the bin, not a chosen one.
                AddObjectToBin(values[idx], items[idx]);
            }

            //
            // Calculate percentage of distribution by multiplying
            // the total samples by the percentile.
            //
            double percentageOfDistribution = samples - (samples * (percentile / 100.0));

            // At least one sample always stays in the tail, so a percentile of 100 still picks the
            // first bin that is not empty.
            if (percentageOfDistribution < 1) percentageOfDistribution = 1;

            //
            // Iterate over the bins and find the value within the bin
            // that matches the percentile.
            //
            long totalBinCount = 0;
            double valueAtDistribution = 0.0;
            for (int idx = 0; idx < binItems.Count; idx++)
            {
                BinItem<T> binItem = binItems[idx];
                totalBinCount += binItem.BinCount;
                valueAtDistribution = binItem.BinValue;
                objRet = binItem.BinObject;

                // A strict greater-than is used, so a count that exactly equals the target moves
                // on to the next bin.
                if (totalBinCount > percentageOfDistribution)
                {
                    break;
                }
            }

            return new BinResult<T>(valueAtDistribution, objRet);
        }

        /// <summary>
        /// Same bin walk as the overload above, without items. Empty values leave min and max as
        /// NaN, so no bins are made and 0 is returned.
        /// </summary>
        public double GetVaRReturn(double[] values, double percentile)
        {
            double minValue = double.NaN;
            double maxValue = double.NaN;
            double binDelta = double.NaN;

            InitializeBins();
            GetMinMax(ref minValue, ref maxValue, values);

            //
            // Create the bins.
            //
            binDelta = (maxValue - minValue) / binCount;

            //
            // Increment by the bin delta.
            //
            for (double idx = minValue; idx < maxValue; idx += binDelta)
            {
                binItems.Add(new BinItem<T>(idx));
            }

            //
            // Iterate over the values and add them to the bins.
            //
            for (int idx = 0; idx < values.Length; idx++)
            {
                AddValueToBin(values[idx]);
            }

            //
            // Calculate percentage of distribution by multiplying
            // the total samples by the percentile.
            //
            double percentageOfDistribution = samples - (samples * (percentile / 100.0));

            if (percentageOfDistribution < 1) percentageOfDistribution = 1;

            //
            // Iterate over the bins and find the value within the bin
            // that matches the percentile.
            //
            long totalBinCount = 0;
            double valueAtDistribution = 0.0;
            for (int idx = 0; idx < binItems.Count; idx++)
            {
                BinItem<T> binItem = binItems[idx];
                totalBinCount += binItem.BinCount;
                valueAtDistribution = binItem.BinValue;

                if (totalBinCount > percentageOfDistribution)
                {
                    break;
                }
            }

            return valueAtDistribution;
        }

        /// <summary>
        /// This gets the min and max value in the input double array.
        /// It is assumed that the list has no NaN or Blank elements.
        /// </summary>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="values"></param>
        private static void GetMinMax(ref double minValue, ref double maxValue, double[] values)
        {
            int idx = 0;

            while (idx < values.Length)
            {
                double value = values[idx];

                if (0 == idx)
                {
                    minValue = maxValue = value;
                }
                else
                {
                    if (value > maxValue) maxValue = value;
                    if (value < minValue) minValue = value;
                }

                idx++;
            }
        }

        /// <summary>
        /// Adds the value, incrementally, to the bin.
        /// </summary>
        /// <param name="value"></param>
        private void AddValueToBin(double value)
        {
            bool foundBin = false;

            samples++;

            //
            // Iterate over the passed bin items, use the upper
            // bound to set the found bin counter.  This will find the
            // closest upper bound bin and this is the counter that
            // counts the internal bin item counts.
            //
            for (int idx = 0; idx < binItems.Count; idx++)
            {
                BinItem<T> binItem = binItems[idx];

                // A value counts in the first bin whose stored value is at or above it. Since the
                // stored values are lower edges, the minimum lands in bin 0, and a value just
                // above an edge lands in the next bin.
                if (value <= binItem.BinValue)
                {
                    binItem.BinCount++;
                    foundBin = true;
                    break;
                }
            }

            //
            // if the bin was not found then the last item goes in the
            // last bin.
            //
            if (false == foundBin && binItems.Count > 0)
            {
                binItems[binItems.Count - 1].BinCount++;
            }
        }

        /// <summary>
        /// Adds the item to the bin that matches the value.
        /// </summary>
        /// <param name="value"></param>
        private void AddObjectToBin(double value, T item)
        {
            bool foundBin = false;

            //
            // Iterate over the passed bin items, use the upper
            // bound to find the closest upper bound bin and store
            // the item in it.
            //
            for (int idx = 0; idx < binItems.Count; idx++)
            {
                BinItem<T> binItem = binItems[idx];

                if (value <= binItem.BinValue)
                {
                    binItem.BinObject = item;
                    foundBin = true;
                    break;
                }
            }

            //
            // if the bin was not found then the last item goes in the
            // last bin.
            //
            if (false == foundBin && binItems.Count > 0)
            {
                binItems[binItems.Count - 1].BinObject = item;
            }
        }

        private void InitializeBins()
        {
            binItems = new List<BinItem<T>>();
            samples = 0;
        }
    }

    /// <summary>
    /// Holdings collection; weights are each market value over the total, so they add up to 1 when
    /// the total is not 0.
    /// </summary>
    public class PortfolioHoldings : List<PortfolioHolding>
    {
        public PortfolioHoldings()
        {
        }

        public void SetReturnDays (int days)
        {
            for (int idx = 0; idx < this.Count; idx++)
            {
                PortfolioHolding portfolioHolding = this[idx];
                portfolioHolding.SetReturnDays(days);
            }
        }

        public double GetMarketValue()
        {
            return this.Select(portfolioHolding => portfolioHolding.MarketValue).Sum();
        }

        public void UpdateDayCount(int dayCount)
        {
            for (int idx = 0; idx < this.Count; idx++)
            {
                PortfolioHolding portfolioHolding = this[idx];
                // Refetches dayCount+1 prices so that dayCount returns can be made.
                // Prices[0].Close is used as the current price, and empty price data gives a market value of 0.
                portfolioHolding.Prices = MarketData.DataAccess.PricingDA.GetPrices(portfolioHolding.Symbol, portfolioHolding.AsOf, dayCount + 1);
                portfolioHolding.MarketValue = 0 == portfolioHolding.Prices.Count ? 0.0 : portfolioHolding.Prices[0].Close * portfolioHolding.Shares;
            }

            double totalMarketValue = this.Select(portfolioHolding => portfolioHolding.MarketValue).Sum();
            // With no zero check here, a total of 0 gives NaN or infinity weights.
            ForEach(portfolioHolding => new Action(() => { portfolioHolding.Weight = portfolioHolding.MarketValue / totalMarketValue; })());
        }

        /// <summary>
        /// Builds holdings from the trades, one per symbol.
        /// </summary>
        /// <param name="portfolioTrades"></param>
        /// <param name="dayCount"></param>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public static PortfolioHoldings GetPortfolioHoldings(MarketData.MarketDataModel.PortfolioTrades portfolioTrades, int dayCount, DateTime startDate)
        {
            if (null == portfolioTrades ||
                0 == portfolioTrades.Count)
                return null;

            PortfolioHoldings holdings = new PortfolioHoldings();
            // Trades are grouped by symbol. Shares are summed with their sign, so offsetting
            // trades can leave 0 shares.
            List<string> symbols = portfolioTrades.Select(portfolioTrade => portfolioTrade.Symbol).Distinct().ToList();

            for (int idx = 0; idx < symbols.Count; idx++)
            {
                string symbol = symbols[idx];

                List<MarketData.MarketDataModel.PortfolioTrade> portfolioHoldingTrades = portfolioTrades.Where(portfolioTrade => portfolioTrade.Symbol.Equals(symbol)).ToList();

                double totalShares = portfolioHoldingTrades.Select(portfolioTrade => portfolioTrade.Shares).Sum();
                // Exposure is the cost basis, the sum of shares times the trade price. For
                // example, 10 at 5 plus 10 at 7 gives 120.
                double totalExposure = portfolioHoldingTrades.Select(portfolioTrade => portfolioTrade.Shares * portfolioTrade.Price).Sum();

                //
                // Get prices for the instrument.
                //
                PortfolioHolding portfolioHolding = new PortfolioHolding();
                portfolioHolding.Symbol = symbol;
                portfolioHolding.Shares = totalShares;
                // The Prices setter works out the returns at once, so it runs before the null
                // check below. A null price list will throw inside the setter.
                portfolioHolding.Prices = MarketData.DataAccess.PricingDA.GetPrices(symbol, startDate, dayCount + 1);
                portfolioHolding.Weight = 0.0;
                
                if (null == portfolioHolding.Prices || 0 == portfolioHolding.Prices.Count)
                {
                    portfolioHolding.MarketValue = 0.0;
                }
                else
                {
                    portfolioHolding.MarketValue = portfolioHolding.Prices[0].Close * totalShares; 
                }
                portfolioHolding.Exposure = totalExposure;
                portfolioHolding.AsOf = startDate;
                
                holdings.Add(portfolioHolding);
            }

            //
            // Calculate holding weight.
            //
            double totalMarketValue = holdings.Select(portfolioHolding => portfolioHolding.MarketValue).Sum();
            double totalPortfolioExposure = holdings.Select(portfolioHolding => portfolioHolding.Exposure).Sum();

            // Weights are set only when the total is not 0; otherwise they stay at 0 and WeightExp
            // keeps its default.
            if (0 != totalMarketValue)
                holdings.ForEach(portfolioHolding => new Action(() => { portfolioHolding.Weight = portfolioHolding.MarketValue / totalMarketValue; })());
            
            if (0 != totalPortfolioExposure)
                holdings.ForEach(portfolioHolding => new Action(() => { portfolioHolding.WeightExp = portfolioHolding.Exposure / totalPortfolioExposure;  })());

            return holdings;
        }
    }

    /// <summary>
    /// Stores instrument units, shares, and the price prices. ish.
    /// </summary>
    public class PortfolioHolding
    {
        string symbol;
        DateTime asOf;
        double shares;
        double weight;
        double weightExp;
        double marketValue;
        double exposure;
        MarketData.MarketDataModel.Prices prices;

        int returnDays = 1;
        double[] returns = null;

        double contribution;
        DateTime contributionDate;

        public PortfolioHolding()
        {
        }

        /// <summary>
        /// Copy constructor. The prices and returns arrays are shared with the source, not copied.
        /// </summary>
        public PortfolioHolding(PortfolioHolding portfolioHolding)
        {
            prices = portfolioHolding.prices;
            shares = portfolioHolding.shares;
            symbol = portfolioHolding.symbol;
            weight = portfolioHolding.weight;
            marketValue = portfolioHolding.marketValue;
            weightExp = portfolioHolding.weightExp;
            exposure = portfolioHolding.exposure;
            returnDays = portfolioHolding.returnDays;
            returns = portfolioHolding.returns;
            asOf = portfolioHolding.AsOf;
            contribution = portfolioHolding.contribution;
            contributionDate = portfolioHolding.contributionDate;
        }

        public string Symbol { get { return symbol; } set { symbol = value; } }

        public DateTime AsOf { get { return asOf; } set { asOf = value; } }

        public double Shares { get { return shares; } set { shares = value; } }

        public double Contribution { get { return contribution; } set { contribution = value; } }

        public DateTime ContributionDate { get { return contributionDate; } set { contributionDate = value; } }

        /// <summary>
        /// Returns are worked out again only when the period changes. Prices must already be set,
        /// or this throws.
        /// </summary>
        public void SetReturnDays(int days)
        {
            if (returnDays == days) return;

            returnDays = days;
            returns = prices.GetReturnsAsDoubleArray(returnDays);
        }

        public MarketData.MarketDataModel.Prices Prices
        {
            get
            {
                return prices;
            }
            // Setting prices always replaces the returns, using the current returnDays, so set
            // SetReturnDays before or after as needed.
            set
            {
                prices = value;

                //
                // Fill out returns.
                //
                returns = prices.GetReturnsAsDoubleArray(returnDays);
            }
        }

        public double Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }

        public double WeightExp
        {
            get
            {
                return weightExp;
            } set
            {
                weightExp = value;
            }
        }

        public double[] Returns
        {
            get
            {
                return returns;
            }
        }

        public double MarketValue
        {
            get
            {
                return marketValue;
            }
            set
            {
                marketValue = value;
            }
        }

        public double Exposure
        {
            get
            {
                return exposure;
            }
            set
            {
                exposure = value;
            }
        }
    }
}
