using System;

namespace Ralvolix.Core.Interfaces
{
    /// <summary>
    /// Local notifications, shown by the platform.
    /// </summary>
    public interface INotificationService
    {
        void ScheduleNotification(string title, string message, DateTime notifyTime);

        void CancelAllNotifications();
    }
}
