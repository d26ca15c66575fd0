/*
 * Holds the file locations, in-memory JSON documents and first-run default contents for three
 * configuration areas (wallpaper, clock and to-do), plus the record types stored inside them. Each
 * area pairs a JObject that starts empty, a file path under BASE_DIR, and a default JSON string
 * built by serializing an anonymous object whose property names become the JSON keys. CreateConfig
 * writes a given string to a given path, creating BASE_DIR first.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Wallpaper.Common.Configuration
{
    public class SavedTask
    {
        public Guid Id { get; set; }
        public string Content { get; set; }
        public bool IsTodo { get; set; }
        public bool IsComplete { get; set; }
        public bool NotificationSet { get; set; }
        public bool NotificationExpired { get; set; }
        public string TaskHour { get; set; }
        public string TaskMinute { get; set; }
        public string TaskPeriod { get; set; }
        public DateTime TaskDate { get; set; }
        public DateTime SavedTime { get; set; }
        public string DisplayedTime { get; set; }
    }

    /// <summary>
    /// One wallpaper record, in the shape of the SavedWallpapers list of the wallpaper
    /// configuration.
    /// </summary>
    public class SavedWallpaper
    {
        public string StartDate { get; set; }
        public string FullStartDate { get; set; }
        public Uri Url { get; set; }
        public string Copyright { get; set; }
        public string CopyrightLink { get; set; }
        public string Title { get; set; }
    }


    public static class Preference
    {
        #region 配置文件存储路径

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above every path that
        /// is combined with it.
        /// </summary>
        public static string BASE_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Wallpaper");

        #region 壁纸配置

        public static JObject Wallpaper = new();
        public static string DEFAULT_WALLPAPER_CONFIG_PATH = Path.Combine(BASE_DIR, "config_wallpaper.json");
        /// <summary>
        /// Constants are compiled in, so using DEFAULT_WALLPAPER_TOGGLE before its declaration
        /// works; the result is {"ToggleWallpaper":false,"SavedWallpapers":[]}.
        /// </summary>
        public static string DEFAULT_WALLPAPER_CONFIG_JSON = JsonConvert.SerializeObject(
            new
            {
                ToggleWallpaper = DEFAULT_WALLPAPER_TOGGLE,
                SavedWallpapers = new List<SavedWallpaper>()
            }
        );

        #endregion

        #region 时钟配置

        public static JObject Clock = new();
        public static string DEFAULT_CLOCK_CONFIG_PATH = Path.Combine(BASE_DIR, "config_clock.json");
        /// <summary>
        /// The alarm time defaults are strings rather than numbers, so any reader must parse them;
        /// RepeatWeekdays starts as an empty array.
        /// </summary>
        public static string DEFAULT_CLOCK_CONFIG_JSON = JsonConvert.SerializeObject(
            new
            {
                ColorOption = DEFAULT_COLOR_OPTION,
                AlarmToggle = DEFAULT_ALARM_TOGGLE,
                RepeatAlarm = DEFAULT_REPEAT_ALARM,
                RepeatWeekdays = new List<string>(),
                AlarmHourOption = "6",
                AlarmMinuteOption = "0",
                AlarmPeriodOption = "0",
                Opacity = DEFAULT_CLOCK_OPACITY,
                Top = DEFAULT_CLOCK_FORM_TOP,
                Left = DEFAULT_CLOCK_FORM_LEFT
            }
        );

        #endregion

        #region 代办事项配置
        public static JObject ToDo = new();
        public static string DEFAULT_TODO_CONFIG_PATH = Path.Combine(BASE_DIR, "config_todo.json");
        /// <summary>
        /// The notification time defaults to 07:00 AM, stored as three separate string parts.
        /// </summary>
        public static string DEFAULT_TODO_CONFIG_JSON = JsonConvert.SerializeObject(
            new
            {
                TodoTasks = new List<SavedTask>(),
                CompleteTasks = new List<SavedTask>(),
                NotificationHour = "07",
                NotificationMinute = "00",
                NotificationPeriod = "AM",
                Opacity = DEFAULT_TODO_OPACITY,
                Top = DEFAULT_TODO_FORM_TOP,
                Left = DEFAULT_TODO_FORM_LEFT
            }
        );

        #endregion

        #endregion

        #region 配置记忆

        #region 壁纸配置

        public const bool DEFAULT_WALLPAPER_TOGGLE = false;

        #endregion

        #region 时钟配置

        public const string DEFAULT_COLOR_OPTION = "white";

        public const string DEFAULT_ALARM_TOGGLE = "off";

        public const string DEFAULT_REPEAT_ALARM = "no";

        public const double DEFAULT_CLOCK_OPACITY = 0.4;

        public const double DEFAULT_CLOCK_FORM_TOP = 0;

        public const double DEFAULT_CLOCK_FORM_LEFT = 0;

        #endregion

        #region 代办事项配置

        public const double DEFAULT_TODO_OPACITY = 0.4;

        public const double DEFAULT_TODO_FORM_TOP = 0;

        public const double DEFAULT_TODO_FORM_LEFT = 0;

        #endregion

        #endregion

        #region 方法

        /// <summary>
        /// Overwrites any existing file at path. Only BASE_DIR is created here, so path must lie in
        /// BASE_DIR or in a directory that already exists.
        /// </summary>
        public static void CreateConfig(string path, string content)
        {
            // Directory creation sits outside the try, so a failure here is not caught and reaches
            // the caller.
            if (!Directory.Exists(BASE_DIR))
            {
                Directory.CreateDirectory(BASE_DIR);
            }

            try
            {
                File.WriteAllText(path, content);
            }
            catch (Exception ex)
            {
                // Any write failure shows the full exception text in a WPF message box and then
                // ends the process with exit code 0.
                MessageBox.Show("创建配置文件出现错误，错误信息：\r\n" + ex.ToString(), "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }


        #endregion


    }
}
