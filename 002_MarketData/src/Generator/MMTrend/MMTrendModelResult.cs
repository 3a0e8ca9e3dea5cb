/*
 * Carries the outcome of a model run: a success flag, a message and the remaining cash balance.
 */
namespace MarketData.Generator.MMTrend
{
    public class MMTrendModelResult
    {
        private double _CashBalance;
        private bool _Success;
        private string _Message;

        /// <summary>
        /// The fields start at their defaults: zero cash, no success and a null message.
        /// </summary>
        public MMTrendModelResult()
        {
        }

        public double CashBalance { get => _CashBalance; set => _CashBalance = value; }
        public bool Success { get => _Success; set => _Success = value; }
        public string Message { get => _Message; set => _Message = value; }
    }
}
