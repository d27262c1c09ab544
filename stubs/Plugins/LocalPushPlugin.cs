// Stand-in for the local push notification plug-in: no OS to hand them to, so it keeps the list that would be scheduled.
using System.Collections.Generic;

public class LocalPushPlugin
{
    public readonly List<string[]> Scheduled = new List<string[]>();

    public void SetLocalPushNotificationOnce(string id, string message, string title, string timing, string badge, string sound)
    {
        Scheduled.Add(new[] { id, message, title, timing, badge, sound });
    }

    public void CancelAllPushNotification()
    {
        Scheduled.Clear();
    }
}
