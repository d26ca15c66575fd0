/*
 * Holds one to-do item and the reminder time the user picks for it. The notification and time
 * fields raise change events through ObservableObject, so bound views update, while Id, Content,
 * IsComplete and IsTodo raise none. The hour, minute, period and TaskDate values are the inputs,
 * and SavedTime and DisplayedTime are filled from them when a notification is confirmed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Wallpaper.Widget.ToDo.Models
{
    public class TaskInfo : ObservableObject
    {
        public Guid Id { get; set; }
        public string Content { get; set; }
        public bool IsComplete { get; set; } = false;
        public bool IsTodo { get; set; } = true;

        private bool _notificationSet = false;
        public bool NotificationSet
        {
            get { return _notificationSet; }
            set { SetProperty(ref _notificationSet, value); }
        }

        private bool _notificationExpired = false;
        public bool NotificationExpired
        {
            get { return _notificationExpired; }
            set { SetProperty(ref _notificationExpired, value); }
        }

        #region Task Notification Information

        /// <summary>
        /// Picker values are kept as two-digit strings such as "07" and "00", matching the option
        /// lists, and are parsed to numbers only when a notification is confirmed.
        /// </summary>
        private string _taskHour = "07";
        public string TaskHour
        {
            get { return _taskHour; }
            set { SetProperty(ref _taskHour, value); }
        }

        private string _taskMinute = "00";
        public string TaskMinute
        {
            get { return _taskMinute; }
            set { SetProperty(ref _taskMinute, value); }
        }

        private string _taskPeriod = "AM";
        public string TaskPeriod
        {
            get { return _taskPeriod; }
            set { SetProperty(ref _taskPeriod, value); }
        }

        /// <summary>
        /// Read when the object is built, so a task's default date is the day it was created.
        /// </summary>
        private DateTime _taskDate = DateTime.Today;
        public DateTime TaskDate
        {
            get { return _taskDate; }
            set { SetProperty(ref _taskDate, value); }
        }

        /// <summary>
        /// Stays at DateTime.MinValue until a notification is confirmed, so unscheduled tasks sort
        /// ahead of scheduled ones.
        /// </summary>
        private DateTime _savedTime;
        public DateTime SavedTime
        {
            get { return _savedTime; }
            set { SetProperty(ref _savedTime, value); }
        }

        private string _displayedTime;
        public string DisplayedTime
        {
            get { return _displayedTime; }
            set { SetProperty(ref _displayedTime, value); }
        }

        #endregion
    }
}
