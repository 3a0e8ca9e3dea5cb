/*
 * Holds a backtest's outcome, a success flag and the ending cash balance, and writes both to the
 * debug trace as one line, with the balance formatted as currency.
 */
using System.Text;

using MarketData.Utils;

namespace MarketData.Generator.PELVOROMomentum
{
	public class PELVOROBacktestResult
	{
		public PELVOROBacktestResult()
		{

		}

		public PELVOROBacktestResult(bool success, double cashBalance)
		{
			Success = success;
			CashBalance = cashBalance;
		}

		public double CashBalance { get; set; }
		public bool Success { get; set; }

		public void Display()
		{
			StringBuilder sb = new StringBuilder();
			MDTrace.WriteLine(LogLevel.DEBUG, ("RESULT:" + Success.ToString() + " CASH BALANCE:" + Utility.FormatCurrency(CashBalance)));
		}
	}
}
