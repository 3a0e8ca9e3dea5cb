/*
 * Checks round trips through the market database. Prices stored out of order come back newest
 * first, with the right latest date. Business-day arithmetic skips weekends and a holiday row
 * written into MarketHolidays. Each test deletes its own rows before writing, so reruns start from
 * the same state.
 */
using System;
using System.Reflection;
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using MarketData.Utils;
using Xunit;

namespace MarketData.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void PricesStoredComeBackNewestFirst()
        {
            TestDb.Market("delete from prices where symbol=@p0", "ZZFD");
            Prices stored = new Prices();
            // Days go in as 1, 3, 2, so the newest-first order checked below has to come from the
            // read and not from insert order.
            foreach (int day in new[] { 1, 3, 2 })
                stored.Add(new Price { Symbol = "ZZFD", Date = new DateTime(2024, 5, day), Open = day, High = day + 1, Low = day - 0.5, Close = day + 0.5, AdjClose = day + 0.5, Volume = 100 * day });
            Assert.True(PricingDA.InsertPrices(stored));

            Prices prices = PricingDA.GetPrices("ZZFD");
            Assert.Equal(new[] { 3, 2, 1 }, new[] { prices[0].Date.Day, prices[1].Date.Day, prices[2].Date.Day });
            // Day 3 was stored with Close 3 + 0.5 and Volume 100 × 3.
            Assert.Equal(3.5, prices[0].Close);
            Assert.Equal(300, prices[0].Volume);
            Assert.Equal(new DateTime(2024, 5, 3), PricingDA.GetLatestDate("ZZFD"));
        }

        [Fact]
        public void BusinessDaysSkipWeekendsAndStoredHolidays()
        {
            // Deleting first keeps a rerun from inserting the same holiday date twice.
            TestDb.Market("delete from MarketHolidays where date=@p0", new DateTime(2099, 7, 3));
            TestDb.Market("insert into MarketHolidays (date,description) values (@p0,@p1)", new DateTime(2099, 7, 3), "Test holiday");
            // The cache loads the table once per process; drop it so the row above is read.
            typeof(HolidayCache).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            // 3 July 2099 is a Friday, so the holiday joins the weekend of 4–5 July. Thursday 2
            // July and Monday 6 July are the business days on either side. Counting four back from
            // the Monday gives 2 Jul, 1 Jul, 30 Jun, 29 Jun. The previous Friday from 8 July is 26
            // June rather than the holiday.
            DateGenerator dateGenerator = new DateGenerator();
            Assert.True(dateGenerator.IsHoliday(new DateTime(2099, 7, 3)));
            Assert.Equal(new DateTime(2099, 7, 6), dateGenerator.FindNextBusinessDay(new DateTime(2099, 7, 2)));
            Assert.Equal(new DateTime(2099, 7, 2), dateGenerator.GetPrevBusinessDay(new DateTime(2099, 7, 5)));
            Assert.Equal(new DateTime(2099, 7, 6), dateGenerator.GetNextBusinessDay(new DateTime(2099, 7, 3)));
            Assert.Equal(new DateTime(2099, 6, 29), dateGenerator.FindPastBusinessDay(new DateTime(2099, 7, 6), 4));
            Assert.Equal(new DateTime(2099, 6, 26), dateGenerator.GetPrevFriday(new DateTime(2099, 7, 8)));
        }
    }
}
