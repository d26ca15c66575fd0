/*
 * Keeps one process-wide list of notifications, subscribes to each one's NotificationRaised, and
 * re-raises it from a single static event with the notification as sender. Adding sorts the list
 * by TimeLeft, and because every TimeLeft shrinks at the same rate, that order stays correct over
 * time. Removing unsubscribes and disposes the notification, which stops its timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wallpaper.Widget.ToDo.Models;

namespace Wallpaper.Widget.ToDo.Services
{
    public static class NotificationService
    {
        private static List<Notification> Notifications = new List<Notification>();
        public static event EventHandler? NotificationRaised;
        /// <summary>
        /// IsActive is read at call time, so each access builds a fresh list of the notifications
        /// whose time has not yet passed.
        /// </summary>
        public static List<Notification> ActiveNotifications => Notifications.FindAll(x => x.IsActive);

        public static void RemoveNotification(Notification notification)
        {
            Notifications.Remove(notification);
            notification.NotificationRaised -= NotificationServiceRaised;
            notification.Dispose();
        }

        /// <summary>
        /// Removes every notification of the task, so that it no longer reminds.
        /// </summary>
        public static void RemoveNotifications(TaskInfo task)
        {
            // FindAll builds a separate list first, so RemoveNotification can take items out of
            // Notifications during the loop.
            Notifications.FindAll(x => x.IsFor(task)).ForEach(RemoveNotification);
        }

        public static void SetNotification(Notification? notification)
        {
            if (notification == null)
            {
                return;
            }

            Notifications.Add(notification);
            notification.NotificationRaised += NotificationServiceRaised;
            Notifications = Notifications.OrderBy(q => q.TimeLeft).ToList();
        }

        private static void NotificationServiceRaised(object? sender, EventArgs e)
        {
            OnNotificationRaised((Notification)sender!);
        }

        public static List<Notification> GetNotifications()
        {
            // Returns a copy, so callers cannot change the service's own list.
            return Notifications.ToList();
        }

        public static Notification? GetNextNotification()
        {
            if (!ActiveNotifications.Any())
            {
                return null;
            }

            return ActiveNotifications.OrderBy(q => q.TimeLeft).FirstOrDefault();
        }

        private static void OnNotificationRaised(Notification notification)
        {
            NotificationRaised?.Invoke(notification, EventArgs.Empty);
        }
    }
}
