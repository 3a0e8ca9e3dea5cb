/*
 * One dividend payment: the account and symbol it belongs to, its date and its amount.
 */
using System;

namespace MarketData.MarketDataModel
{
    public class DividendPayment
    {
        public string Account { get; set; }
        public string Symbol { get; set; }
        public DateTime PaymentDate { get; set; }
        public double Amount { get; set; }
    }
}
