/*
 * Answers whether a date is a holiday, from a set loaded once from HolidayDA when the shared
 * instance is built. GetInstance creates that single instance lazily under a lock on the type, and
 * the set is never reloaded afterwards.
 */
using System;
using System.Collections.Generic;
using MarketData.DataAccess;

namespace MarketData.Utils
{
    public class HolidayCache
    {
        private static HolidayCache instance;
        private Dictionary<DateTime, DateTime> holidays = null;

        private HolidayCache()
        {
            holidays = HolidayDA.GetHolidays();
        }
        
        public static HolidayCache GetInstance()
        {
            lock (typeof(HolidayCache))
            {
                if (instance == null)
                    instance = new HolidayCache();

                return instance;
            }
        }

        /// <summary>
        /// Only the date part is looked up, so any time of day matches. If loading gave null, every
        /// date counts as a working day.
        /// </summary>
        public bool IsHoliday(DateTime dateTime)
        {
            lock (instance)
            {
                if (holidays == null)
                    return false;

                return holidays.ContainsKey(dateTime.Date);
            }
        }
    }
}
