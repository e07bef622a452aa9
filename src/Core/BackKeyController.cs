using System;
using System.Collections.Generic;

// The Android back key: a stack of "go back" callbacks pushed by the windows as they open.
public static class BackKeyController
{
    public enum BackKeyCallbackKey
    {
        NONE,
    }

    private class Entry
    {
        public Action Callback;
        public BackKeyCallbackKey Key;
    }

    private static readonly List<Entry> s_stack = new List<Entry>();

    public static void PushNavigationCallback(Action callback)
    {
        PushNavigationCallback(callback, BackKeyCallbackKey.NONE);
    }

    public static void PushNavigationCallback(Action callback, BackKeyCallbackKey key)
    {
        if (callback != null)
        {
            s_stack.Add(new Entry { Callback = callback, Key = key });
        }
    }

    // Pops the latest callback pushed under key and runs it; false when there is none.
    public static bool GoBack()
    {
        return GoBack(BackKeyCallbackKey.NONE);
    }

    public static bool GoBack(BackKeyCallbackKey key)
    {
        for (int i = s_stack.Count - 1; i >= 0; --i)
        {
            if (s_stack[i].Key == key)
            {
                Action callback = s_stack[i].Callback;
                s_stack.RemoveAt(i);
                callback();
                return true;
            }
        }
        return false;
    }

    public static void RemoveLast()
    {
        if (s_stack.Count > 0)
        {
            s_stack.RemoveAt(s_stack.Count - 1);
        }
    }

    // Drops the callbacks at the top of the stack that belong to target.
    public static void RemoveAllLastWithTarget(object target)
    {
        while (s_stack.Count > 0 && ReferenceEquals(s_stack[s_stack.Count - 1].Callback.Target, target))
        {
            s_stack.RemoveAt(s_stack.Count - 1);
        }
    }
}
