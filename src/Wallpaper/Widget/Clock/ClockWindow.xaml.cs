/*
 * Runs a desktop clock widget window. A background STA thread refreshes the hour, minute and
 * period labels every 100 ms through the dispatcher. The window lets the user drag it, pick a
 * white or black theme, set opacity, and configure one alarm with optional weekday repeats. All
 * settings live in the shared Preference.Clock JSON object: the constructor loads and repairs it
 * through ReadConfig before any control reads from it, and most change handlers write the whole
 * object back to the default config file at once. Alarms go to AlarmService, whose AlarmRaised
 * event brings back an Alarm that is shown as a looping toast with snooze choices.
 */
using Microsoft.ApplicationInsights;
using Microsoft.Toolkit.Mvvm.DependencyInjection;
using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Wallpaper.Common.Configuration;
using Wallpaper.Common.Models;
using Wallpaper.Common.Services;

namespace Wallpaper.Widget.Clock
{
    public partial class ClockWindow : Window
    {
        /// <summary>
        /// Hour items "01" to "12". List index 0 means hour 1, so a stored AlarmHourOption is an
        /// index, not an hour.
        /// </summary>
        private static readonly List<string> _hourOptions = GenerateElements(1, 12);
        /// <summary>
        /// Minute items "00" to "59", so each index equals its minute value.
        /// </summary>
        private static readonly List<string> _minuteOptions = GenerateElements(0, 59);
        /// <summary>
        /// Index 0 is AM and 1 is PM; AlarmPeriodOption stores this index.
        /// </summary>
        private static readonly List<string> _periodOptions = new List<string>() { "AM", "PM" };
        /// <summary>
        /// These converters turn the hex color strings used by the theme code into a Brush and a
        /// Color.
        /// </summary>
        private readonly BrushConverter _brushConverter = new();
        private readonly ColorConverter _colorConverter = new();
        public Thread _thread;
        public System.Windows.Forms.NotifyIcon _notify;
        private readonly TelemetryClient _client;
        /// <summary>
        /// Sent with every telemetry event except the one in SetAlarm, which builds its own
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _trackedProperties;

        /// <summary>
        /// Static, so every ClockWindow shares it. It is the loop condition in SetTime: the
        /// constructor sets it true and Exit_Click sets it false, which ends the refresh thread.
        /// </summary>
        private static bool IsCurrentWinOpen;

        public ClockWindow()
        {
            InitializeComponent();
            _client = Ioc.Default.GetRequiredService<TelemetryClient>();
            _trackedProperties = new Dictionary<string, string>() {
                { "Widget", "Clock" }
            };

            // The selectors are filled before any stored index is applied, because
            // RestoreAlarmSetting sets SelectedIndex and also indexes these lists.
            _hourOptions.ForEach(x => hourSelector.Items.Add(x));
            _minuteOptions.ForEach(x => minuteSelector.Items.Add(x));
            _periodOptions.ForEach(x => periodSelector.Items.Add(x));
            // Must run first. RefreshColor, RefreshOpacity, RestoreAlarmSetting and the Left/Top
            // parses below all read Preference.Clock, and ReadConfig is what loads it and makes
            // Top and Left parse as doubles.
            ReadConfig(Preference.DEFAULT_CLOCK_CONFIG_PATH);
            RefreshColor();
            // Passing 0 means a missing Opacity key gives the grid 0.01 rather than full
            // transparency.
            RefreshOpacity(0);
            // The toggle is applied only when all three alarm time keys are present; otherwise the
            // switch keeps the state it had before.
            if (RestoreAlarmSetting()) SetToggle();
            IsCurrentWinOpen = true;
            Left = double.Parse(Preference.Clock["Left"].ToString());
            Top = double.Parse(Preference.Clock["Top"].ToString());
            // Starts the refresh loop only after the window state is set up; SetTime marshals each
            // update back to the UI thread.
            _thread = new Thread(SetTime);
            _thread.SetApartmentState(ApartmentState.STA);
            // The loop must not keep the process alive after the program has shut down.
            _thread.IsBackground = true;
            _thread.Start();
            MouseDown += ClockWindow_MouseDown;
            MouseEnter += ClockWindow_MouseEnter;
            MouseLeave += ClockWindow_MouseLeave;
            Topmost = false;
            // AlarmRaised is a static event, so alarms raised through it reach this window's
            // handler.
            AlarmService.AlarmRaised += OnAlarmRaised;
        }

        /// <summary>
        /// Shows the raised alarm as a Windows toast. The sender must be the Alarm itself; any
        /// other object makes the cast throw InvalidCastException. The toast uses the alarm
        /// scenario and looping alarm audio. It has a snooze-time box defaulting to 5 minutes, a
        /// snooze button bound to that box by its id so the chosen time goes with the snooze, and a
        /// dismiss button.
        /// </summary>
        private void OnAlarmRaised(object sender, EventArgs e)
        {
            Alarm alarm = (Alarm)sender;
            new ToastContentBuilder()
                .AddText("Alarm", hintMaxLines: 1)
                .AddText(alarm.GetNotificationText())
                .AddText(alarm.GetAlarmTime("h:mm tt"))
                .SetToastScenario(ToastScenario.Alarm)
                .AddAudio(new Uri("ms-winsoundevent:Notification.Looping.Alarm"), loop: true)
                .AddToastInput(
                    new ToastSelectionBox("snoozeTime") { DefaultSelectionBoxItemId = "5", Items = {
                            new ToastSelectionBoxItem("5", "5 minutes"),
                            new ToastSelectionBoxItem("10", "10 minutes"),
                            new ToastSelectionBoxItem("15", "15 minutes"),
                            new ToastSelectionBoxItem("30", "30 minutes"),
                            new ToastSelectionBoxItem("60", "1 hour")
                        }
                    }
                ).AddButton(
                    new ToastButtonSnooze() { SelectionBoxId = "snoozeTime" }
                ).AddButton(
                    new ToastButtonDismiss()
                ).Show();
        }

        /// <summary>
        /// Builds zero-padded strings from start to end inclusive, stepping by interval. For
        /// example, (1, 12) gives "01" through "12". Interval must be positive or the loop never
        /// ends, and start greater than end gives an empty list.
        /// </summary>
        private static List<string> GenerateElements(int start, int end, int interval = 1)
        {
            var result = new List<string>();
            for (int i = start; i <= end; i += interval)
            {
                result.Add($"{i:D2}");
            }
            return result;
        }

        /// <summary>
        /// Loads the clock settings at path into Preference.Clock and repairs them. A missing file,
        /// or one that fails to parse, is replaced with the default JSON and read again. Listed
        /// keys holding JSON null get default values, and a Top or Left that does not parse as a
        /// double gets the default position. If anything was repaired, the whole object is written
        /// back and read once more, so memory matches what was saved.
        /// </summary>
        private void ReadConfig(string path)
        {
            bool shouldSave = false;

            if (File.Exists(path))
            {
                try
                {
                    Preference.Clock = JObject.Parse(File.ReadAllText(path));
                }
                catch
                {
                    // After the recursive call returns with the defaults loaded, this call goes on
                    // to run the checks below against that new object.
                    Preference.CreateConfig(path, Preference.DEFAULT_CLOCK_CONFIG_JSON);
                    ReadConfig(path);
                }

                foreach (var item in Preference.Clock)
                {
                    // Only keys that are present with a JSON null value are repaired. Keys missing
                    // from the file are left absent, and the later readers fall back on their
                    // TryGetValue checks.
                    if (item.Value.Type == JTokenType.Null)
                    {
                        // RepeatWeekdays becomes the string "[]", the same string form
                        // RestoreAlarmSetting parses. The three alarm options become selector
                        // indexes: for example, hour index 6 shows "07" and minute index 0 shows
                        // "00".
                        switch (item.Key)
                        {
                            case "AlarmToggle":
                                Preference.Clock["AlarmToggle"] = Preference.DEFAULT_ALARM_TOGGLE;
                                break;

                            case "RepeatAlarm":
                                Preference.Clock["RepeatAlarm"] = Preference.DEFAULT_REPEAT_ALARM;
                                break;

                            case "RepeatWeekdays":
                                Preference.Clock["RepeatWeekdays"] = "[]";
                                break;

                            case "AlarmHourOption":
                                Preference.Clock["AlarmHourOption"] = 6;
                                break;

                            case "AlarmMinuteOption":
                                Preference.Clock["AlarmMinuteOption"] = 0;
                                break;

                            case "AlarmPeriodOption":
                                Preference.Clock["AlarmPeriodOption"] = 0;
                                break;

                            case "ColorOption":
                                Preference.Clock["ColorOption"] = Preference.DEFAULT_COLOR_OPTION;
                                break;

                            case "Opacity":
                                Preference.Clock["Opacity"] = Preference.DEFAULT_CLOCK_OPACITY;
                                break;

                            default:
                                continue;
                        }

                        // This is set only for a value repaired above. A key not listed above
                        // stays null and does not make the file be rewritten.
                        shouldSave = true;
                    }
                }

                // Check top/left value
                try
                {
                    // Throws both when the value is not numeric and when the key is missing, since
                    // the indexer then gives null and ToString fails. Either way the default
                    // position is stored.
                    double.Parse(Preference.Clock["Top"].ToString());
                }
                catch
                {
                    Preference.Clock["Top"] = Preference.DEFAULT_CLOCK_FORM_TOP;
                    shouldSave = true;
                }

                try
                {
                    double.Parse(Preference.Clock["Left"].ToString());
                }
                catch
                {
                    Preference.Clock["Left"] = Preference.DEFAULT_CLOCK_FORM_LEFT;
                    shouldSave = true;
                }

                if (shouldSave)
                {
                    // Writes the repaired object and reloads it. The second pass finds the
                    // repaired values in place and so normally does not save again.
                    File.WriteAllText(path, Preference.Clock.ToString());
                    ReadConfig(path);
                }
            }
            else
            {
                // Creates the file at the default path rather than at path; the constructor, the
                // only caller shown, passes that same default path.
                Preference.CreateConfig(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.DEFAULT_CLOCK_CONFIG_JSON);
                ReadConfig(Preference.DEFAULT_CLOCK_CONFIG_PATH);
            }
        }

        /// <summary>
        /// Lets the user drag the window with the left button. DragMove returns only once the
        /// button is released, so the Top and Left read afterwards are the new position. That
        /// position is saved for the constructor to restore.
        /// </summary>
        private void ClockWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
                Preference.Clock["Top"] = Top;
                Preference.Clock["Left"] = Left;
                File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            }
        }

        /// <summary>
        /// Grows the window to reveal the settings bar while the pointer is over it.
        /// </summary>
        private void ClockWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            Height = 316;
            settingBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shrinks back and hides the bar only when neither popup is open, so an open settings or
        /// alarm popup keeps the bar in place.
        /// </summary>
        private void ClockWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!settingsPopup.IsOpen && !alarmPopup.IsOpen)
            {
                Height = 280;
                settingBar.Visibility = Visibility.Collapsed;
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            settingsPopup.IsOpen = true;
        }

        /// <summary>
        /// Only hides the window. Clearing IsCurrentWinOpen ends the SetTime loop after its current
        /// pass.
        /// </summary>
        private void Exit_Click(object sender, EventArgs e)
        {
            Hide();
            IsCurrentWinOpen = false;
            _client.TrackEvent("ClockExit_Click", _trackedProperties);
        }

        /// <summary>
        /// Applies the saved theme at startup. Only the exact string "white" selects white text on
        /// a black grid; a missing, null or any other value falls back to the black-text look. Each
        /// branch matches the visuals of WhiteOption_Checked and BlackOption_Checked.
        /// </summary>
        private void RefreshColor()
        {
            if (Preference.Clock.TryGetValue("ColorOption", out JToken value) && value != null && value.ToString() == "white")
            {
                whiteOption.IsChecked = true;
                Period.Foreground = repeatText.Foreground = timeText.Foreground = Hour.Foreground = Minute.Foreground = (Brush)_brushConverter.ConvertFrom("#FFFFFF");
                ClockGrid.Color = (Color)_colorConverter.ConvertFrom("#000000");
                alarmSvg.Visibility = Visibility.Visible;
                alarmEditSvg.Visibility = Visibility.Visible;
                blackAlarmSvg.Visibility = Visibility.Collapsed;
                blackAlarmEditSvg.Visibility = Visibility.Collapsed;
            }
            else
            {
                blackOption.IsChecked = true;
                Period.Foreground = repeatText.Foreground = timeText.Foreground = Hour.Foreground = Minute.Foreground = (Brush)_brushConverter.ConvertFrom("#1B1B1B");
                ClockGrid.Color = (Color)_colorConverter.ConvertFrom("#FFFFFF");
                alarmSvg.Visibility = Visibility.Collapsed;
                alarmEditSvg.Visibility = Visibility.Collapsed;
                blackAlarmSvg.Visibility = Visibility.Visible;
                blackAlarmEditSvg.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Applies the saved opacity to the grid, slider and percentage label. Without a saved
        /// value it uses defaultValue, but a default of zero is raised to 0.01 for the grid and
        /// slider while the label still shows zero. For example, the constructor's 0 gives opacity
        /// 0.01 with a zero-percent label.
        /// </summary>
        private void RefreshOpacity(double defaultValue)
        {
            if (Preference.Clock.TryGetValue("Opacity", out JToken value) && value != null)
            {
                // A stored value that cannot convert to double makes ToObject throw here.
                double opacity = value.ToObject<double>();
                ClockGrid.Opacity = opacity;
                opacitySlider.Value = opacity;
                opacityValue.Text = opacity.ToString("P0");
            }
            else
            {
                if (Math.Abs(defaultValue - 0) < 0.0001)
                {
                    ClockGrid.Opacity = 0.01;
                    opacitySlider.Value = 0.01;
                }
                else
                {
                    ClockGrid.Opacity = defaultValue;
                    opacitySlider.Value = defaultValue;
                }
                opacityValue.Text = defaultValue.ToString("P0");
            }
        }

        /// <summary>
        /// Sets the switch, its label and both alarm sections from AlarmToggle. Only "on" turns
        /// them on; anything else, including a missing key, turns them off. Any exception is
        /// swallowed, leaving the controls as far as the updates got.
        /// </summary>
        private void SetToggle()
        {
            try
            {
                if (Preference.Clock.TryGetValue("AlarmToggle", out JToken value) && value != null && value.ToString() == "on")
                {
                    toggleSwitch.IsChecked = true;
                    ToggleSwitchText.Text = "开";
                    alarmSection.Visibility = Visibility.Visible;
                    alarmSectionInPopup.Visibility = Visibility.Visible;
                }
                else
                {
                    toggleSwitch.IsChecked = false;
                    ToggleSwitchText.Text = "关";
                    alarmSection.Visibility = Visibility.Collapsed;
                    alarmSectionInPopup.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        /// <summary>
        /// Restores the alarm editor from the saved indexes and repeat settings and returns true.
        /// It returns false, touching no control, when any of the three time keys is missing or
        /// null. Each index feeds both SelectedIndex and an option list, so it must be in range:
        /// hour 0 to 11, minute 0 to 59, period 0 or 1. For example, stored 6, 30, 1 gives the text
        /// "07:30 PM".
        /// </summary>
        private bool RestoreAlarmSetting()
        {
            if (Preference.Clock.TryGetValue("AlarmHourOption", out JToken hourToken)
                && hourToken != null
                && Preference.Clock.TryGetValue("AlarmMinuteOption", out JToken minuteToken)
                && minuteToken != null
                && Preference.Clock.TryGetValue("AlarmPeriodOption", out JToken periodToken)
                && periodToken != null)
            {
                int hour = hourToken.ToObject<int>();
                int minute = minuteToken.ToObject<int>();
                int period = periodToken.ToObject<int>();

                hourSelector.SelectedIndex = hour;
                minuteSelector.SelectedIndex = minute;
                periodSelector.SelectedIndex = period;
                timeText.Text = _hourOptions[hour] + ":" + _minuteOptions[minute] + " " + _periodOptions[period];

                // RepeatWeekdays is a JSON string holding an array of weekday characters, so it is
                // parsed twice: once as a token and once here.
                // A missing list counts as empty.
                ArrayList weekDays = JsonConvert.DeserializeObject<ArrayList>(Preference.Clock["RepeatWeekdays"]?.ToString() ?? "[]");
                // Repeat counts as off when RepeatAlarm is "no" or the list is empty. An empty
                // list with RepeatAlarm "yes" still clears every day.
                if (Preference.Clock["RepeatAlarm"]?.ToString() == "no" || weekDays.Count == 0)
                {
                    repeatAlarmCheckBox.IsChecked = false;
                    repeatMonBtn.IsChecked = false;
                    repeatTueBtn.IsChecked = false;
                    repeatWedBtn.IsChecked = false;
                    repeatThuBtn.IsChecked = false;
                    repeatFriBtn.IsChecked = false;
                    repeatSatBtn.IsChecked = false;
                    repeatSunBtn.IsChecked = false;
                    repeatText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    repeatAlarmCheckBox.IsChecked = true;
                    // Seven entries are taken as every day without checking which characters they
                    // are.
                    if (weekDays.Count == 7)
                    {
                        repeatText.Text = "每天(重复)";
                        repeatMonBtn.IsChecked = true;
                        repeatTueBtn.IsChecked = true;
                        repeatWedBtn.IsChecked = true;
                        repeatThuBtn.IsChecked = true;
                        repeatFriBtn.IsChecked = true;
                        repeatSatBtn.IsChecked = true;
                        repeatSunBtn.IsChecked = true;
                    }
                    else
                    {
                        // Builds the label in stored order: ["一","三"] gives 周一,三 followed by the
                        // repeat suffix. Each known character also checks its weekday button; an
                        // unknown character reaches only the label.
                        var repeatTextString = "周";
                        for (int i = 0; i < weekDays.Count; i++)
                        {
                            if (weekDays[i].ToString() == "一") repeatMonBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "二") repeatTueBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "三") repeatWedBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "四") repeatThuBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "五") repeatFriBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "六") repeatSatBtn.IsChecked = true;
                            if (weekDays[i].ToString() == "日") repeatSunBtn.IsChecked = true;

                            if (i == 0)
                                repeatTextString += weekDays[i].ToString();
                            else
                                repeatTextString += "," + weekDays[i].ToString();
                        }

                        repeatText.Text = repeatTextString + "(重复)";
                    }
                }
                // Sent only when a saved alarm time was found and restored.
                _client.TrackEvent("Clock_LoadAlarms", _trackedProperties);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the grid at 0.01 when the slider reaches zero. It saves the grid value rather than
        /// the slider value, so a zero slider saves 0.01, and RefreshOpacity restores the slider to
        /// 0.01 next time. The label follows the slider, so here it shows zero. Every value change
        /// rewrites the whole config file.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (opacitySlider.Value == 0)
            {
                ClockGrid.Opacity = 0.01;
            }
            else
            {
                ClockGrid.Opacity = opacitySlider.Value;
            }
            opacityValue.Text = opacitySlider.Value.ToString("P0");
            Preference.Clock["Opacity"] = ClockGrid.Opacity;
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
        }

        /// <summary>
        /// Switches to white text on a black grid with the light alarm icons, then stores "white"
        /// so RefreshColor restores this theme at the next start.
        /// </summary>
        private void WhiteOption_Checked(object sender, RoutedEventArgs e)
        {
            Period.Foreground = repeatText.Foreground = timeText.Foreground = Hour.Foreground = Minute.Foreground = (Brush)_brushConverter.ConvertFrom("#FFFFFF");
            ClockGrid.Color = (Color)_colorConverter.ConvertFrom("#000000");
            alarmSvg.Visibility = Visibility.Visible;
            alarmEditSvg.Visibility = Visibility.Visible;
            blackAlarmSvg.Visibility = Visibility.Collapsed;
            blackAlarmEditSvg.Visibility = Visibility.Collapsed;
            Preference.Clock["ColorOption"] = "white";
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            _client.TrackEvent("Clock_WhiteColor_Set", _trackedProperties);
        }

        /// <summary>
        /// Switches to dark text on a white grid with the dark alarm icons, then stores "black";
        /// RefreshColor treats any value other than "white" this same way.
        /// </summary>
        private void BlackOption_Checked(object sender, RoutedEventArgs e)
        {
            Period.Foreground = repeatText.Foreground = timeText.Foreground = Hour.Foreground = Minute.Foreground = (Brush)_brushConverter.ConvertFrom("#1B1B1B");
            ClockGrid.Color = (Color)_colorConverter.ConvertFrom("#FFFFFF");
            alarmSvg.Visibility = Visibility.Collapsed;
            alarmEditSvg.Visibility = Visibility.Collapsed;
            blackAlarmSvg.Visibility = Visibility.Visible;
            blackAlarmEditSvg.Visibility = Visibility.Visible;
            Preference.Clock["ColorOption"] = "black";
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            _client.TrackEvent("Clock_BlackColor_Set", _trackedProperties);
        }

        /// <summary>
        /// Turning the switch on shows both alarm sections, saves "on", and schedules the alarm
        /// from the current selector values and the saved weekdays.
        /// </summary>
        private void ToggleChecked(object sender, RoutedEventArgs e)
        {
            ToggleSwitchText.Text = "开";
            alarmSection.Visibility = alarmSectionInPopup.Visibility = Visibility.Visible;
            Preference.Clock["AlarmToggle"] = "on";
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            SetAlarm();
        }

        /// <summary>
        /// Turning the switch off saves "off" and cancels through AlarmService. The stored time and
        /// weekdays are kept for the next time it is turned on.
        /// </summary>
        private void ToggleUnchecked(object sender, RoutedEventArgs e)
        {
            ToggleSwitchText.Text = "关";
            alarmSection.Visibility = alarmSectionInPopup.Visibility = Visibility.Collapsed;
            Preference.Clock["AlarmToggle"] = "off";
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            AlarmService.CancelAlarm();
            _client.TrackEvent("Clock_AlarmCancel", _trackedProperties);
        }

        /// <summary>
        /// Unchecking the repeat box clears all seven weekday buttons.
        /// </summary>
        private void RepeatCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            repeatMonBtn.IsChecked = false;
            repeatTueBtn.IsChecked = false;
            repeatWedBtn.IsChecked = false;
            repeatThuBtn.IsChecked = false;
            repeatFriBtn.IsChecked = false;
            repeatSatBtn.IsChecked = false;
            repeatSunBtn.IsChecked = false;
        }

        /// <summary>
        /// Checking any weekday also checks the repeat box, so a chosen day always turns repeat on.
        /// </summary>
        private void Repeat_Weekday_Checked(object sender, RoutedEventArgs e)
        {
            if (repeatAlarmCheckBox.IsChecked == false) repeatAlarmCheckBox.IsChecked = true;
        }

        /// <summary>
        /// Each weekday's unchecked handler clears the repeat box once the other six buttons are
        /// all unchecked; the seven copies differ only in which button they leave out. A null
        /// IsChecked does not count as unchecked here.
        /// </summary>
        private void Repeat_Mon_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatTueBtn.IsChecked == false && repeatWedBtn.IsChecked == false
                && repeatThuBtn.IsChecked == false && repeatFriBtn.IsChecked == false
                 && repeatSatBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Tue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatWedBtn.IsChecked == false
                && repeatThuBtn.IsChecked == false && repeatFriBtn.IsChecked == false
                 && repeatSatBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Wed_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatTueBtn.IsChecked == false
                && repeatThuBtn.IsChecked == false && repeatFriBtn.IsChecked == false
                 && repeatSatBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Thu_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatTueBtn.IsChecked == false
                && repeatWedBtn.IsChecked == false && repeatFriBtn.IsChecked == false
                 && repeatSatBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Fri_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatTueBtn.IsChecked == false
                && repeatWedBtn.IsChecked == false && repeatThuBtn.IsChecked == false
                 && repeatSatBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Sat_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatTueBtn.IsChecked == false
                && repeatWedBtn.IsChecked == false && repeatThuBtn.IsChecked == false
                 && repeatFriBtn.IsChecked == false && repeatSunBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        private void Repeat_Sun_Unchecked(object sender, RoutedEventArgs e)
        {
            if (repeatMonBtn.IsChecked == false && repeatTueBtn.IsChecked == false
                && repeatWedBtn.IsChecked == false && repeatThuBtn.IsChecked == false
                 && repeatFriBtn.IsChecked == false && repeatSatBtn.IsChecked == false)
                repeatAlarmCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Saves the alarm editor. It collects the checked weekdays in Monday-to-Sunday order as
        /// single characters, updates the repeat label, stores the list as a JSON string with
        /// RepeatAlarm set to yes or no, stores the three selector indexes, writes the file and
        /// reschedules. Each selector must have a selection, because a SelectedIndex of -1 would
        /// index the option lists out of range.
        /// </summary>
        private void AlarmEditConfirm(object sender, RoutedEventArgs e)
        {
            ArrayList repeatArray = new();
            if (repeatMonBtn.IsChecked == true) repeatArray.Add("一");
            if (repeatTueBtn.IsChecked == true) repeatArray.Add("二");
            if (repeatWedBtn.IsChecked == true) repeatArray.Add("三");
            if (repeatThuBtn.IsChecked == true) repeatArray.Add("四");
            if (repeatFriBtn.IsChecked == true) repeatArray.Add("五");
            if (repeatSatBtn.IsChecked == true) repeatArray.Add("六");
            if (repeatSunBtn.IsChecked == true) repeatArray.Add("日");
            // Example: Monday and Wednesday checked gives ["一","三"] and the label 周一、三 with the
            // repeat suffix; all seven checked give the every-day label instead.
            if (repeatArray.Count > 0)
            {
                if (repeatArray.Count == 7)
                {
                    repeatText.Text = "每天(重复)";
                }
                else
                {
                    var repeatTextString = "周";
                    for (int i = 0; i < repeatArray.Count; i++)
                    {
                        if (i == 0)
                            repeatTextString += repeatArray[i]?.ToString();
                        else
                            repeatTextString += "、" + repeatArray[i]?.ToString();
                    }
                    repeatText.Text = repeatTextString + "(重复)";
                }

                Preference.Clock["RepeatWeekdays"] = JsonConvert.SerializeObject(repeatArray);
                Preference.Clock["RepeatAlarm"] = "yes";
                repeatText.Visibility = Visibility.Visible;
            }
            else
            {
                // With no days checked an empty JSON list is stored. RestoreAlarmSetting treats it
                // as repeat off, and SetAlarm passes it on as an empty list.
                Preference.Clock["RepeatWeekdays"] = JsonConvert.SerializeObject(repeatArray);
                Preference.Clock["RepeatAlarm"] = "no";
                repeatText.Visibility = Visibility.Collapsed;
            }
            timeText.Text = _hourOptions[hourSelector.SelectedIndex] + ":" + _minuteOptions[minuteSelector.SelectedIndex] + " " + _periodOptions[periodSelector.SelectedIndex];
            Preference.Clock["AlarmHourOption"] = hourSelector.SelectedIndex;
            Preference.Clock["AlarmMinuteOption"] = minuteSelector.SelectedIndex;
            Preference.Clock["AlarmPeriodOption"] = periodSelector.SelectedIndex;
            File.WriteAllText(Preference.DEFAULT_CLOCK_CONFIG_PATH, Preference.Clock.ToString());
            // Must come after RepeatWeekdays is written above, because SetAlarm reads the weekdays
            // back from Preference.Clock.
            SetAlarm();
        }

        /// <summary>
        /// Schedules an alarm for today's date at the time shown in the selectors, reading their
        /// Text rather than their indexes. The 12-hour time is turned into 24-hour: 12 AM gives 0,
        /// 7 PM gives 19, and 12 PM stays 12. The repeat days come from the saved RepeatWeekdays
        /// string, and an absent key counts as an empty list.
        /// </summary>
        private void SetAlarm()
        {
            int hour = int.Parse(hourSelector.Text), minute = int.Parse(minuteSelector.Text);
            string period = periodSelector.Text;
            if (period == "AM" && hour == 12) hour = 0;
            if (period == "PM" && hour != 12) hour += 12;
            DateTime now = DateTime.Now;
            DateTime alarmTime = new(now.Year, now.Month, now.Day, hour, minute, 0);
            AlarmService.SetAlarm(new Alarm(JsonConvert.DeserializeObject<List<string>>(Preference.Clock["RepeatWeekdays"]?.ToString() ?? "[]"), alarmTime, null));
            // Logs the alarm time with its own property set instead of the shared dictionary.
            _client.TrackEvent("Clock_AlarmSet", new Dictionary<string, string>() {
                { "Widget", "Clock" },
                { "Alarm", alarmTime.ToString("yyyy/MM/dd hh:mm tt") }
            });
        }

        /// <summary>
        /// Refresh loop for the background thread. Every 100 ms it writes the current hour and
        /// minute, each padded to two characters, and the period into the labels. Dispatcher.Invoke
        /// runs each update on the UI thread and waits for it to finish before the thread sleeps.
        /// The loop ends once IsCurrentWinOpen is false.
        /// </summary>
        public void SetTime()
        {
            while (IsCurrentWinOpen)
            {
                Dispatcher.Invoke(() =>
                {
                    Hour.Content = Tool.GetDate(Tool.Mode.Hour).PadLeft(2, '0');
                    Minute.Content = Tool.GetDate(Tool.Mode.Minute).PadLeft(2, '0');
                    Period.Content = Tool.GetDate(Tool.Mode.Period);
                });
                Thread.Sleep(100);
            }
        }
    }
}
