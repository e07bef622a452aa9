// Stand-in for the Wwise sound engine API (AkSoundEngine, AKRESULT, AkCallbackType), for the console port: records what it is given.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT {
    AK_Success = 1,
    AK_Fail = 2,
    AK_IDNotFound = 15,
    AK_InvalidParameter = 31,
}

public enum AkCallbackType {
    AK_Marker = 0x0004,
    AK_MusicSyncUserCue = 0x2000,
}

public static class AkSoundEngine {
    public class PostedEvent {
        public string EventName;
        public GameObject GameObject;
        public Vector3? Position;
        public uint PlayingId;
        public uint Flags;
    }

    private static uint s_nextPlayingId = 1;
    private static readonly List<PostedEvent> s_postedEvents = new List<PostedEvent>();
    private static readonly List<uint> s_playing = new List<uint>();
    private static readonly Dictionary<uint, string> s_filePackages = new Dictionary<uint, string>();
    private static readonly Dictionary<uint, string> s_banks = new Dictionary<uint, string>();
    private static readonly Dictionary<GameObject, Dictionary<string, string>> s_switches = new Dictionary<GameObject, Dictionary<string, string>>();
    private static readonly Dictionary<string, float> s_rtpcValues = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<GameObject, Vector3> s_positions = new Dictionary<GameObject, Vector3>();
    private static readonly Dictionary<string, List<string>> s_markers = LoadMarkers();
    private static readonly Dictionary<string, List<string>> s_userCues = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

    // What the engine was given, for tests and the host to read.
    public static List<PostedEvent> PostedEvents { get { return s_postedEvents; } }
    public static List<uint> PlayingIds { get { return s_playing; } }
    public static Dictionary<uint, string> FilePackages { get { return s_filePackages; } }
    public static Dictionary<uint, string> LoadedBanks { get { return s_banks; } }
    public static Dictionary<GameObject, Dictionary<string, string>> Switches { get { return s_switches; } }
    public static Dictionary<string, float> RTPCValues { get { return s_rtpcValues; } }
    public static int StopAllCount { get; private set; }
    // The markers the sounds of an event carry (the sound banks' voice-line markers, read from Wwise/data/markers.json)
    // and the music user cues (none by default); a test may add its own.
    public static Dictionary<string, List<string>> EventMarkers { get { return s_markers; } }
    public static Dictionary<string, List<string>> EventUserCues { get { return s_userCues; } }

    private static Dictionary<string, List<string>> LoadMarkers() {
        var markers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Wwise", "data", "markers.json");
        if (System.IO.File.Exists(path)) {
            foreach (var pair in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(System.IO.File.ReadAllText(path))) {
                markers[pair.Key] = pair.Value;
            }
        }
        return markers;
    }

    // Wwise ids are the 32-bit FNV-1 hash of the lower-case name.
    public static uint GetIDFromString(string name) {
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant()) {
            hash = unchecked(hash * 16777619) ^ (byte)c;
        }
        return hash;
    }

    public static AKRESULT LoadFilePackage(string in_pszFilePackageName, out uint out_uPackageID, int in_memPoolID) {
        out_uPackageID = 0;
        if (string.IsNullOrEmpty(in_pszFilePackageName)) {
            return AKRESULT.AK_InvalidParameter;
        }
        // No package file is opened: any non-empty name succeeds and its id is the hash of the
        // name, whereas Wwise fails for a package it cannot find.
        out_uPackageID = GetIDFromString(in_pszFilePackageName);
        s_filePackages[out_uPackageID] = in_pszFilePackageName;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadAllFilePackages() {
        s_filePackages.Clear();
        return AKRESULT.AK_Success;
    }

    public static AKRESULT LoadBank(string in_pszString, int in_memPoolId, out uint out_bankID) {
        out_bankID = 0;
        if (string.IsNullOrEmpty(in_pszString)) {
            return AKRESULT.AK_InvalidParameter;
        }
        // No bank file is read: any non-empty name loads, whereas Wwise fails for a bank file it
        // cannot find.
        out_bankID = GetIDFromString(in_pszString);
        s_banks[out_bankID] = in_pszString;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadBank(uint in_bankID, IntPtr in_pInMemoryBankPtr) {
        return s_banks.Remove(in_bankID) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID) {
        if (string.IsNullOrEmpty(in_pszSwitchGroup) || in_gameObjectID == null) {
            return AKRESULT.AK_InvalidParameter;
        }
        Dictionary<string, string> groups;
        if (!s_switches.TryGetValue(in_gameObjectID, out groups)) {
            groups = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            s_switches[in_gameObjectID] = groups;
        }
        groups[in_pszSwitchGroup] = in_pszSwitchState;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value) {
        if (string.IsNullOrEmpty(in_pszRtpcName)) {
            return AKRESULT.AK_InvalidParameter;
        }
        s_rtpcValues[in_pszRtpcName] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetObjectPosition(GameObject in_gameObjectID, Vector3 in_position) {
        if (in_gameObjectID == null) {
            return AKRESULT.AK_InvalidParameter;
        }
        s_positions[in_gameObjectID] = in_position;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnregisterGameObj(GameObject in_gameObjectID) {
        if (in_gameObjectID == null) {
            return AKRESULT.AK_InvalidParameter;
        }
        s_switches.Remove(in_gameObjectID);
        return s_positions.Remove(in_gameObjectID) ? AKRESULT.AK_Success : AKRESULT.AK_IDNotFound;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID) {
        return PostEvent(in_pszEventName, in_gameObjectID, 0, null, null);
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie) {
        if (string.IsNullOrEmpty(in_pszEventName)) {
            return 0;
        }
        // Any non-empty event name gets a fresh playing id here; Wwise returns 0 for an event not
        // in a loaded bank.
        var posted = new PostedEvent { EventName = in_pszEventName, GameObject = in_gameObjectID, PlayingId = s_nextPlayingId++, Flags = in_uFlags };
        Vector3 pos;
        if (in_gameObjectID != null && s_positions.TryGetValue(in_gameObjectID, out pos)) {
            posted.Position = pos;
        }
        s_postedEvents.Add(posted);
        // The stub never ends an event, so an id stays listed until StopAll, whereas in Wwise an
        // event ends when its sounds finish.
        s_playing.Add(posted.PlayingId);

        // Wwise calls back from the audio thread and the callbacks reach the game on the next frame.
        List<string> labels;
        // Every marker of the event is scheduled at once with no delay, not at its place in the
        // sound as in Wwise.
        if (in_pfnCallback != null && (in_uFlags & (uint)AkCallbackType.AK_Marker) != 0 && s_markers.TryGetValue(in_pszEventName, out labels)) {
            foreach (string label in labels.ToArray()) {
                Engine.After(0f, () => in_pfnCallback(in_pCookie, AkCallbackType.AK_Marker, new AkCallbackManager.AkMarkerCallbackInfo { strLabel = label }));
            }
        }
        if (in_pfnCallback != null && (in_uFlags & (uint)AkCallbackType.AK_MusicSyncUserCue) != 0 && s_userCues.TryGetValue(in_pszEventName, out labels)) {
            foreach (string cue in labels.ToArray()) {
                Engine.After(0f, () => in_pfnCallback(in_pCookie, AkCallbackType.AK_MusicSyncUserCue, new AkCallbackManager.AkMusicSyncCallbackInfo { pszUserCueName = cue }));
            }
        }
        return posted.PlayingId;
    }

    public static void StopAll() {
        s_playing.Clear();
        StopAllCount++;
    }
}
