using System;
using System.Collections.Generic;
using UnityEngine;

public enum TimeScaleSource
{
    FastForward,
}

// Each source may ask for its own time scale; Time.timeScale is the product of those still running.
public static class TimeScaleManager
{
    private static readonly Dictionary<TimeScaleSource, float> s_scales = new Dictionary<TimeScaleSource, float>();

    public static void Reset()
    {
        s_scales.Clear();
        Apply();
    }

    public static void EndTimeScale(TimeScaleSource source, Action onEnded = null)
    {
        s_scales.Remove(source);
        Apply();
        if (onEnded != null)
            onEnded();
    }

    // This frame's delta time without the time scale applied.
    public static float GetAdjustedDeltaTime()
    {
        return Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : Time.unscaledDeltaTime;
    }

    private static void Apply()
    {
        float scale = 1f;
        foreach (float s in s_scales.Values)
            scale *= s;
        Time.timeScale = scale;
    }
}
