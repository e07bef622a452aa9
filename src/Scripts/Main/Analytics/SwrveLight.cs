/*
 * Writes a fixed completion value into player preferences under a fixed key, marking the anonymous
 * flow done.
 */
using UnityEngine;

public class SwrveLight
{
    static string s_swrveAnonPrefKey = "swrve_anon_ident";
    static string s_swrveAnonPrefDoneSentinel = "done";

    public static void PostAnonEvent(string eventName)
    {
    }


    public static void MarkAnonComplete()
    {
        PlayerPrefs.SetString( s_swrveAnonPrefKey, s_swrveAnonPrefDoneSentinel );
    }
}
