using System;
using System.Globalization;
using Wallpaper.Common.Models;

namespace Wallpaper.Common.Services
{
    /// <summary>
    /// Holds the clock's one alarm and re-raises its event through a single static AlarmRaised,
    /// with the Alarm as sender.
    /// </summary>
    public static class AlarmService
    {
        private static Alarm? _alarm;
        public static event EventHandler? AlarmRaised;

        /// <summary>
        /// Replaces the alarm set before. A one-off alarm whose time today has passed is set for
        /// that time tomorrow.
        /// </summary>
        public static void SetAlarm(Alarm alarm)
        {
            CancelAlarm();

            if (!alarm.IsActive)
            {
                var tomorrow = DateTime.ParseExact(alarm.GetAlarmTime("s"), "s", CultureInfo.InvariantCulture).AddDays(1);
                var text = alarm.GetNotificationText();
                alarm.Dispose();
                alarm = new Alarm(null, tomorrow, text);
            }

            _alarm = alarm;
            alarm.AlarmRaised += AlarmServiceRaised;
        }

        /// <summary>
        /// Unhooks and disposes the current alarm, if any, so that it no longer rings.
        /// </summary>
        public static void CancelAlarm()
        {
            if (_alarm == null)
            {
                return;
            }

            _alarm.AlarmRaised -= AlarmServiceRaised;
            _alarm.Dispose();
            _alarm = null;
        }

        private static void AlarmServiceRaised(object? sender, EventArgs e)
        {
            AlarmRaised?.Invoke(sender, EventArgs.Empty);
        }
    }
}
