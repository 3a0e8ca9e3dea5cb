/*
 * Holds one named curve for a pricing date with its list of tenors, and offers lookup of a tenor's
 * value by name and removal of tenors named in a comma-separated string.
 */
using System;
using System.Collections.Generic;

namespace MarketData.Generator.TermStructure
{
    public class CurveData
    {
        public CurveData()
        { }

        public string CurveName { get; set; }
        public DateTime PricingDate { get; set; }
        public Tenors CurveTenors { get; set; }

        public string GetTenorValue(string tenorName)
        {
            try
            {
                // Matches on Item with Equals, so the name must match exactly; a missing tenor, or
                // any exception such as CurveTenors being null, returns null.
                int idx = CurveTenors.FindIndex(x => x.Item.Equals(tenorName));
                if (-1 != idx && idx < CurveTenors.Count)
                    return CurveTenors[idx].Value;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void RemoveTenors(string strTenors) //1M,3M,6M
        {
            // The string is split on commas without trimming, so each piece, spaces included, is
            // passed to Remove as it is.
            string[] aTenors = strTenors.Split(',');
            foreach (string tenor in aTenors)
            {
                CurveTenors.Remove(tenor);
            }
        }
    }
}
