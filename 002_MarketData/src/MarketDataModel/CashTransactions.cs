/*
 * Holds cash ledger rows: CashTransactions is a plain list of CashTransaction records, each with
 * an account, a transaction date, a description, credit and debit amounts and a balance value.
 */
using System;
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class CashTransactions : List<CashTransaction>
    {
        public CashTransactions()
        {
        }
    }

    public class CashTransaction
    {
        public CashTransaction() : base()
        {
        }

        public string Account { get; set; }
        public DateTime TransactionDate { get; set; }
        public string Description { get; set; }
        public double Credit { get; set; }
        public double Debit { get; set; }
        public double Balance { get; set; }
    }
}
