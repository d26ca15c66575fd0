using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Wallpaper.Common.Configuration;
using Wallpaper.Widget.ToDo.Models;
using Wallpaper.Widget.ToDo.Services;
using Wallpaper.Widget.ToDo.ViewModels;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.ApplicationInsights;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Wallpaper.Widget.ToDo
{
    /// <summary>
    /// 用于设定TodoWindow.xaml的交互逻辑
    /// </summary>
    public partial class TodoWindow : Window
    {
        private readonly TelemetryClient _client;

        private readonly Dictionary<string, string> _trackedProperties;

        public TodoWindow()
        {
            InitializeComponent();
            // Telemetry client from the IoC container; a missing registration throws here.
            _client = Ioc.Default.GetRequiredService<TelemetryClient>();
            // Fixed properties sent with the exit event.
            _trackedProperties = new Dictionary<string, string>()
            {
                {"Widget", "Todo"}
            };
            DataContext = Ioc.Default.GetRequiredService<TodoViewModel>();    // 通过依赖注入获取TodoViewModel的实例
            ReadConfig(Preference.DEFAULT_TODO_CONFIG_PATH);
            // 0.5 is used only when the config has no Opacity value or it is JSON null.
            RefreshOpacity(0.5);
            RestoreTaskInfos();
            // Parsing is expected to succeed because ReadConfig replaces Top and Left values that
            // fail to parse.
            Left = double.Parse(Preference.ToDo["Left"].ToString());
            Top = double.Parse(Preference.ToDo["Top"].ToString());
            Undone_Items.IsChecked = true;
            Done_Items.IsChecked = false;

            MouseDown += Todo_Window_MouseDown;
            // Handlers receive the Notification as the sender rather than in the event args.
            NotificationService.NotificationRaised += OnNotificationRaised;
        }

        private void OnNotificationRaised(object sender, EventArgs e)
        {
            var notification = (Notification)sender;
            // A toast is shown only for an unfinished task, but the clock is marked expired in
            // either case.
            if (!notification.IsTaskComplete())
            {
                new ToastContentBuilder()
                    .AddText("待办事项", hintMaxLines: 1)
                    .AddText(notification.GetNotificationText(), hintMaxLines: 1)
                    .AddText(notification.GetNotificationTime("yyyy-MM-dd HH:mm"))
                    .Show();
            }
            notification.SetExpiredClock();
        }

        /// <summary>
        /// Loads and repairs the config, calling itself to reload after creating a default file or
        /// writing back repaired values.
        /// </summary>
        private void ReadConfig(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    Preference.ToDo = JObject.Parse(File.ReadAllText(path));
                }
                catch
                {
                    // Unparsable JSON is replaced by the default config and loaded again, so any
                    // tasks in the bad file are not kept.
                    Preference.CreateConfig(path, Preference.DEFAULT_TODO_CONFIG_JSON);
                    ReadConfig(path);
                }
                var isModified = false;
                foreach(var item in Preference.ToDo)
                {
                    // A JSON null is a token of type Null. Only a null that gets a default here sets
                    // isModified; any other stays null and is not rewritten.
                    if (item.Value.Type == JTokenType.Null)
                    {
                        switch (item.Key)
                        {
                            case "NotificationHour":
                                Preference.ToDo["NotificationHour"] = "07";
                                break;
                            case "NotificationMinute":
                                Preference.ToDo["NotificationMinute"] = "00";
                                break;
                            case "NotificationPeriod":
                                Preference.ToDo["NotificationPeriod"] = "AM";
                                break;
                            case "Opacity":
                                Preference.ToDo["Opacity"] = Preference.DEFAULT_TODO_OPACITY;
                                break;
                            default:
                                continue;
                        }
                        isModified = true;
                    }
                }
                // A missing key also lands in the catch, since the indexer returns null and
                // ToString then throws.
                try
                {
                    _ = double.Parse(Preference.ToDo["Top"].ToString());
                }
                catch
                {
                    Preference.ToDo["Top"] = Preference.DEFAULT_TODO_FORM_TOP;
                    isModified = true;
                }
                try
                {
                    _ = double.Parse(Preference.ToDo["Left"].ToString());
                }
                catch
                {
                    Preference.ToDo["Left"] = Preference.DEFAULT_TODO_FORM_LEFT;
                    isModified = true;
                }
                // The second pass finds nothing left to repair, so the recursion stops there.
                if (isModified)
                {
                    File.WriteAllText(path, Preference.ToDo.ToString());
                    ReadConfig(path);
                }
            }
            else
            {
                // This branch creates and loads the default path, not the path that was passed in.
                Preference.CreateConfig(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.DEFAULT_TODO_CONFIG_JSON);
                ReadConfig(Preference.DEFAULT_TODO_CONFIG_PATH);
            }
        }

        /// <summary>
        /// Shows the saved opacity on the grid, the slider and the percent label, falling back to
        /// defaultValue.
        /// </summary>
        private void RefreshOpacity(double defaultValue)
        {
            if (Preference.ToDo.TryGetValue("Opacity", out var value) && value != null && value.Type != JTokenType.Null)
            {
                var opacity = value.ToObject<double>();
                TodoGrid.Opacity = opacity;
                TodoOpacitySlider.Value = opacity;
                todoOpacityValue.Text = opacity.ToString("P0");
            }
            else
            {
                // A zero default is raised to 0.01 so the grid never becomes fully transparent,
                // while the label still shows "0%". With 0.5 the label reads "50%".
                if (Math.Abs(defaultValue - 0) < 0.0001)
                {
                    TodoGrid.Opacity = 0.01;
                    TodoOpacitySlider.Value = 0.01;
                }
                else
                {
                    TodoGrid.Opacity = defaultValue;
                    TodoOpacitySlider.Value = defaultValue;
                }
                todoOpacityValue.Text = defaultValue.ToString("P0");
            }
        }
        private void RestoreTaskInfos()
        {
            var viewModel = (TodoViewModel)DataContext;
            // Each array element becomes a TaskInfo. If the key is absent, the view model keeps
            // whatever collection it already had.
            if (Preference.ToDo.TryGetValue("TodoTasks", out var todo) && todo != null)
            {
                var tasks = from x in todo
                       select x.ToObject<TaskInfo>();
                viewModel.TodoTasks = new ObservableCollection<TaskInfo>(tasks);
                viewModel.TodoCount = viewModel.TodoTasks.Count;
            }
            if (Preference.ToDo.TryGetValue("CompleteTasks", out var complete) && complete != null)
            {
                var tasks = from x in complete
                            select x.ToObject<TaskInfo>();
                viewModel.CompleteTasks = new ObservableCollection<TaskInfo>(tasks);
                viewModel.CompleteCount = viewModel.CompleteTasks.Count;
            }
            // Runs after both lists are loaded. A null collection is skipped inside
            // RestoreNotifications.
            RestoreNotifications(viewModel.TodoTasks);
            RestoreNotifications(viewModel.CompleteTasks);
            _client.TrackEvent("Todo_LoadTodos",new Dictionary<string,string>{
                { "Widget", "Todo" },
                {"TodoCount",viewModel.TodoCount.ToString()},
                {"CompleteCount",viewModel.CompleteCount.ToString()}
                });
        }

        private void RestoreNotifications(ObservableCollection<TaskInfo> tasks)
        {
            if (tasks?.Count > 0)
            {
                foreach (var task in tasks)
                {
                    // Every restored task gets today's date, whatever date it was stored with.
                    task.TaskDate = DateTime.Today;
                    SetNotification(task);
                }
            }
        }

        private void SetNotification(TaskInfo task)
        {
            if (task is null)
            {
                return;
            }
            // Only tasks flagged for a notification are touched. A reminder whose time is already
            // past is marked expired instead of scheduled.
            if (task.NotificationSet)
            {
                if (task.SavedTime > DateTime.Now)
                {
                    NotificationService.SetNotification(new Notification(task));
                }
                else
                {
                    task.NotificationSet = false;
                    task.NotificationExpired = true;
                }
            }
        }

        private void Todo_Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove returns when the left button is released, so Top and Left below hold
                // the final position.
                DragMove();
                Preference.ToDo["Top"] = Top;
                Preference.ToDo["Left"] = Left;
                // The whole config is rewritten on every left-button drag.
                File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());
            }
        }

        private void Todo_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider at exactly 0 gives grid opacity 0.01. That 0.01 is what gets saved, while
            // the label shows "0%".
            if (TodoOpacitySlider.Value == 0)
            {
                TodoGrid.Opacity = 0.01;
            }
            else
            {
                TodoGrid.Opacity = TodoOpacitySlider.Value;
            }
            todoOpacityValue.Text = TodoOpacitySlider.Value.ToString("P0");
            Preference.ToDo["Opacity"] = TodoGrid.Opacity;
            File.WriteAllText(Preference.DEFAULT_TODO_CONFIG_PATH, Preference.ToDo.ToString());
        }

        private void Done_Items_Checked(object sender, RoutedEventArgs e)
        {
            // Both toggles are set explicitly to keep them mutually exclusive. Hidden keeps the
            // hidden list's layout space.
            Undone_Items.IsChecked = false;
            Done_Items.IsChecked = true;
            doneItemList.Visibility = Visibility.Visible;
            undoneItemList.Visibility = Visibility.Hidden;
        }

        private void Undone_Items_Checked(object sender, RoutedEventArgs e)
        {
            Undone_Items.IsChecked = true;
            Done_Items.IsChecked = false;
            doneItemList.Visibility = Visibility.Hidden;
            undoneItemList.Visibility = Visibility.Visible;
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter on empty text only closes the input. Otherwise the text is added as a
                // task, then cleared.
                if (inputTextBox.Text == "")
                {
                    inputSection.Visibility = Visibility.Hidden;
                }
                else
                {
                    ((TodoViewModel)DataContext).AddTaskInfo(inputTextBox.Text);
                    inputTextBox.Text = "";
                    inputSection.Visibility = Visibility.Hidden;
                }
            }
            // Escape throws away the typed text.
            if (e.Key == Key.Escape)
            {
                inputTextBox.Text = "";
                inputSection.Visibility = Visibility.Hidden;
            }
        }

        private void Todo_New_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the undone list before opening the input, then focuses the box so typing
            // goes straight in.
            Undone_Items.IsChecked = true;
            Done_Items.IsChecked = false;
            doneItemList.Visibility = Visibility.Hidden;
            undoneItemList.Visibility = Visibility.Visible;
            inputSection.Visibility = Visibility.Visible;
            inputTextBox.Focus();
        }

        private void Todo_Settings_Click(object sender, RoutedEventArgs e)
        {
            settingsPopup.IsOpen = true;
        }

        private void Todo_Exit_Click(object sender, RoutedEventArgs e)
        {
            // The window object and its NotificationRaised subscription stay alive while hidden.
            Hide(); //TodoWindow设置为隐藏而非关闭
            _client.TrackEvent("TodoExit_Click", _trackedProperties);
        }
    }
}
