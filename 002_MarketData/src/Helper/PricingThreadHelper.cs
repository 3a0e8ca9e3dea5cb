/*
 * Carries a symbol, its completion event and optional pricing-date, start-date and time-zone
 * values to a pricing worker; the three constructors differ in which of these they set.
 */
using System;
using MarketData.Utils;

namespace MarketData.Helper
{
    public class PricingThreadHelper : ThreadHelper
    {
        DateTime? startDate = null;
        /// <summary>
        /// Keeps this initializer value only when the first constructor is used, because the other
        /// two replace it.
        /// </summary>
        DateTime pricingDate = new DateTime(9999, 12, 31);
        TimeZoneHelper timeZoneInfo = null;
        public PricingThreadHelper(string symbol, System.Threading.ManualResetEvent resetEvent)
        {
            this.Symbol = symbol;
            this.ResetEvent = resetEvent;
        }
        public PricingThreadHelper(string symbol, DateTime pricingDate, System.Threading.ManualResetEvent resetEvent)
        {
            this.Symbol = symbol;
            this.pricingDate = pricingDate;
            this.ResetEvent = resetEvent;
            timeZoneInfo = new TimeZoneHelper(pricingDate);
        }
        /// <summary>
        /// A call with only a symbol and an event binds to the first constructor, because C#
        /// prefers an overload that needs no default argument, so this one runs only when a
        /// startDate argument is supplied.
        /// </summary>
        public PricingThreadHelper(string symbol, System.Threading.ManualResetEvent resetEvent, DateTime? startDate = null)
        {
            this.Symbol = symbol;
            this.pricingDate = DateTime.Now;
            this.startDate = startDate;
            this.ResetEvent = resetEvent;
        }

        public TimeZoneHelper TimeZoneInfo => timeZoneInfo;

        public DateTime PricingDate => pricingDate;

        public DateTime? StartDate => startDate;
    }
}
