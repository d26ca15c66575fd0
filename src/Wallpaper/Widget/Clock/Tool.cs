/*
 * Formats the current local time as one clock part: the twelve-hour hour, the minute or the AM/PM
 * marker.
 */
using System;

namespace Wallpaper.Widget.Clock
{
    public class Tool
    {
        public enum Mode
        {
            Hour, Minute, Period
        }

        public static string GetDate(Mode mode)
        {
            string rst;
            switch (mode)
            {
                case Mode.Hour:
                    // "hh" pads to two digits, so 3 PM gives "03".
                    rst = DateTime.Now.ToString("hh");
                    break;
                case Mode.Minute:
                    // Minutes are not padded, so 5 gives "5".
                    rst = DateTime.Now.Minute.ToString();
                    break;
                default:
                    // Period and any other value land here, and the Chinese designators become AM
                    // and PM.
                    rst = DateTime.Now.ToString("tt").Replace("上午", "AM").Replace("下午", "PM");
                    break;
            }

            return rst;
        }
    }
}
