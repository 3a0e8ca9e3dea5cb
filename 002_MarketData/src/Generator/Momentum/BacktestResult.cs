/*
 * Holds the result of a backtest run: a cash balance and a success flag.
 */
using MarketData.Utils;

namespace MarketData.Generator.Momentum
{
    public class BacktestResult
    {
        public BacktestResult() { }
        public double CashBalance { get; set; }
        public bool Success { get; set; }
    }
}
