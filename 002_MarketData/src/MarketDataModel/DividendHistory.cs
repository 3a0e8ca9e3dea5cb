/*
 * Holds dividend records for symbols and checks whether a history shows payments in consecutive
 * calendar months.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class DivExDateItem
    {
        public DivExDateItem()
        {

        }
        public String Symbol { get; set; }

        public DateTime DivExDate { get; set; }
    }
    public class DividendHistory : List<DividendHistoryItem>
    {
        public DividendHistory() : base()
        {
        }

        public DividendHistory(List<DividendHistoryItem> items) : base()
        {
            foreach (DividendHistoryItem divExDateItem in items)
                this.Add(divExDateItem);
        }

        /// <summary>
        /// Expects the list newest first. Starting at the first item's ex-date, each step goes back
        /// one month, and the next item must fall in that month. Only the month number is compared,
        /// not the year or day. Example with 2 required: ex-dates Mar 15, Feb 14, Jan 16 give true.
        /// An empty list, or fewer than required+1 items, gives false; zero required with one item
        /// gives true.
        /// </summary>
        public bool HasConsecutivePayments(int requiredConsecutiveMonths)
        {
            if (0 == this.Count || this.Count < requiredConsecutiveMonths + 1)
                return false;

            MarketData.Utils.DateGenerator dateGen = new Utils.DateGenerator();

            // Current payment date
            DateTime payDate = this[0].DivExDate;

            for (int i = 1; i < requiredConsecutiveMonths + 1; i++)
            {
                // Go back one month
                payDate = payDate.AddMonths(-1);
                int month = payDate.Month;
                if (!month.Equals(this[i].DivExDate.Month))
                    return false; 
            }
            return true;
        }
    }
    public class DividendHistoryItem
    {
        public DividendHistoryItem()
        {

        }
        public String Symbol { get; set; }

        public String DividendType { get; set; }

        public Nullable<Double> CashAmount { get; set; }

        public Nullable<DateTime> DeclarationDate { get; set; }

        public Nullable<DateTime> RecordDate { get; set; }

        public Nullable<DateTime> PaymentDate { get; set; }

        public DateTime DivExDate { get; set; }

        public DateTime Modified { get; set; }
    }
}
