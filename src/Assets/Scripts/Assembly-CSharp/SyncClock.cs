/*
 * Keeps a shared game clock in milliseconds. After SyncToRemote, the next TickClock advances it by
 * the real local time elapsed, and later ticks add the given step.
 */
using System;
using UnityEngine;

public static class SyncClock
{
    private static DateTime? s_remoteTimeSet;

    private static long m_remoteTime;

    public static long Current => m_remoteTime;

    public static void SyncToRemote(long remoteTime)
    {
        m_remoteTime = remoteTime;
        s_remoteTimeSet = DateTime.Now;
    }

    public static void TickClock(long ms)
    {
        if (s_remoteTimeSet.HasValue)
        {
            DateTime now = DateTime.Now;
            // The elapsed time replaces the step for this one tick. Clearing the stamp returns
            // later ticks to fixed steps.
            long elapsedMs = (long)((now - s_remoteTimeSet.Value).TotalMilliseconds);
            m_remoteTime += elapsedMs;
            s_remoteTimeSet = null;
        }
        else
        {
            m_remoteTime += ms;
        }
    }
}
