/*
 * Exercises the to-do view model through its methods and commands. After each step it checks three
 * things: the two in-memory lists and counts, the JSON file the model saves, and the reminders
 * held by NotificationService.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Newtonsoft.Json.Linq;
using Wallpaper.Common.Configuration;
using Wallpaper.Widget.ToDo.Models;
using Wallpaper.Widget.ToDo.Services;
using Wallpaper.Widget.ToDo.ViewModels;
using Xunit;

namespace Wallpaper.Tests
{
    public class TodoTests
    {
        private readonly TodoViewModel _viewModel = Ioc.Default.GetRequiredService<TodoViewModel>();

        public TodoTests()
        {
            // The view model comes from Ioc.Default and may be shared between tests, so the stored
            // to-do data, both lists and both counts are reset before each test.
            Preference.ToDo = new JObject();
            _viewModel.TodoTasks = new ObservableCollection<TaskInfo>();
            _viewModel.CompleteTasks = new ObservableCollection<TaskInfo>();
            _viewModel.TodoCount = _viewModel.CompleteCount = 0;
        }

        /// <summary>
        /// Reads the saved file back and returns the Content of every task under key in stored
        /// order, so assertions check what was written to disk rather than what is in memory.
        /// </summary>
        private static string[] Saved(string key)
            => JObject.Parse(File.ReadAllText(Preference.DEFAULT_TODO_CONFIG_PATH))[key]!.Select(t => t["Content"]!.ToString()).ToArray();

        /// <summary>
        /// Finds a task by content in either list; Single fails the test if the task is missing or
        /// duplicated.
        /// </summary>
        private TaskInfo Task(string content) => _viewModel.TodoTasks.Concat(_viewModel.CompleteTasks).Single(t => t.Content == content);

        [Fact]
        public void AddedTasksAreListedCountedAndSaved()
        {
            _viewModel.AddTaskInfo("first");
            _viewModel.AddTaskInfo("second");

            Assert.Equal(new[] { "first", "second" }, _viewModel.TodoTasks.Select(t => t.Content));
            Assert.Equal(2, _viewModel.TodoCount);
            Assert.Equal(new[] { "first", "second" }, Saved("TodoTasks"));
        }

        [Fact]
        public void TaskMovesToCompleteAndBack()
        {
            _viewModel.AddTaskInfo("first");
            _viewModel.AddTaskInfo("second");

            _viewModel.MarkAsCompleteCommand.Execute(Task("first"));
            Assert.Equal(new[] { "second" }, Saved("TodoTasks"));
            Assert.Equal(new[] { "first" }, Saved("CompleteTasks"));
            Assert.True(Task("first").IsComplete);
            Assert.Equal(1, _viewModel.CompleteCount);

            _viewModel.MarkAsTodoCommand.Execute(Task("first"));
            Assert.Empty(_viewModel.CompleteTasks);
            // Sorted because the test does not depend on where the returned task is placed.
            Assert.Equal(new[] { "first", "second" }, Saved("TodoTasks").OrderBy(c => c));
            Assert.Empty(Saved("CompleteTasks"));
        }

        [Fact]
        public void DeletedTaskIsGoneAndSaved()
        {
            _viewModel.AddTaskInfo("first");
            _viewModel.AddTaskInfo("second");
            // A future date gives the task a live reminder, so the deletion can be shown to remove
            // it.
            Task("first").TaskDate = DateTime.Today.AddDays(1);
            _viewModel.SetNotificationCommand.Execute(Task("first"));

            _viewModel.RemoveTaskCommand.Execute(Task("first"));

            Assert.Equal(new[] { "second" }, _viewModel.TodoTasks.Select(t => t.Content));
            Assert.Equal(1, _viewModel.TodoCount);
            Assert.Equal(new[] { "second" }, Saved("TodoTasks"));
            Assert.DoesNotContain(NotificationService.GetNotifications(), n => n.GetNotificationText() == "first");
        }

        [Fact]
        public void ConfirmedReminderIsScheduledOrExpiredAndBecomesTheNextDefault()
        {
            _viewModel.AddTaskInfo("future");
            _viewModel.AddTaskInfo("past");
            var tomorrow = DateTime.Today.AddDays(1);

            var future = Task("future");
            future.TaskHour = "03";
            future.TaskMinute = "15";
            future.TaskPeriod = "PM";
            future.TaskDate = tomorrow;
            _viewModel.SetNotificationCommand.Execute(future);

            // 3:15 PM becomes hour 15, so the saved time is tomorrow plus 15 hours and 15 minutes,
            // while the displayed form keeps the 12-hour text.
            Assert.Equal(tomorrow.AddHours(15).AddMinutes(15), future.SavedTime);
            Assert.Equal(tomorrow.ToString("yyyy-MM-dd") + " 03:15 PM", future.DisplayedTime);
            Assert.True(future.NotificationSet);
            Assert.Contains(NotificationService.GetNotifications(), n => n.GetNotificationText() == "future" && n.IsActive);
            // Confirming again replaces the reminder instead of adding a second one.
            _viewModel.SetNotificationCommand.Execute(future);
            Assert.Single(NotificationService.GetNotifications(), n => n.GetNotificationText() == "future");

            var past = Task("past");
            past.TaskHour = "12";
            past.TaskMinute = "00";
            past.TaskPeriod = "AM";
            past.TaskDate = DateTime.Today;
            _viewModel.SetNotificationCommand.Execute(past);

            // 12:00 AM maps to hour 0, so the saved time is today's midnight, which has already
            // passed, and the reminder is marked expired instead of set.
            Assert.Equal(DateTime.Today, past.SavedTime);
            Assert.False(past.NotificationSet);
            Assert.True(past.NotificationExpired);

            _viewModel.AddTaskInfo("next");
            var next = Task("next");
            // A new task takes the time last confirmed, here 12, 00, AM, as its default.
            Assert.Equal(("12", "00", "AM"), (next.TaskHour, next.TaskMinute, next.TaskPeriod));
        }
    }
}
