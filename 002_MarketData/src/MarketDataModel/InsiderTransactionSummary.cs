using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// The net number of shares insiders of a symbol acquired (positive) or disposed on one transaction date.
    /// </summary>
    public class InsiderTransactionSummary
    {
        public InsiderTransactionSummary() { }
        public string Symbol { get; set; }
        public DateTime TransactionDate { get; set; }
        public double NumberOfSharesAcquiredDisposed { get; set; }
    }
}
