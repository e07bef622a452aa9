// Stand-in for EA Nimble's notification center and listener (NimbleBridge_NotificationCenter/_NotificationListener), for the console port.
using System.Collections.Generic;

public class NimbleBridge_NotificationListener
{
    public delegate void NotificationCallback(string name, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);

    private readonly NotificationCallback m_callback;

    public NimbleBridge_NotificationListener(NotificationCallback callback)
    {
        m_callback = callback;
    }

    internal void Notify(string name, Dictionary<string, object> userData)
    {
        m_callback(name, userData, this);
    }
}

public static class NimbleBridge_NotificationCenter
{
    private static readonly Dictionary<string, List<NimbleBridge_NotificationListener>> s_listeners = new Dictionary<string, List<NimbleBridge_NotificationListener>>();

    public static void RegisterListener(string name, NimbleBridge_NotificationListener listener)
    {
        List<NimbleBridge_NotificationListener> list;
        if (!s_listeners.TryGetValue(name, out list))
        {
            list = new List<NimbleBridge_NotificationListener>();
            s_listeners[name] = list;
        }
        if (!list.Contains(listener))
        {
            list.Add(listener);
        }
    }

    public static void UnregisterListener(NimbleBridge_NotificationListener listener)
    {
        foreach (List<NimbleBridge_NotificationListener> list in s_listeners.Values)
        {
            list.Remove(listener);
        }
    }

    // The SDK's components post here when one of their requests has finished.
    internal static void Post(string name, Dictionary<string, object> userData)
    {
        List<NimbleBridge_NotificationListener> list;
        if (s_listeners.TryGetValue(name, out list))
        {
            foreach (NimbleBridge_NotificationListener listener in list.ToArray())
            {
                listener.Notify(name, userData);
            }
        }
    }
}
