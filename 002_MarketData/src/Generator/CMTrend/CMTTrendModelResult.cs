/*
 * Carries the outcome of a trend model run: cash balance, success flag and message.
 */
namespace MarketData.Generator.CMTrend
{
    public class CMTTrendModelResult
    {
        public CMTTrendModelResult()
        {
        }

        public double CashBalance { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
