/*
 * Holds dividend payments and answers two kinds of query: the total paid up to a date, and
 * narrowed collections holding only chosen accounts or symbols.
 */
using MarketData.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class DividendPayments : List<DividendPayment>
    {
        public DividendPayments() { }

        public DividendPayments(List<DividendPayment> dividendPayments)
        {
            foreach (DividendPayment dividendPayment in dividendPayments) Add(dividendPayment);
        }

        /// <summary>
        /// Sums Amount over payments dated on or before date, comparing full DateTime values
        /// including time; an empty collection gives 0.
        /// </summary>
        public double GetDividendPaymentsToDate(DateTime date)
        {
            double total = this.Cast<DividendPayment>().Where(dividendPayment => dividendPayment.PaymentDate <= date).Select(dividendPayment => dividendPayment.Amount).Sum();
            return total;
        }

        /// <summary>
        /// A null filter returns this same instance, not a copy. Otherwise the comma-separated
        /// names from Utility.ToList must match Account exactly, using ordinal, case-sensitive
        /// string Equals.
        /// </summary>
        public DividendPayments FilterAccounts(string filterAccounts)
        {
            if (null == filterAccounts) return this;

            List<string> accountsToInclude = Utility.ToList(filterAccounts,',');
            DividendPayments dividendPayments = new DividendPayments(this.Cast<DividendPayment>().Where(dividendPayment => accountsToInclude.Any(x => x.Equals(dividendPayment.Account))).ToList());
            return dividendPayments;
        }
        /// <summary>
        /// Same rule as FilterAccounts, matched against Symbol instead of Account.
        /// </summary>
        public DividendPayments FilterSymbols(string filterSymbols)
        {
            if (null == filterSymbols) return this;
            List<string> symbolsToInclude = Utility.ToList(filterSymbols,',');
            DividendPayments dividendPayments = new DividendPayments(this.Cast<DividendPayment>().Where(dividendPayment => symbolsToInclude.Any(x => x.Equals(dividendPayment.Symbol))).ToList());
            return dividendPayments;
        }

    }
}
