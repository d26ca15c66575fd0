/*
 * Watches one task with a one-second timer and raises NotificationRaised on the UI dispatcher when
 * the task's saved time arrives. TimeLeft is measured against the current clock on every read, so
 * IsActive turns false by itself once the time passes, and the next tick stops the timer. The task
 * object is shared with the view model, and Dispose releases the timer.
 */
using System;
using System.Timers;
using System.Windows;

namespace Wallpaper.Widget.ToDo.Models
{
    public class Notification : IDisposable
    {
        private readonly TaskInfo _task;
        private readonly Timer _timer;

        public event EventHandler? NotificationRaised;

        public bool IsActive => TimeLeft.TotalSeconds > 0;

        public Notification(TaskInfo task)
        {
            _task = task;
            _timer = new Timer(1000);
            _timer.Start();
            _timer.Elapsed += TimerElapsed;
        }

        public string GetNotificationText()
        {
            return _task.Content;
        }

        public string GetNotificationTime(string format)
        {
            return _task.SavedTime.ToString(format);
        }

        public bool IsTaskComplete()
        {
            return _task.IsComplete;
        }

        /// <summary>
        /// TaskInfo declares no == operator, so this matches only the same task object, not another
        /// task with an equal Id.
        /// </summary>
        public bool IsFor(TaskInfo task)
        {
            return _task == task;
        }

        public void SetExpiredClock()
        {
            _task.NotificationSet = false;
            _task.NotificationExpired = true;
        }

        private void TimerElapsed(object? sender, ElapsedEventArgs e)
        {
            if (!IsActive)
            {
                Application.Current.Dispatcher.Invoke(() => _timer.Stop());
            }

            // Convert.ToInt64 rounds to the nearest whole second, so the raise happens only when
            // TimeLeft is within about half a second of zero; for example, -0.3 s stops the timer
            // above and still raises once here.
            long secondsLeft = Convert.ToInt64(TimeLeft.TotalSeconds);

            // TotalSeconds has to equal 0 in order to invoke, however it goes from 0 to -1
            if (secondsLeft <= 0 && secondsLeft > -1)
            {
                Application.Current.Dispatcher.Invoke(() => OnNotificationRaised());
            }
        }

        public TimeSpan TimeLeft => _task.SavedTime - DateTime.Now;

        protected virtual void OnNotificationRaised()
        {
            NotificationRaised?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
