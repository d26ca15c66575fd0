/*
 * Checks Alarm's countdown against the clock: a repeating alarm given its own time's weekday
 * counts to that day's next occurrence, and a one-off alarm counts to its time or is inactive once
 * that time has passed. AssertClose allows two seconds either way for the time between taking
 * DateTime.Now and reading TimeLeft.
 */
using System;
using System.Collections.Generic;
using Wallpaper.Common.Models;
using Xunit;

namespace Wallpaper.Tests
{
    public class AlarmTests
    {
        /// <summary>
        /// Indexed by (int)DayOfWeek, which starts at Sunday as 0.
        /// </summary>
        private static readonly string[] WeekdayNames = { "日", "一", "二", "三", "四", "五", "六" };

        private static string NameOf(DateTime day) => WeekdayNames[(int)day.DayOfWeek];

        private static void AssertClose(TimeSpan expected, TimeSpan actual)
        {
            Assert.InRange(actual.TotalSeconds, expected.TotalSeconds - 2, expected.TotalSeconds + 2);
        }

        [Fact]
        public void RepeatingAlarmCountsToTheNextMatchingDay()
        {
            var soon = DateTime.Now.AddHours(1);
            using var today = new Alarm(new List<string> { NameOf(soon) }, soon, null);
            AssertClose(TimeSpan.FromHours(1), today.TimeLeft);

            var inTwoDays = DateTime.Now.AddDays(2);
            using var later = new Alarm(new List<string> { NameOf(inTwoDays) }, inTwoDays, null);
            AssertClose(TimeSpan.FromDays(2), later.TimeLeft);

            var passed = DateTime.Now.AddHours(-1);
            using var nextWeek = new Alarm(new List<string> { NameOf(passed) }, passed, null);
            // An hour ago on today's weekday has already passed, so the next match is a week on: 7
            // days minus 1 hour.
            AssertClose(TimeSpan.FromDays(7) - TimeSpan.FromHours(1), nextWeek.TimeLeft);
            Assert.True(nextWeek.IsActive);
        }

        [Fact]
        public void OneOffAlarmCountsDownToItsTimeAndIgnoresUnknownDays()
        {
            var soon = DateTime.Now.AddMinutes(5);
            using var alarm = new Alarm(new List<string> { "八" }, soon, null);
            AssertClose(TimeSpan.FromMinutes(5), alarm.TimeLeft);

            using var passed = new Alarm(null, DateTime.Now.AddMinutes(-5), "text");
            Assert.False(passed.IsActive);
        }
    }
}
