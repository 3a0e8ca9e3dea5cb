/*
 * Describes one security's profile, plus a list type to hold many of them. Most members are plain
 * get/set pairs. Two members derive values: IsEquity tests the security type text, and
 * PricingSourceEnum turns the write-only pricing source string into an EnumPricingSource value.
 * Only the two PRICING_SOURCE strings map to a named source; anything else maps to UNKNOWN.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class CompanyProfiles : List<CompanyProfile>
    {
        public CompanyProfiles() : base()
        {
        }
    }
    public class CompanyProfile
    {
        /// <summary>
        /// PricingSourceEnum compares the stored pricing source against these two fields each time
        /// it is read.
        /// </summary>
        public static string PRICING_SOURCE_YAHOO = "YAHOO";
        public static string PRICING_SOURCE_BIGCHARTS = "BIGCHARTS";
        public enum EnumPricingSource { YAHOO, BIGCHARTS, UNKNOWN };
        private string symbol;
        private string industry;
        private string sector;
        private string securityType;
        private string companyName;
        private string description;
        private string pricingSource;
        private bool canRollPrevious;
        private bool freezePricing;

        public CompanyProfile()
        {

        }
        public string Industry
        {
            get { return industry; }
            set { industry = value; }
        }
        public string Sector
        {
            get { return sector; }
            set { sector = value; }
        }
        public string SecurityType
        {
            get { return securityType; }
            set { securityType = value; }
        }
        public bool IsEquity
        {
            // This is an exact, case-sensitive match: "EQUITY" gives true, while "Equity" or a
            // null type gives false.
            get { return null != this.SecurityType && this.SecurityType.Equals("EQUITY"); }
        }
        public string CompanyName
        {
            get { return companyName; }
            set { companyName = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }
        public string PricingSource
        {
            // Write-only; the stored text can be read back only through PricingSourceEnum.
            set { pricingSource = value; }
        }

        public bool CanRollPrevious
        {
            get { return canRollPrevious; }
            set { canRollPrevious = value; }
        }

        public bool FreezePricing
        {
            get { return freezePricing; }
            set { freezePricing = value; }
        }

        public EnumPricingSource PricingSourceEnum
        {
            // String.Equals here is case-sensitive: "YAHOO" maps to YAHOO and "BIGCHARTS" to
            // BIGCHARTS, while null, empty or other text such as "yahoo" maps to UNKNOWN.
            get
            {
                if (null == pricingSource)
                    return EnumPricingSource.UNKNOWN;
                if (pricingSource.Equals(PRICING_SOURCE_YAHOO))
                    return EnumPricingSource.YAHOO;
                if (pricingSource.Equals(PRICING_SOURCE_BIGCHARTS))
                    return EnumPricingSource.BIGCHARTS;
                return EnumPricingSource.UNKNOWN;
            }
        }

    }
}
