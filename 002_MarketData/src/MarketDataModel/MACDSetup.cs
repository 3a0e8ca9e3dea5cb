/*
 * Holds the three MACD periods; ToString writes the text that the string constructor reads back.
 */
using System;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// MACD periods (fast, slow, signal), written as "(12,26,9)".
    /// </summary>
    public class MACDSetup
    {
        public MACDSetup(int fast, int slow, int signal)
        {
            Fast = fast;
            Slow = slow;
            Signal = signal;
        }

        public MACDSetup(string setup)
        {
            // Outer spaces and parentheses are optional, so " 8,17 , 9 " also parses. Fewer than
            // three values throws IndexOutOfRangeException, and a non-number throws
            // FormatException.
            string[] values = setup.Trim().Trim('(', ')').Split(',');
            Fast = int.Parse(values[0].Trim());
            Slow = int.Parse(values[1].Trim());
            Signal = int.Parse(values[2].Trim());
        }

        public int Fast { get; set; }
        public int Slow { get; set; }
        public int Signal { get; set; }

        public override string ToString()
        {
            return "(" + Fast + "," + Slow + "," + Signal + ")";
        }
    }
}
