/*
 * Groups a symbol, a timestamp, a ManualResetEvent and an UpdateManager into one object that can
 * be passed around as a unit.
 */
using MarketData.Utils;
using System;
using System.Threading;

namespace MarketData.Helper
{
    public class ThreadHelper
    {
        public string Symbol { get; set; }
        public DateTime Modified { get; set; }
        public ManualResetEvent ResetEvent { get; set; }

        public ThreadHelper()
        {
            Modified = DateTime.Now;
        }
        /// <summary>
        /// Unlike the parameterless constructor, this leaves Modified at default(DateTime) rather
        /// than the current time.
        /// </summary>
        public ThreadHelper(string symbol, ManualResetEvent resetEvent)
        {
            Symbol = symbol;
            ResetEvent = resetEvent;
        }
        public ThreadHelper(string symbol, DateTime modified, ManualResetEvent resetEvent)
        {
            Symbol = symbol;
            Modified = modified;
            ResetEvent = resetEvent;
        }

        /// <summary>
        /// Reads and writes the public updateManager field, so both names refer to the same value.
        /// </summary>
        public UpdateManager UpdateManager {
            get { return updateManager; }
            set { updateManager = value; }
        }

        public UpdateManager updateManager;
    }
}
