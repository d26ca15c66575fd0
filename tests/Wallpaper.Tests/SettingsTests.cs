/*
 * Parses the default clock and to-do settings JSON and checks that each key the windows read is
 * present, plus a few clock defaults: white colour, opacity 0.4, alarm hour 6 and no repeat
 * weekdays.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wallpaper.Common.Configuration;
using Xunit;

namespace Wallpaper.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DefaultSettingsHoldEveryKeyTheWindowsRead()
        {
            var clock = JObject.Parse(Preference.DEFAULT_CLOCK_CONFIG_JSON);
            foreach (var key in new[] { "ColorOption", "AlarmToggle", "RepeatAlarm", "RepeatWeekdays", "AlarmHourOption", "AlarmMinuteOption", "AlarmPeriodOption", "Opacity", "Top", "Left" })
            {
                Assert.True(clock.ContainsKey(key), key);
            }
            Assert.Equal("white", clock["ColorOption"]!.ToString());
            Assert.Equal(0.4, clock["Opacity"]!.ToObject<double>());
            Assert.Equal(6, clock["AlarmHourOption"]!.ToObject<int>());
            // The value's text is deserialized as a list of strings, which works whether it is
            // stored as a JSON array or as a string holding one.
            Assert.Empty(JsonConvert.DeserializeObject<List<string>>(clock["RepeatWeekdays"]!.ToString())!);

            var todo = JObject.Parse(Preference.DEFAULT_TODO_CONFIG_JSON);
            foreach (var key in new[] { "TodoTasks", "CompleteTasks", "NotificationHour", "NotificationMinute", "NotificationPeriod", "Opacity", "Top", "Left" })
            {
                Assert.True(todo.ContainsKey(key), key);
            }
        }
    }
}
