/*
 * Carries a backtest outcome as a cash balance and a success flag.
 */
using MarketData.Utils;

namespace MarketData.Generator.CMMomentum
{
    public class CMBacktestResult
    {
        public CMBacktestResult()
        {

        }

        public double CashBalance { get; set; }

        public bool Success { get; set; }
    }
}
