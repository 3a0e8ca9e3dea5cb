/*
 * A plain record of one insider filing row. The count and the price start as NaN, so an unset
 * amount can be told from a real zero. The dates start at DateTime.MinValue and the strings at
 * null unless set.
 */
using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// One row of an insider's SEC filing (InsiderTransaction table); Form, SECAccessionNumber and FormRowNumber identify it.
    /// </summary>
    public class InsiderTransaction
    {
        public InsiderTransaction() { }
        public string Symbol { get; set; }
        public DateTime FilingDate { get; set; }
        public DateTime TransactionDate { get; set; }
        public string InsiderName { get; set; }
        public string OwnershipType { get; set; }
        public string Securities { get; set; }
        public string NatureOfTransaction { get; set; }
        public double NumberOrValueAcquiredDisposed { get; set; } = double.NaN;
        public double Price { get; set; } = double.NaN;
        public string Form { get; set; }
        public string SECAccessionNumber { get; set; }
        public string FormRowNumber { get; set; }
        public DateTime Modified { get; set; }
    }
}
