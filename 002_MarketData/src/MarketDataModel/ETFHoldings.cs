/*
 * Records which holdings each ETF contains, with a percentage of assets and a modified date, plus
 * a list that can report the distinct ETF symbols among its rows.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class ETFHoldings : List<ETFHolding>
    {
        /// <summary>
        /// Removes duplicates by exact ETFSymbol text through a dictionary, so "ABC" and "abc"
        /// count as two symbols. A null ETFSymbol makes ContainsKey throw ArgumentNullException.
        /// The result order follows the dictionary's enumeration of its values.
        /// </summary>
        public List<String> GetETFSymbols()
        {
            Dictionary<string, string> etfSymbols = new Dictionary<string, string>();
            for (int i = 0; i < this.Count; i++)
            {
                ETFHolding holding = this[i];
                if (!etfSymbols.ContainsKey(holding.ETFSymbol))
                    etfSymbols.Add(holding.ETFSymbol, holding.ETFSymbol);
            }
            return new List<string>(etfSymbols.Values);
        }
    }

    public class ETFHolding 
    {
        public ETFHolding()
        {
        }

        private string etfSymbol;
        private string holdingSymbol;
        private string holdingSymbolShareClass;
        private string holdingCompanyName;
        private double percentOfAssets;
        private DateTime modified;

        public string ETFSymbol
        {
            get { return etfSymbol; }
            set { etfSymbol = value; }
        }

        public string HoldingSymbol
        {
            get { return holdingSymbol; }
            set { holdingSymbol = value; }
        }

        public string HoldingSymbolShareClass
        {
            get { return holdingSymbolShareClass; }
            set { holdingSymbolShareClass = value; }
        }

        public string HoldingCompanyName
        {
            get { return holdingCompanyName; }
            set { holdingCompanyName = value; }
        }

        /// <summary>
        /// Stored as given; neither the range nor the total across holdings is checked.
        /// </summary>
        public double PercentOfAssets
        {
            get { return percentOfAssets; }
            set { percentOfAssets = value; }
        }

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }
    }
}
