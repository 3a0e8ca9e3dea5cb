/*
 * Keeps notification times by string key. ElapsedTimeMinutes truncates toward zero, so 90 seconds
 * gives 1, and it goes negative for an earlier currentTime.
 */
using System;
using System.Collections.Generic;

namespace MarketData.Generator.Momentum
{
    public class SMSNotifications : Dictionary<string, SMSNotification>
    {
        public SMSNotifications() { }
    }
    public class SMSNotification
    {
        public SMSNotification() { }
        public System.DateTime NotificationTime { get; set; }
        public int ElapsedTimeMinutes (System.DateTime currentTime) 
        {
            return (int)(currentTime - NotificationTime).TotalMinutes;
        }
    }

}
