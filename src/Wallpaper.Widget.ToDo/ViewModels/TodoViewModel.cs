using Microsoft.ApplicationInsights;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.Toolkit.Mvvm.Input;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Wallpaper.Common.Configuration;
using Wallpaper.Widget.ToDo.Models;
using Wallpaper.Widget.ToDo.Services;

namespace Wallpaper.Widget.ToDo.ViewModels
{
    public class TodoViewModel : ObservableRecipient
    {
        private readonly TelemetryClient _client;
        private ObservableCollection<TaskInfo> _todoTasks = new ObservableCollection<TaskInfo>();
        private int _todoCount;
        private ObservableCollection<TaskInfo> _completeTasks = new ObservableCollection<TaskInfo>();
        private int _completeCount;
        private List<string> _hourOptions;
        private List<string> _minuteOptions;
        private List<string> _periodOptions;

        public TodoViewModel()
        {
            // GetRequiredService throws if no TelemetryClient has been registered in Ioc.Default,
            // so that registration must happen before this view model is built.
            _client = Ioc.Default.GetRequiredService<TelemetryClient>();
            TodoTasks = new ObservableCollection<TaskInfo>();
            TodoCount = TodoTasks.Count;
            CompleteTasks = new ObservableCollection<TaskInfo>();
            CompleteCount = CompleteTasks.Count;
            // Produces "01" to "12" for hours and "00" to "59" for minutes, the same two-digit
            // form that TaskInfo stores.
            HourOptions = GenerateElements(1, 12);
            MinuteOptions = GenerateElements(0, 59);
            PeriodOptions = new List<string>() { "AM", "PM" };

            MarkAsCompleteCommand = new RelayCommand<TaskInfo>((t) => ChangeTodoStatus(t, true));
            MarkAsTodoCommand = new RelayCommand<TaskInfo>(t => ChangeTodoStatus(t, false));
            RemoveTaskCommand = new RelayCommand<TaskInfo>(t => RemoveTaskInfo(t));
            SetNotificationCommand = new RelayCommand<TaskInfo>(t => SetNotificationConfirm(t));
        }

        public ObservableCollection<TaskInfo> TodoTasks
        {
            get { return _todoTasks; }
            set { SetProperty(ref _todoTasks, value); }
        }

        public int TodoCount
        {
            get { return _todoCount; }
            set { SetProperty(ref _todoCount, value); }
        }

        public ObservableCollection<TaskInfo> CompleteTasks
        {
            get { return _completeTasks; }
            set { SetProperty(ref _completeTasks, value); }
        }

        public int CompleteCount
        {
            get { return _completeCount; }
            set { SetProperty(ref _completeCount, value); }
        }

        public List<string> HourOptions
        {
            get { return _hourOptions; }
            set { SetProperty(ref _hourOptions, value); }
        }

        public List<string> MinuteOptions
        {
            get { return _minuteOptions; }
            set { SetProperty(ref _minuteOptions, value); }
        }

        public List<string> PeriodOptions
        {
            get { return _periodOptions; }
            set { SetProperty(ref _periodOptions, value); }
        }

        /// <summary>
        /// Creates a pending task whose time pickers start from the hour, minute and period saved
        /// by the last confirmed notification, when those keys exist.
        /// </summary>
        public void AddTaskInfo(string content)
        {
            var task = new TaskInfo()
            {
                Id = Guid.NewGuid(),
                Content = content,
                IsTodo = true,
                IsComplete = false
            };

            if (Preference.ToDo.TryGetValue("NotificationHour", out JToken hour))
            {
                if (hour != null)
                {
                    task.TaskHour = hour.ToString();
                }
            }

            if (Preference.ToDo.TryGetValue("NotificationMinute", out JToken minute))
            {
                if (minute != null)
                {
                    task.TaskMinute = minute.ToString();
                }
            }

            if (Preference.ToDo.TryGetValue("NotificationPeriod", out JToken period))
            {
                if (period != null)
                {
                    task.TaskPeriod = period.ToString();
                }
            }

            TodoTasks.Add(task);
            // A new task has no SavedTime yet (DateTime.MinValue), so this sort puts it ahead of
            // every scheduled task.
            TodoTasks = new ObservableCollection<TaskInfo>(TodoTasks.OrderBy(x => x.SavedTime));
            TodoCount++;
            Preference.ToDo["TodoTasks"] = JToken.FromObject(TodoTasks);
            File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());

            _client.TrackEvent("Todo_Add", new Dictionary<string, string>
            {
                { "Widget", "Todo" },
                { "TodoCount", TodoCount.ToString() },
                { "CompleteCount", CompleteCount.ToString() }
            });
        }

        public ICommand MarkAsCompleteCommand { get; }
        
        public ICommand MarkAsTodoCommand { get; }

        /// <summary>
        /// Moves a task to the list named by completed only when it is in the other list. Otherwise
        /// no task moves and no status event is sent, but both lists are still re-sorted, recounted
        /// and saved.
        /// </summary>
        private void ChangeTodoStatus(TaskInfo task, bool completed)
        {
            if (completed && TodoTasks.Contains(task))
            {
                task.IsTodo = false;    
                task.IsComplete = true;
                TodoTasks.Remove(task);
                CompleteTasks.Add(task);

                _client.TrackEvent("Todo_StatusChanged", new Dictionary<string, string>
                {
                    { "Widget", "Todo" },
                    { "Status","Complete" },
                    { "TodoCount", TodoTasks.Count.ToString() },
                    { "CompleteCount", CompleteTasks.Count.ToString() }
                });
            }
            else if (!completed && CompleteTasks.Contains(task))
            {
                task.IsComplete = false;
                task.IsTodo = true;
                CompleteTasks.Remove(task);
                TodoTasks.Add(task);

                _client.TrackEvent("Todo_StatusChanged", new Dictionary<string, string>
                {
                    { "Widget", "Todo" },
                    { "Status","Todo" },
                    { "TodoCount", TodoTasks.Count.ToString() },
                    { "CompleteCount", CompleteTasks.Count.ToString() }
                });
            }

            // Add places the moved task at the end, so both lists are sorted again to keep each
            // one ordered by SavedTime.
            TodoTasks = new ObservableCollection<TaskInfo>(TodoTasks.OrderBy(x => x.SavedTime));
            CompleteTasks = new ObservableCollection<TaskInfo>(CompleteTasks.OrderBy(x => x.SavedTime));
            TodoCount = TodoTasks.Count;
            CompleteCount = CompleteTasks.Count;
            Preference.ToDo["TodoTasks"] = JToken.FromObject(TodoTasks);
            Preference.ToDo["CompleteTasks"] = JToken.FromObject(CompleteTasks);
            File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());
        }

        public ICommand RemoveTaskCommand { get; }

        /// <summary>
        /// Notifications are removed first, so the task's timers are stopped and disposed even when
        /// it is in neither list, and the file is rewritten in every case.
        /// </summary>
        private void RemoveTaskInfo(TaskInfo task)
        {
            NotificationService.RemoveNotifications(task);
            if (TodoTasks.Contains(task))
            {
                TodoTasks.Remove(task);
                Preference.ToDo["TodoTasks"] = JToken.FromObject(TodoTasks);
            }
            else if (CompleteTasks.Contains(task))
            {
                CompleteTasks.Remove(task);
                Preference.ToDo["CompleteTasks"] = JToken.FromObject(CompleteTasks);
            }

            TodoCount = TodoTasks.Count;
            CompleteCount = CompleteTasks.Count;
            File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());

            _client.TrackEvent("Todo_Delete", new Dictionary<string, string>
            {
                { "Widget", "Todo" },
                { "TodoCount", TodoCount.ToString() },
                { "CompleteCount", CompleteCount.ToString() }
            });
        }

        public ICommand SetNotificationCommand { get; }

        /// <summary>
        /// Converts the 12-hour picks to a DateTime on TaskDate: 12 AM becomes hour 0, 12 PM stays
        /// 12, and 7 PM becomes 19. int.Parse throws FormatException if TaskHour or TaskMinute is
        /// not a whole number, and this happens before anything is changed.
        /// </summary>
        private void SetNotificationConfirm(TaskInfo task)
        {
            var hour = int.Parse(task.TaskHour);
            var minute = int.Parse(task.TaskMinute);
            var period = task.TaskPeriod;

            if (period == "AM" && hour == 12)
            {
                hour = 0;
            }

            if (period == "PM" && hour != 12)
            {
                hour += 12;
            }

            var savedTime = new DateTime(task.TaskDate.Year, task.TaskDate.Month, task.TaskDate.Day, hour, minute, 0);
            task.SavedTime = savedTime;
            // The tt designator is replaced so that cultures writing 上午 or 下午 still show AM or PM;
            // a time of 19:05 shows its time part as 07:05 PM.
            task.DisplayedTime = savedTime.ToString("yyyy-MM-dd hh:mm tt").Replace("上午", "AM").Replace("下午", "PM");
            TodoTasks = new ObservableCollection<TaskInfo>(TodoTasks.OrderBy(x => x.SavedTime));

            // A time at or before now is marked expired, yet a Notification is still created. By
            // its first tick TimeLeft is about a second or more below zero, so it normally stops
            // its timer without raising.
            if (savedTime > DateTime.Now)
            {
                task.NotificationSet = true;
                task.NotificationExpired = false;
            }
            else
            {
                task.NotificationSet = false;
                task.NotificationExpired = true;
            }

            // The new notification replaces the one confirmed before for this task.
            NotificationService.RemoveNotifications(task);
            NotificationService.SetNotification(new Notification(task));
            Preference.ToDo["TodoTasks"] = JToken.FromObject(TodoTasks);
            // The picked hour, minute and period become the defaults that AddTaskInfo gives the
            // next new task.
            Preference.ToDo["NotificationHour"] = task.TaskHour;
            Preference.ToDo["NotificationMinute"] = task.TaskMinute;
            Preference.ToDo["NotificationPeriod"] = task.TaskPeriod;
            File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());

            _client.TrackEvent("Todo_NotificationSet", new Dictionary<string, string>
            {
                { "Widget", "Todo" }
            });
        }

        /// <summary>
        /// Lists every value from start to end inclusive, stepping by interval, each padded to at
        /// least two digits by D2, so 7 gives "07" and 100 gives "100".
        /// </summary>
        private static List<string> GenerateElements(int start, int end, int interval = 1)
        {
            List<string> options = new();
            for (int i = start; i <= end; i += interval)
            {
                options.Add(string.Format("{0:D2}", i));
            }

            return options;
        }
    }
}
