/*
 * Schedules a one-off or weekly-repeating alarm and raises AlarmRaised on the UI dispatcher when
 * its time comes. The constructor turns weekday labels into a set, picks the notification text,
 * and starts a one-second polling timer. Each tick reads TimeLeft. For repeating alarms, TimeLeft
 * works out the next occurrence and writes it back into _dateTime, so GetAlarmTime then reports
 * that occurrence. Dispose releases the timer.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;

namespace Wallpaper.Common.Models
{
    public class Alarm : IDisposable
    {
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// An empty set means a one-off alarm at _dateTime. A non-empty set keeps only _dateTime's
        /// time of day, applied to each listed weekday.
        /// </summary>
        private readonly HashSet<DayOfWeek> _repeats;
        private string _notification;
        private DateTime _dateTime;

        public event EventHandler AlarmRaised;

        public bool IsActive => TimeLeft.TotalSeconds > 0;

        public Alarm(List<string> repeatDays, DateTime dateTime, string text)
        {
            _repeats = GetRepeatDaysOfWeek(repeatDays);
            _dateTime = dateTime;

            // When no text is given, the greeting is chosen from the alarm's hour.
            if (string.IsNullOrEmpty(text))
            {
                SetNotificationText(dateTime);
            }
            else
            {
                SetNotificationText(text);
            }

            _timer = new System.Timers.Timer(1000);
            _timer.Start();
            _timer.Elapsed += TimerElapsed;
        }

        public string GetNotificationText() => _notification;

        public string GetAlarmTime(string format) => _dateTime.ToString(format);

        private void SetNotificationText(string text) => _notification = text;

        private static readonly List<string> _notifications = new List<string>() { "Good morning!", "Good afternoon!", "Good evening!", "Good night!" };
        /// <summary>
        /// Hours 6–12 map to morning, 13–18 to afternoon and 19–22 to evening. Hours 23 and 0–5
        /// fall through to night. For example, 18:30 has hour 18 and so gets the afternoon
        /// greeting.
        /// </summary>
        private void SetNotificationText(DateTime dateTime)
        {
            if (dateTime.Hour > 5 && dateTime.Hour <= 12)
            {
                _notification = _notifications[0];
            }
            else if (dateTime.Hour > 12 && dateTime.Hour <= 18)
            {
                _notification = _notifications[1];
            }
            else if (dateTime.Hour > 18 && dateTime.Hour <= 22)
            {
                _notification = _notifications[2];
            }
            else
            {
                _notification = _notifications[3];
            }
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsActive && _repeats.Count == 0)
            {
                // Only a one-off alarm stops; a repeating one keeps ticking for its next weekday.
                // Elapsed runs on a thread-pool thread, so the stop and the event are marshalled
                // to the UI dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _timer.Stop();
                });
            }

            // Convert.ToInt64 rounds to the nearest whole second, so the check below holds only
            // while TotalSeconds is within about half a second of zero. With one-second ticks,
            // this confines raising to the tick nearest the target.
            var secondsLeft = Convert.ToInt64(TimeLeft.TotalSeconds);

            if (secondsLeft <= 0 && secondsLeft > -1)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnAlarmRaised();
                });
            }

        }

        /// <summary>
        /// Reading this property can advance _dateTime for repeating alarms, so it is not a pure
        /// query.
        /// </summary>
        public TimeSpan TimeLeft
        {
            get
            {
                if (_repeats?.Count > 0)
                {
                    // The day offset may be 0 when today is a repeat day, even if today's time has
                    // already passed.
                    var dateAsToday = DateTime.Today.AddDays(GetNextValidDaysDiff());
                    var target = new DateTime(dateAsToday.Year, dateAsToday.Month, dateAsToday.Day, _dateTime.Hour, _dateTime.Minute, _dateTime.Second);
                    var timeLeft = target - DateTime.Now;
                    // A target up to one second in the past still counts, so the tick that raises
                    // the alarm sees it before the property rolls forward.
                    if (timeLeft.TotalSeconds > -1)
                    {
                        _dateTime = target;
                        return timeLeft;
                    }

                    // This is reached only when the offset was 0 and today's time has passed, so
                    // the next repeat day after today is added. For example, with only Monday set,
                    // on Monday at 09:00 for an 08:00 alarm, this adds 7 days.
                    target = target.AddDays(GetNextValidDaysDiff(true));
                    timeLeft = target - DateTime.Now;
                    _dateTime = target;
                    return timeLeft;
                }

                return _dateTime - DateTime.Now;
            }
        }

        private int GetNextValidDaysDiff(bool excludeToday = false)
        {
            if (_repeats?.Count > 0)
            {
                var today = DateTime.Today;
                // The loop includes i = 7, so a single repeat day can still be found a full week
                // ahead when today is excluded.
                for (int i = 0; i <= 7; i++)
                {
                    if (i == 0 & excludeToday)
                    {
                        continue;
                    }
                    var tempDay = today.AddDays(i);
                    if (_repeats.Contains(tempDay.DayOfWeek))
                    {
                        return i;
                    }

                }
            }

            // This returns 0 for a one-off alarm, or when no day matches.
            return 0;
        }

        /// <summary>
        /// Each recognised label maps to one DayOfWeek, and unrecognised labels are ignored. The
        /// HashSet drops duplicates, and a null or empty list yields an empty set, which makes the
        /// alarm one-off.
        /// </summary>
        private static HashSet<DayOfWeek> GetRepeatDaysOfWeek(List<string> repeatDays)
        {
            var repeatList = new HashSet<DayOfWeek>();
            if (repeatDays?.Count > 0)
            {
                foreach (var repeatDay in repeatDays)
                {
                    switch (repeatDay)
                    {
                        case "一":
                            repeatList.Add(DayOfWeek.Monday);
                            break;
                        case "二":
                            repeatList.Add(DayOfWeek.Tuesday);
                            break;
                        case "三":
                            repeatList.Add(DayOfWeek.Wednesday);
                            break;
                        case "四":
                            repeatList.Add(DayOfWeek.Thursday);
                            break;
                        case "五":
                            repeatList.Add(DayOfWeek.Friday);
                            break;
                        case "六":
                            repeatList.Add(DayOfWeek.Saturday);
                            break;
                        case "日":
                            repeatList.Add(DayOfWeek.Sunday);
                            break;
                    }
                }
            }

            return repeatList;
        }

        protected virtual void OnAlarmRaised()
        {
            AlarmRaised?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
