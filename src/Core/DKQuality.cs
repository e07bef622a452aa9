// Graphics quality switches, lowered when the frame rate drops and restored when it recovers.
public static class DKQuality
{
    public const int c_DEFAULT_MAX_EFFECTS = 20;
    public const int c_LOW_MAX_EFFECTS = 8;
    /// <summary>
    /// The gap between the two thresholds keeps the mode from flickering: below 20 fps it turns
    /// low, above 28 it recovers, and a rate such as 24 keeps whichever mode it was already in.
    /// </summary>
    public const float c_LOW_FPS = 20f;
    public const float c_RECOVERED_FPS = 28f;

    public static bool s_doLighting = true;
    public static bool s_createWallLights = true;
    public static bool s_useHalfSizedTextures = false;
    public static bool s_disableAudio = false;
    public static int s_maxNumEffects = c_DEFAULT_MAX_EFFECTS;
    public static float s_buildingLODHeight = 30f;

    private static bool s_lowFramerate;

    /// <summary>
    /// Only flips the flag; effects and lighting change when UpdateQualitySettings runs next.
    /// </summary>
    public static void UpdateQualitySettingsFramerateChange()
    {
        float fps = TurnController.CurrentFps();
        if (!s_lowFramerate && fps < c_LOW_FPS)
        {
            s_lowFramerate = true;
        }
        else if (s_lowFramerate && fps > c_RECOVERED_FPS)
        {
            s_lowFramerate = false;
        }
    }

    public static void UpdateQualitySettings()
    {
        // Low mode means 8 effects and no lighting; wall lights, textures and audio are left as
        // they are.
        s_maxNumEffects = s_lowFramerate ? c_LOW_MAX_EFFECTS : c_DEFAULT_MAX_EFFECTS;
        s_doLighting = !s_lowFramerate;
    }
}
