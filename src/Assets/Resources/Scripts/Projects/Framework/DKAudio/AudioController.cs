/*
 * Wraps the Ak sound engine for the game through one MonoBehaviour instance and static members
 * that any code can call. Awake registers that instance, which holds inspector-set event names,
 * switch groups, volume parameter names and music cues, and fills the throttle tables. Every post
 * is routed through InternalPostEvent, which drops it when audio is disabled or muted, when the
 * name is empty or "None", or when the throttle tables say it fired too recently, and which
 * attaches marker or music-cue callbacks to some events. LoadAudioBanks loads packages and banks
 * and then restores saved volume and output settings from PlayerPrefs, and UnloadAllAudioBanks
 * releases them. Most static members read s_instance, so Awake must run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only the first instance to run Awake becomes the shared one; the static accessors below hand out
/// its serialized event groups, so its inspector values are what every caller posts.
/// </summary>
public class AudioController : MonoBehaviour {
    /// <summary>
    /// Turns on the bracketed log lines for switches, posts, throttling, bank loads and callbacks;
    /// it is read through s_instance, so only the registered instance's value counts.
    /// </summary>
    public bool EnableLogging;
    /// <summary>
    /// Without this, posts on a game object whose name ends in "_step" (case-insensitive) are left
    /// out of the log even when EnableLogging is on.
    /// </summary>
    public bool LogFootsteps;
    public AudioController.AudioGamestatValues GamestatValues;
    public AudioController.AudioSwitchGroups SwitchGroups;
    public AudioController.AudioVolumeGroups VolumeGroups;
    public AudioController.GlobalAudioEvents GlobalEvents;
    public AudioController.MusicNavAudioEvents MusicNavEvents;
    public AudioController.UiAudioEvents UiEvents;
    public AudioController.UiPanelAudioEvents UiPanelEvents;
    public AudioController.UiInteractionAudioEvents UiInteractionEvents;
    public AudioController.OptionsAudioEvents OptionsEvents;
    public AudioController.VoiceAudioEvents VoiceEvents;
    public AudioController.VoiceErrorAudioEvents VoiceErrorEvents;
    public AudioController.CreatureAudioEvents CreatureEvents;
    public AudioController.ImmortalAudioEvents ImmortalEvents;
    public AudioController.BuildingAudioEvents BuildingEvents;
    public AudioController.BuildingVoiceAudioEvents BuildingVoiceEvents;
    public AudioController.ComponentAudioSwitches ComponentSwitches;
    public AudioController.CustomMusicCues CustomCues;
    /// <summary>
    /// Fallback level for every GetVolume call and for any sound type with no saved PlayerPrefs
    /// value, exposed as SystemDefaultVolume.
    /// </summary>
    public float DefaultVolume = 0.8f;
    /// <summary>
    /// Seconds an event registered by ThrottleEvents must wait before it can play again, used when
    /// the event has no entry in s_customThrottleEventWaitS.
    /// </summary>
    public float defaultEventThrottleS = 300f;
    /// <summary>
    /// Bank names loaded in list order by LoadAudioBanks, after the file packages and the "Init"
    /// bank.
    /// </summary>
    public List<string> LoadBanks = new List<string>();
    /// <summary>
    /// Cap on how many moved trackers get their position pushed to the engine in one LateUpdate;
    /// the rest wait for later frames.
    /// </summary>
    private const int c_MAX_TRACKER_UPDATES = 5;
    /// <summary>
    /// The registered controller; many static members dereference it without a null check, so they
    /// need Awake to have run.
    /// </summary>
    private static AudioController s_instance;
    /// <summary>
    /// Object used as the target for posts that name no game object, and as the parent of the
    /// temporary objects made for positional posts.
    /// </summary>
    private static GameObject s_gameObject;
    /// <summary>
    /// While true, InternalPostEvent drops every post; it is set by MuteAudio, focus loss and
    /// pause, and cleared by UnmuteAudio, focus gain and resume.
    /// </summary>
    private static bool s_mute = false;
    /// <summary>
    /// One flag per SoundType, indexed by the enum value, telling SetVolume whether that type is
    /// currently at zero so it posts a pause or unpause event only on a change.
    /// </summary>
    private static bool[] s_audioMuted = new bool[(int)SoundType.e_maxSoundType];
    /// <summary>
    /// Trackers are rotated through this list by LateUpdate, so order shifts every frame; outside
    /// code reaches it through TrackerQueue.
    /// </summary>
    private static readonly List<AkGameObjectTracker> s_trackerQueue = new List<AkGameObjectTracker>();
    /// <summary>
    /// Maps each throttled event name to the Time.time of its last accepted post, with 0 meaning
    /// not yet played; an event name absent from this map is never throttled.
    /// </summary>
    private static readonly Dictionary<string, float> s_customThrottleEvents = new Dictionary<string, float>();
    /// <summary>
    /// Per-event wait in seconds that overrides defaultEventThrottleS; a name here only matters if
    /// it is also a key of s_customThrottleEvents.
    /// </summary>
    private static readonly Dictionary<string, float> s_customThrottleEventWaitS = new Dictionary<string, float>();
    private const string c_USER_MUSIC_VOLUME = "USER_MUSIC_VOLUME_SETTING";
    private const string c_MUSIC_VOLUME = "MUSIC_VOLUME_SETTING";
    private const string c_SUBTITLES_SETTING = "SUBTITLES_SETTING";
    private const string c_SOUND_OPTIMIZE_SETTING = "SOUND_OPTIMIZE_SETTING";
    /// <summary>
    /// Formatted with a SoundType name, giving keys such as "SFX_VOLUME_SETTING"; renaming an enum
    /// member therefore changes which saved value is read.
    /// </summary>
    private const string c_VOLUME_SETTING_FORMAT = "{0}_VOLUME_SETTING";
    /// <summary>
    /// Language code stored after each InitializeAudioSettings run, so the language-change branch
    /// there fires only on the first init after a change.
    /// </summary>
    private const string c_LAST_INIT_LANGUAGE = "LAST_INIT_AUDIO_LANGUAGE";
    /// <summary>
    /// Set only during InitializeAudioSettings so restoring a saved zero volume does not post the
    /// fader pause sound; unpause events are not affected.
    /// </summary>
    private static bool m_dontPlayVoiceTurnOffSound = false;
    /// <summary>
    /// Ids of banks that loaded successfully, so UnloadAllAudioBanks releases only those.
    /// </summary>
    private static readonly List<uint> s_loadedBanks = new List<uint>();

    /// <summary>
    /// Registers the singleton and fills the throttle tables; s_instance is assigned before the
    /// throttle calls because the Voice, VoiceError, BuildingVoice and Music accessors read through
    /// it.
    /// </summary>
    private void Awake() {
        // A later instance disables its own object and registers nothing, so the first instance's
        // inspector settings stay in force.
        if(s_instance != null) {
            gameObject.SetActive(false);
            return;
        }

        s_instance = this;
        s_gameObject = gameObject;

        // These events use defaultEventThrottleS, 300 seconds unless changed in the inspector,
        // between plays.
        ThrottleEvents(
            AudioController.Voice.HeartUpgradeable,
            AudioController.Voice.SlapImp,
            AudioController.VoiceError.NoWorkers,
            AudioController.Voice.AchieveShow,
            AudioController.Voice.BuyMana,
            AudioController.Voice.BuyBoost,
            AudioController.Voice.BuyPremium,
            AudioController.Voice.BuyCaveIn,
            AudioController.Voice.BuyGems,
            AudioController.Voice.BuyGold,
            AudioController.Voice.BuyStone,
            AudioController.Voice.BuyImp,
            AudioController.Voice.GuildLend,
            AudioController.Voice.GuildTake,
            AudioController.Voice.Revenge,
            AudioController.Voice.QuestQuit,
            AudioController.Voice.QuestAccept,
            AudioController.Voice.QuestComplete
        );

        // Throttle our event overrides separately
        CustomThrottleEvent(AudioController.Voice.MinionNew, 20.0f);
        // Each call registers the event and sets its own wait in seconds; a later call for the
        // same name replaces the wait but keeps the last play time.
        CustomThrottleEvent(AudioController.Voice.StealGold, 60.0f);
        CustomThrottleEvent(AudioController.Voice.StealStone, 60.0f);

        CustomThrottleEvent(AudioController.Voice.ShopShow, 600.0f);
        CustomThrottleEvent(AudioController.Voice.GemStoreShow, 600.0f);
        CustomThrottleEvent(AudioController.Voice.RaidCampaign, 600.0f);
        CustomThrottleEvent(AudioController.VoiceError.LowManaStorage, 600.0f);
        // The arithmetic gives the wait directly: 600 - 180 leaves 420 seconds between RaidShow
        // plays.
        CustomThrottleEvent(AudioController.Voice.RaidShow, 600.0f - 180.0f);

        CustomThrottleEvent(AudioController.BuildingVoice.VoiceHeartDamaged, 10.0f);
        CustomThrottleEvent(AudioController.Voice.FindGems, 600.0f);
        // 600 - 390 gives a 210 second wait for MinionsAttacked.
        CustomThrottleEvent(AudioController.Voice.MinionsAttacked, 600.0f - 390.0f);

        // 600 - 350 gives a 250 second wait for UnderAttack.
        CustomThrottleEvent(AudioController.VoiceError.UnderAttack, 600.0f - 350.0f);
        CustomThrottleEvent(AudioController.Voice.LeaderboardShow, 3600.0f);
        CustomThrottleEvent(AudioController.Voice.GuildRoster, 3600.0f);
        CustomThrottleEvent(AudioController.Voice.GuildAchieve, 3600.0f);
        CustomThrottleEvent(AudioController.Voice.GuildPerks, 3600.0f);
        CustomThrottleEvent(AudioController.Voice.GuildSearch, 3600.0f);
        CustomThrottleEvent(AudioController.Voice.EarnAchieve, 30.0f);
        CustomThrottleEvent(AudioController.Voice.RaidPVP, 60.0f);
        CustomThrottleEvent(VoiceError.LowCombat, 30.0f);
        CustomThrottleEvent(VoiceError.LowDreadstones, 30.0f);
        CustomThrottleEvent(VoiceError.LowGems, 30.0f);
        CustomThrottleEvent(VoiceError.LowGold, 30.0f);
        CustomThrottleEvent(VoiceError.LowMana, 30.0f);
        CustomThrottleEvent(VoiceError.LowStone, 30.0f);

        // Music events go through the same throttle as voice lines; this one can repeat no sooner
        // than 13 seconds after its last accepted play.
        CustomThrottleEvent(Music.BuildmodeStartUpgrade, 13.0f);
        // These are literal event names rather than inspector fields, all sharing one 600 second
        // wait; the match in EventThrottled is an exact, case-sensitive dictionary lookup, so
        // posts must use this casing to be throttled.
        CustomThrottleEvents(600.0f, new [] {
            "PLAY_VO_HORNY_AIRMINE_01", "PLAY_VO_HORNY_BOULDER_01", "PLAY_VO_HORNY_BOMB_01",
            "PLAY_VO_HORNY_CANNON_01", "PLAY_VO_HORNY_CREDITS_01", "PLAY_VO_HORNY_DOOR_01",
            "PLAY_VO_HORNY_FREEZE_01", "PLAY_VO_HORNY_GRAVEYARD_01", "PLAY_VO_HORNY_HATCHERY_01",
            "PLAY_VO_HORNY_HEART_01", "PLAY_VO_HORNY_LIBRARY_01", "PLAY_VO_HORNY_MINE_01",
            "PLAY_VO_HORNY_POISON_01", "PLAY_VO_HORNY_QUARRY_01", "PLAY_VO_HORNY_ROCKET_01",
            "PLAY_VO_HORNY_SPIKES_01", "PLAY_VO_HORNY_SPRING_01", "PLAY_VO_HORNY_TEMPLE_01",
            "PLAY_VO_HORNY_TORCH_01", "PLAY_VO_HORNY_TORTURE_01", "PLAY_VO_HORNY_TRAINING_01",
            "PLAY_VO_HORNY_TREASURY_01", "PLAY_VO_HORNY_VOLCANO_01", "PLAY_VO_HORNY_WORKSHOP_01",
            "PLAY_VO_HORNY_ZAPPER_01", "PLAY_VO_HORNY_WAREHOUSE_01", "PLAY_VO_HORNY_WALL_01",
            "PLAY_VO_HORNY_GUILD_01", "PLAY_VO_HORNY_ROOMGENERIC_01", "PLAY_VO_HORNY_IMMORTALHOME_01",
            "PLAY_VO_HORNY_TRAPGENERIC_01", "PLAY_VO_HORNY_DRAGONWHELP_INFO", "PLAY_VO_HORNY_SKELETON_INFO",
            "PLAY_VO_HORNY_MISTRESS_INFO", "PLAY_VO_HORNY_BILEDEMON_INFO", "PLAY_VO_HORNY_WARLOCK_INFO",
            "PLAY_VO_HORNY_VAMPIRE_INFO", "PLAY_VO_HORNY_DARKPALADIN_INFO", "PLAY_VO_HORNY_TROLL_INFO",
            "PLAY_VO_HORNY_GHOST_INFO", "PLAY_VO_HORNY_IMMBULL_INFO", "PLAY_VO_HORNY_IMMDRAGON_INFO",
            "PLAY_VO_HORNY_IMMHORNY_INFO", "PLAY_VO_HORNY_IMMIMP_INFO", "PLAY_VO_HORNY_IMMMANIAC_INFO",
            "PLAY_VO_HORNY_IMMMUMMY_INFO", "PLAY_VO_HORNY_IMMSEA_INFO", "PLAY_VO_HORNY_IMMSWAMPUS_INFO",
            "PLAY_VO_HORNY_SPELLCAST_01", "PLAY_VO_HORNY_SURPRISE_01", "PLAY_VO_HORNY_SUPPORT_01"
        });
    }

    /// <summary>
    /// Apart from the audio-enabled check, Update does no work.
    /// </summary>
    private void Update() {
        if (!IsAudioEnabled) {
            return;
        }
    }

    /// <summary>
    /// Spreads tracker position updates over frames so at most c_MAX_TRACKER_UPDATES engine updates
    /// happen per frame.
    /// </summary>
    private void LateUpdate() {
        if (!IsAudioEnabled) {
            return;
        }

        // Counts only trackers that actually moved and were updated, not trackers examined.
        int count = 0;
        // idx bounds the loop to one pass over the list, so no tracker is examined twice in a
        // frame; with 8 trackers of which 7 moved, the loop stops after the fifth update and the
        // remaining movers come to the front next frame.
        for (int idx = 0; count < c_MAX_TRACKER_UPDATES && idx < s_trackerQueue.Count; idx++) {
            // Taking the head and appending it to the tail rotates the queue, so trackers skipped
            // because the cap was reached are examined first on the next frame.
            AkGameObjectTracker tracker = s_trackerQueue[0];
            s_trackerQueue.RemoveAt(0);
            s_trackerQueue.Add(tracker);

            if (tracker.HasMovedInLastFrame()) {
                tracker.UpdateObjectPosition();
                count++;
            }
        }
    }

    /// <summary>
    /// Loads the two file packages, then the "Init" bank, then each name in LoadBanks, and finally
    /// restores saved audio settings; a failed load is logged and the rest still proceed.
    /// </summary>
    public static void LoadAudioBanks() {
        if(!IsAudioEnabled) {
            return;
        }

        // Packages and banks are loaded only when a controller is registered, because the bank
        // list lives on the instance.
        if (s_instance != null) {
            uint id;
            // The id from a package load is not kept; UnloadAllAudioBanks releases packages with
            // UnloadAllFilePackages instead.
            AKRESULT result = AkSoundEngine.LoadFilePackage("SFX.pck", out id, -1);
            if (result != AKRESULT.AK_Success) {
                Logger.Error("AkSoundEngine.LoadBank({0}) failed with result {1}", "SFX.pck", result);
            }

            result = AkSoundEngine.LoadFilePackage("English.pck", out id, -1);
            if (result != AKRESULT.AK_Success) {
                Logger.Error("AkSoundEngine.LoadBank({0}) failed with result {1}", "English.pck", result);
            }

            // Load init bank
            LoadAudioBank("Init");

            // Load game banks
            var enumerator = s_instance.LoadBanks.GetEnumerator();
            // Banks load in list order, each recorded in s_loadedBanks only if the engine reports
            // success.
            while (enumerator.MoveNext()) {
                LoadAudioBank(enumerator.Current);
            }
        }

        // Runs after the banks are loaded so the output-mode events and volume parameters it posts
        // have loaded banks to act on.
        InitializeAudioSettings();
    }

    /// <summary>
    /// Loads one bank by name and keeps its id on success so it can be unloaded later; failures are
    /// only logged.
    /// </summary>
    private static void LoadAudioBank(string bankName) {
        uint id;
        AKRESULT result = AkSoundEngine.LoadBank(bankName, -1, out id);
        if (result != AKRESULT.AK_Success) {
            Logger.Error("AkSoundEngine.LoadBank({0}) failed with result {1}", bankName, result);

        } else {
            s_loadedBanks.Add(id);
            if (s_instance != null && s_instance.EnableLogging) {
                Logger.Log("================LOADING BANK ID {0} ================", id);
            }
        }
    }

    /// <summary>
    /// Releases every recorded bank, forgets their ids, unloads all file packages and clears
    /// LoginController.s_loadedAudioBanks.
    /// </summary>
    public static void UnloadAllAudioBanks() {
        var enumerator = s_loadedBanks.GetEnumerator();
        while (enumerator.MoveNext()) {
            AkSoundEngine.UnloadBank(enumerator.Current, IntPtr.Zero);
        }

        // Clearing the list means a second call unloads nothing twice, and a later LoadAudioBanks
        // starts from an empty list.
        s_loadedBanks.Clear();
        AkSoundEngine.UnloadAllFilePackages();

        LoginController.s_loadedAudioBanks = false;
    }

    /// <summary>
    /// Returns the live list itself, so trackers added or removed by callers join or leave the
    /// LateUpdate rotation directly.
    /// </summary>
    public static List<AkGameObjectTracker> TrackerQueue {
        get { return s_trackerQueue; }
    }

    /// <summary>
    /// The mute event is posted before the flag is set, because InternalPostEvent drops every post
    /// while s_mute is true.
    /// </summary>
    public static void MuteAudio() {
        PostEvent(Global.MuteAudio);
        s_mute = true;
    }

    /// <summary>
    /// The flag is cleared first so the unmute event itself gets past the mute check in
    /// InternalPostEvent.
    /// </summary>
    public static void UnmuteAudio() {
        s_mute = false;
        PostEvent(Global.UnmuteAudio);
    }

    /// <summary>
    /// Losing focus blocks new posts and regaining it unblocks them; no engine event is posted, and
    /// gaining focus clears the flag even after an earlier MuteAudio.
    /// </summary>
    private void OnApplicationFocus(bool focus) {
        s_mute = !focus;
    }

    /// <summary>
    /// Pausing blocks new posts and resuming unblocks them, again without posting any engine event.
    /// </summary>
    private void OnApplicationPause(bool pause) {
        s_mute = pause;
    }

    /// <summary>
    /// Values index s_audioMuted and their names build PlayerPrefs keys, so reordering or renaming
    /// members changes both.
    /// </summary>
    public enum SoundType {
        MASTER = 0,
        UI,
        MUSIC,
        VOICE,
        SFX,
        /// <summary>
        /// Count of real sound types, used to size s_audioMuted and to bound the loop in
        /// InitializeAudioSettings.
        /// </summary>
        e_maxSoundType,
    }

    /// <summary>
    /// Tells SetVolume who is changing a level; only a USER change to MUSIC is also stored under
    /// the user music key that InitializeAudioSettings restores.
    /// </summary>
    public enum VolumeSetter {
        USER = 0,
        SYSTEM,
    }

    /// <summary>
    /// Stored in PlayerPrefs as its int value, so the order of members must stay fixed for saved
    /// settings to keep their meaning.
    /// </summary>
    public enum NotificationOption {
        SILENT = 0,
        SFX,
        VOICE,
    }

    /// <summary>
    /// Stored as an int under c_SOUND_OPTIMIZE_SETTING; InitializeAudioSettings maps each value to
    /// the matching Use... event.
    /// </summary>
    public enum OptimizeOption {
        EARBUDS = 0,
        HEADPHONES,
        SPEAKERS
    }

    /// <summary>
    /// Event names for output-mode selection and for the per-category pause and unpause sounds
    /// SetVolume posts when a level crosses zero.
    /// </summary>
    [Serializable]
    public class OptionsAudioEvents {
        [AudioEvent] public string FaderUp;
        [AudioEvent] public string FaderDown;

        [AudioEvent] public string UseSpeakers;
        [AudioEvent] public string UseEarbuds;
        [AudioEvent] public string UseHeadphones;

        [AudioEvent] public string MasterPause;
        [AudioEvent] public string MasterUnpause;

        [AudioEvent] public string UiPause;
        [AudioEvent] public string UiUnpause;

        [AudioEvent] public string MusicPause;
        [AudioEvent] public string MusicUnpause;

        [AudioEvent] public string VoicePause;
        [AudioEvent] public string VoiceUnpause;

        [AudioEvent] public string SfxPause;
        [AudioEvent] public string SfxUnpause;
    }

    /// <summary>
    /// Tuning numbers set in the inspector plus two hidden fields holding runtime state, reached
    /// through the static Gamestats accessor.
    /// </summary>
    [Serializable]
    public class AudioGamestatValues {
        public int BrinkWinLowValue;
        public int BrinkWinHighValue;
        public int BrinkDominateLowValue;
        public int BrinkDominateHighValue;

        public int BrinkSecondsLeftTrigger;

        public int LongScoutSkipNumber;

        /// <summary>
        /// Hidden from the inspector because this is state changed at runtime rather than a
        /// setting.
        /// </summary>
        [HideInInspector]
        public bool RegenSeqPlaying;

        [HideInInspector]
        public int DungeonsSkipped;
    }

    /// <summary>
    /// Switch group names passed by callers to SetSwitch; SetSwitch skips the call if the group or
    /// state is empty.
    /// </summary>
    [Serializable]
    public class AudioSwitchGroups {
        public string Building;
        public string Creature;
        public string Component;
    }

    /// <summary>
    /// Names of the engine parameters that carry each category's volume, picked by
    /// GetVolumeParameter.
    /// </summary>
    [Serializable]
    public class AudioVolumeGroups {
        public string Master;
        public string UI;
        public string Music;
        public string Voice;
        public string SFX;
    }

    /// <summary>
    /// Game-wide events; MuteAudio and UnmuteAudio from this group are posted by the methods of the
    /// same name.
    /// </summary>
    [Serializable]
    public class GlobalAudioEvents {
        [AudioEvent] public string TitleStart;
        [AudioEvent] public string WorkerTitle;

        [AudioEvent] public string CurtainUp;
        [AudioEvent] public string CurtainDown;

        [AudioEvent] public string ImpSpawned;
        [AudioEvent] public string ImpSlapped;

        [AudioEvent] public string LoadTransStart;
        [AudioEvent] public string LoadTransFinish;

        [AudioEvent] public string EmphasizeEvent;

        [AudioEvent] public string MuteAudio;
        [AudioEvent] public string UnmuteAudio;

        [AudioEvent] public string SuspendAudio;
        [AudioEvent] public string ResumeAudio;

        [AudioEvent] public string StopAll;

        [AudioEvent] public string RaidForeign;
        [AudioEvent] public string RaidDomestic;
        [AudioEvent] public string RaidSelf;

        [AudioEvent] public string HeartCritOn;
        [AudioEvent] public string HeartCritOff;

        [AudioEvent] public string FastForwardOn;
        [AudioEvent] public string FastForwardOff;
    }

    /// <summary>
    /// Music state events; BuildmodeRegularLoop and RaidmodeHeartDamaged are also posted from
    /// MusicCallback when a matching cue arrives.
    /// </summary>
    [Serializable]
    public class MusicNavAudioEvents {
        [AudioEvent] public string BuildmodeRegularLoop;
        [AudioEvent] public string BuildmodeFinishHeartUpgrade;
        [AudioEvent] public string BuildmodeStartUpgrade;
        [AudioEvent] public string BuildmodeFinishUpgrade;

        [AudioEvent] public string RaidmodeRegularLoop;
        [AudioEvent] public string RaidmodeHeartDamaging;
        [AudioEvent] public string RaidmodeHeartDamaged;
        [AudioEvent] public string RaidmodeBrink;
        [AudioEvent] public string RaidmodeLose;
        [AudioEvent] public string RaidmodeWin;
    }

    /// <summary>
    /// Open and close sounds for the game's panels, posted by callers through the UiPanels
    /// accessor.
    /// </summary>
    [Serializable]
    public class UiPanelAudioEvents {
        [AudioEvent] public string LibraryOpen;
        [AudioEvent] public string LibraryClose;

        [AudioEvent] public string ShopOpen;
        [AudioEvent] public string ShopClose;

        [AudioEvent] public string GemshopOpen;
        [AudioEvent] public string GemshopClose;

        [AudioEvent] public string AchievementsOpen;
        [AudioEvent] public string AchievementsClose;

        [AudioEvent] public string MinionOpen;
        [AudioEvent] public string MinionClose;

        [AudioEvent] public string RaidOpen;
        [AudioEvent] public string RaidClose;

        [AudioEvent] public string TrainingOpen;
        [AudioEvent] public string TrainingClose;

        [AudioEvent] public string WorkshopOpen;

        [AudioEvent] public string BoostOpen;

        [AudioEvent] public string UpgradePrompt;

        [AudioEvent] public string RearmOpen;
        [AudioEvent] public string RearmClose;

        [AudioEvent] public string SummonOpen;
        [AudioEvent] public string SummonClose;

        [AudioEvent] public string GuildOpen;
        [AudioEvent] public string GuildClose;

        [AudioEvent] public string QuestOpen;
        [AudioEvent] public string QuestClose;

        [AudioEvent] public string MailOpen;
        [AudioEvent] public string MailClose;

        [AudioEvent] public string LeadersOpen;
        [AudioEvent] public string LeadersClose;
        [AudioEvent] public string GuildDonate;
        [AudioEvent] public string GuildWithdraw;

        [AudioEvent] public string ImmortalOpen;
        [AudioEvent] public string ImmortalClose;

        [AudioEvent] public string UnlockOpen;
        [AudioEvent] public string UnlockClose;

        [AudioEvent] public string InfoOpen;
        [AudioEvent] public string InfoClose;

        [AudioEvent] public string UpgradeOpen;
        [AudioEvent] public string UpgradeClose;
    }

    /// <summary>
    /// Sounds for touching and moving rooms, traps and cubes, reached through the UiInteraction
    /// accessor.
    /// </summary>
    [Serializable]
    public class UiInteractionAudioEvents {
        [AudioEvent] public string CubeTagged;
        [AudioEvent] public string CubeClaimed;
        [AudioEvent] public string CubeFlattened;
        [AudioEvent] public string CubeFilled;

        [AudioEvent] public string RoomTouchPickup;
        [AudioEvent] public string RoomTouchMove;
        [AudioEvent] public string RoomTouchDrop;

        [AudioEvent] public string TrapTouchPickup;
        [AudioEvent] public string TrapTouchMove;
        [AudioEvent] public string TrapTouchDrop;

        [AudioEvent] public string RoomSwap;
        [AudioEvent] public string TrapSwap;
    }

    /// <summary>
    /// General interface sounds reached through the Ui accessor.
    /// </summary>
    [Serializable]
    public class UiAudioEvents {
        [AudioEvent] public string Clicked;
        [AudioEvent] public string Ticked;
        [AudioEvent] public string Tabbed;
        [AudioEvent] public string Confirmed;

        [AudioEvent] public string GridSelect;

        [AudioEvent] public string DungeonRecover;
        [AudioEvent] public string TimeStart;
        [AudioEvent] public string TimeCount;
        [AudioEvent] public string TimeFinish;

        [AudioEvent] public string MenuOpen;
        [AudioEvent] public string MenuClose;

        [AudioEvent] public string TargetArrow;

        [AudioEvent] public string PerksOpen;

        [AudioEvent] public string GuildJoin;
        [AudioEvent] public string GuildLeave;

        [AudioEvent] public string PopupOpen;
        [AudioEvent] public string PopupClose;

        [AudioEvent] public string OverlayClose;

        [AudioEvent] public string DialogueClick;

        [AudioEvent] public string ShowHeader;
        [AudioEvent] public string ShowIcon;
        [AudioEvent] public string ShowStats;
        [AudioEvent] public string ShowCapture;

        [AudioEvent] public string ProgressBar;

        [AudioEvent] public string LevelUp;
        [AudioEvent] public string EarnStar;
        [AudioEvent] public string EarnDreadstones;
        [AudioEvent] public string EarnGems;

        [AudioEvent] public string LeaguePromote;
        [AudioEvent] public string LeagueDemote;

        [AudioEvent] public string ImmortalActivate;

        [AudioEvent] public string MinionIcon;
        [AudioEvent] public string SpellIcon;
        [AudioEvent] public string ResourceIcon;
        [AudioEvent] public string TrophyIcon;

        [AudioEvent] public string DigitTick;
        [AudioEvent] public string DigitTickStart;
        [AudioEvent] public string DigitTickStop;

        [AudioEvent] public string ReconnectApp;
        [AudioEvent] public string CancelBuild;

        [AudioEvent] public string BuyGold;
        [AudioEvent] public string BuyStone;
        [AudioEvent] public string BuyGems;
        [AudioEvent] public string BuyBoost;
        [AudioEvent] public string BuyCaveIn;

        [AudioEvent] public string SpendGold;
        [AudioEvent] public string SpendStone;
        [AudioEvent] public string SpendGems;
        [AudioEvent] public string SpendCombatPoints;
        [AudioEvent] public string SpendDreadstones;

        [AudioEvent] public string FastForwardOn;
        [AudioEvent] public string FastForwardOff;

        [AudioEvent] public string QuestAccept;
        [AudioEvent] public string QuestFlip;
        [AudioEvent] public string QuestComplete;
        [AudioEvent] public string QuestQuit;
    }

    /// <summary>
    /// Voice line event names; many of them are registered for throttling in Awake, so repeat posts
    /// inside their wait are dropped.
    /// </summary>
    [Serializable]
    public class VoiceAudioEvents {
        [AudioEvent] public string TitleVo;
        [AudioEvent] public string SlapImp;
        [AudioEvent] public string JobDone;
        [AudioEvent] public string KeepBusy;

        [AudioEvent] public string HarvestGold;
        [AudioEvent] public string HarvestStone;
        [AudioEvent] public string BuyGold;
        [AudioEvent] public string BuyStone;
        [AudioEvent] public string BuyGems;
        [AudioEvent] public string BuyBoost;
        [AudioEvent] public string BuyCaveIn;
        [AudioEvent] public string BuyPremium;
        [AudioEvent] public string BuyMana;
        [AudioEvent] public string BuyImp;

        [AudioEvent] public string FindGold;
        [AudioEvent] public string FindStone;
        [AudioEvent] public string FindGems;
        [AudioEvent] public string SpendGems;
        [AudioEvent] public string BeenAttacked;

        [AudioEvent] public string RateApp;
        [AudioEvent] public string EarnAchieve;
        [AudioEvent] public string ReplayList;

        [AudioEvent] public string LeaderboardShow;

        [AudioEvent] public string TournamentShow;
        [AudioEvent] public string TournQualifyShow;
        [AudioEvent] public string TournFailedShow;
        /// <summary>
        /// The hidden Holder fields carry a string set at runtime rather than in the inspector.
        /// </summary>
        [HideInInspector]
        public string TournamentHolder;

        [AudioEvent] public string ShopShow;
        [AudioEvent] public string GemStoreShow;
        [AudioEvent] public string RaidShow;
        [AudioEvent] public string RaidSurvival;
        [AudioEvent] public string RaidCampaign;
        [AudioEvent] public string RaidPVP;
        [AudioEvent] public string RaidSelfTest;
        [AudioEvent] public string RaidGuildTest;
        [AudioEvent] public string AchieveShow;

        [AudioEvent] public string GuildLend;
        [AudioEvent] public string GuildTake;
        [AudioEvent] public string GuildInvited;
        [AudioEvent] public string GuildExclusive;
        [AudioEvent] public string GuildKicked;
        [AudioEvent] public string GuildLevelUp;
        [AudioEvent] public string GuildWelcome;
        [AudioEvent] public string GuildPromote;
        [AudioEvent] public string GuildRoster;
        [AudioEvent] public string GuildSearch;
        [AudioEvent] public string GuildAchieve;
        [AudioEvent] public string GuildPerks;
        [HideInInspector]
        public string GuildHolder;

        [AudioEvent] public string MinutesLeft05;
        [AudioEvent] public string MinutesLeft04;
        [AudioEvent] public string MinutesLeft03;
        [AudioEvent] public string MinutesLeft02;
        [AudioEvent] public string MinutesLeft01;

        [AudioEvent] public string Brink50;
        [AudioEvent] public string Brink100;
        [AudioEvent] public string Brink50Win;
        [AudioEvent] public string Brink100Win;
        [AudioEvent] public string Brink50Fail;

        [AudioEvent] public string RaidWin;
        [AudioEvent] public string RaidDominate;
        [AudioEvent] public string RaidFail;
        [AudioEvent] public string WinStreak;
        [AudioEvent] public string RaidSandbag;
        [AudioEvent] public string RaidLong;
        [AudioEvent] public string RaidQuit;
        [AudioEvent] public string GameQuit;

        [AudioEvent] public string MinionNew;
        [AudioEvent] public string MinionsAttacked;

        [AudioEvent] public string GuideSuggest;

        [AudioEvent] public string HeartUpgradeable;
        [AudioEvent] public string ArmyComplete;
        [AudioEvent] public string TrainingComplete;
        [AudioEvent] public string ResearchComplete;
        [HideInInspector]
        public string AchievementHolder;

        [AudioEvent] public string Revenge;
        [AudioEvent] public string RandomComment;
        [AudioEvent] public string LateNight;
        [AudioEvent] public string LowBattery;
        [AudioEvent] public string WhatsNew;

        [AudioEvent] public string TournamentWin;
        [AudioEvent] public string TournamentQualify;
        [AudioEvent] public string TournamentStart;

        [AudioEvent] public string HornysChosenWin;
        [AudioEvent] public string HornysChosenQualify;
        [AudioEvent] public string HornysChosenStart;

        [AudioEvent] public string ImmortalCaptured;
        [AudioEvent] public string ImmortalStunned;

        [AudioEvent] public string DungeonRecovering;
        [AudioEvent] public string ScoutGoodDungeon;
        [AudioEvent] public string ScoutLong;
        [AudioEvent] public string StealGold;
        [AudioEvent] public string StealStone;
        [AudioEvent] public string ResupplyConfirmation;

        [AudioEvent] public string AttackLabel;
        [AudioEvent] public string DefendLabel;

        [AudioEvent] public string LeaderboardVisit;
        [AudioEvent] public string CastSpell;
        [AudioEvent] public string QuestAccept;
        [AudioEvent] public string QuestComplete;
        [AudioEvent] public string QuestQuit;
        [AudioEvent] public string ChestOpen;
    }

    /// <summary>
    /// Warning and error voice lines; the Low... resource lines have a 30 second throttle set in
    /// Awake.
    /// </summary>
    [Serializable]
    public class VoiceErrorAudioEvents {
        [AudioEvent] public string LowGold;
        [AudioEvent] public string LowStone;
        [AudioEvent] public string LowGems;
        [AudioEvent] public string LowMana;
        [AudioEvent] public string LowCombat;
        [AudioEvent] public string LowDreadstones;

        [AudioEvent] public string LowGoldStorage;
        [AudioEvent] public string LowStoneStorage;
        [AudioEvent] public string LowManaStorage;
        [AudioEvent] public string StorageFull;

        [AudioEvent] public string GraveyardLow;
        [AudioEvent] public string HatcheryLow;
        [AudioEvent] public string HeartLow;
        [AudioEvent] public string LabLow;
        [AudioEvent] public string TempleLow;
        [AudioEvent] public string TrainingLow;
        [AudioEvent] public string WorkshopLow;
        [AudioEvent] public string TortureLow;
        [AudioEvent] public string LibraryMissing;

        [AudioEvent] public string CapacityMinion;
        [AudioEvent] public string CapacityTraps;
        [AudioEvent] public string CapacityRooms;

        [AudioEvent] public string IdleConnection;
        [AudioEvent] public string NoWorkers;
        [AudioEvent] public string NoSpace;
        [AudioEvent] public string NoMinions;
        [AudioEvent] public string ImpExpired;

        [AudioEvent] public string InvalidLocation;
        [AudioEvent] public string UnderAttack;

        [AudioEvent] public string PlayerOnline;
        [AudioEvent] public string RefundWarn;
        [AudioEvent] public string RefundLow;

        [AudioEvent] public string ErrorGeneric;

        [HideInInspector]
        public string ErrorHolder;
    }

    /// <summary>
    /// Per-creature event names; the owning creature code supplies the game object they play on.
    /// </summary>
    [Serializable]
    public class CreatureAudioEvents {
        [AudioEvent] public string Spawn;
        [AudioEvent] public string Attack;
        [AudioEvent] public string Pain;
        [AudioEvent] public string Shock;
        [AudioEvent] public string Burn;
        [AudioEvent] public string Fling;
        [AudioEvent] public string Death;

        [AudioEvent] public string Info;
    }

    /// <summary>
    /// Event names for immortal actions, reached through the Immortals accessor.
    /// </summary>
    [Serializable]
    public class ImmortalAudioEvents {
        [AudioEvent] public string Rampage;
        [AudioEvent] public string Deploy;
        [AudioEvent] public string Daze;
        [AudioEvent] public string Revive;
        [AudioEvent] public string Flatten;
        [AudioEvent] public string GuildDeploy;
        [AudioEvent] public string GuildSpawn;
    }

    /// <summary>
    /// Building and trap event names, reached through the Buildings accessor.
    /// </summary>
    [Serializable]
    public class BuildingAudioEvents {
        [AudioEvent] public string StartAmb;
        [AudioEvent] public string StopAmb;

        [AudioEvent] public string StartConstruction;
        [AudioEvent] public string StopConstruction;

        [AudioEvent] public string StartUpgrade;
        [AudioEvent] public string FinishUpgrade;
        [AudioEvent] public string StartActiveUpgrade;
        [AudioEvent] public string FinishActiveUpgrade;

        [AudioEvent] public string Damaged;
        [AudioEvent] public string Destroyed;

        [AudioEvent] public string Touched;

        [AudioEvent] public string ZoomIn;
        [AudioEvent] public string ZoomOut;

        [AudioEvent] public string TrapPlaced;
        [AudioEvent] public string TrapSelected;
        [AudioEvent] public string TrapReadyTransition;
        [AudioEvent] public string TrapReady;
        [AudioEvent] public string TrapCountdownTriggered;

        [AudioEvent] public string TrapTriggered;
    }

    /// <summary>
    /// Spoken building lines; VoiceHeartDamaged has a 10 second throttle set in Awake.
    /// </summary>
    [Serializable]
    public class BuildingVoiceAudioEvents {
        [AudioEvent] public string VoiceStartConstruction;
        [AudioEvent] public string VoiceFinishConstruction;

        [AudioEvent] public string VoiceStartUpgrade;
        [AudioEvent] public string VoiceFinishUpgrade;

        [AudioEvent] public string VoiceDamaged;
        [AudioEvent] public string VoiceRoomDestroyed;
        [AudioEvent] public string VoiceTrapDestroyed;

        [AudioEvent] public string VoiceClaimGoldmine;
        [AudioEvent] public string VoiceClaimQuarry;

        [AudioEvent] public string VoiceHeartStartUpgrade;
        [AudioEvent] public string VoiceHeartFinishUpgrade;
        [AudioEvent] public string VoiceHeartDamaged;
        [AudioEvent] public string VoiceHeartDestroyed;
    }

    /// <summary>
    /// Switch state names reached through the Components accessor.
    /// </summary>
    [Serializable]
    public class ComponentAudioSwitches {
        public string S1Begin;
        public string S2End;
    }

    /// <summary>
    /// Cue names compared against user cues reported by MusicCallback.
    /// </summary>
    [Serializable]
    public class CustomMusicCues {
        public string BuildLoopA;
        public string RaidLoopB;
        public string RaidLoopBHeartDamaged;
    }

    /// <summary>
    /// Stored as 0 or 1, defaulting to off; MarkerCallback shows subtitles only while this is on.
    /// </summary>
    public static bool Subtitles {
        get { return PlayerPrefs.GetInt(c_SUBTITLES_SETTING, 0) == 1; }
        set { PlayerPrefs.SetInt(c_SUBTITLES_SETTING, value ? 1 : 0); }
    }

    /// <summary>
    /// Defaults to VOICE when nothing is saved; InitializeAudioSettings switches it to SFX on the
    /// French first-run path.
    /// </summary>
    public static NotificationOption AudioNotifyOption {
        get { return (NotificationOption)PlayerPrefs.GetInt("AUDIO_NOTIFIES_SETTING", (int)NotificationOption.VOICE); }
        set { PlayerPrefs.SetInt("AUDIO_NOTIFIES_SETTING", (int)value); }
    }

    /// <summary>
    /// Defaults to EARBUDS; only the saved value is changed here, and the matching engine event is
    /// posted by InitializeAudioSettings.
    /// </summary>
    public static OptimizeOption SoundOptimizeOption {
        get { return (OptimizeOption)PlayerPrefs.GetInt(c_SOUND_OPTIMIZE_SETTING, (int)OptimizeOption.EARBUDS); }
        set { PlayerPrefs.SetInt(c_SOUND_OPTIMIZE_SETTING, (int)value); }
    }

    /// <summary>
    /// This accessor and the ones below return fields of the registered instance, so they throw a
    /// NullReferenceException if called before Awake has registered one.
    /// </summary>
    public static AudioGamestatValues Gamestats {
        get { return s_instance.GamestatValues; }
    }

    public static AudioSwitchGroups Groups {
        get { return s_instance.SwitchGroups; }
    }

    public static GlobalAudioEvents Global {
        get { return s_instance.GlobalEvents; }
    }

    public static MusicNavAudioEvents Music {
        get { return s_instance.MusicNavEvents; }
    }

    public static UiAudioEvents Ui {
        get { return s_instance.UiEvents; }
    }

    public static UiPanelAudioEvents UiPanels {
        get { return s_instance.UiPanelEvents; }
    }

    public static OptionsAudioEvents Options {
        get { return s_instance.OptionsEvents; }
    }

    public static UiInteractionAudioEvents UiInteraction {
        get { return s_instance.UiInteractionEvents; }
    }

    public static VoiceAudioEvents Voice {
        get { return s_instance.VoiceEvents; }
    }

    public static BuildingVoiceAudioEvents BuildingVoice {
        get { return s_instance.BuildingVoiceEvents; }
    }

    public static VoiceErrorAudioEvents VoiceError {
        get { return s_instance.VoiceErrorEvents; }
    }

    public static CreatureAudioEvents Creatures {
        get { return s_instance.CreatureEvents; }
    }

    public static ImmortalAudioEvents Immortals {
        get { return s_instance.ImmortalEvents; }
    }

    public static BuildingAudioEvents Buildings {
        get { return s_instance.BuildingEvents; }
    }

    public static ComponentAudioSwitches Components {
        get { return s_instance.ComponentSwitches; }
    }

    public static CustomMusicCues Cues {
        get { return s_instance.CustomCues; }
    }

    /// <summary>
    /// Inspector DefaultVolume of the registered instance, used wherever no saved level exists.
    /// </summary>
    public static float SystemDefaultVolume {
        get { return s_instance.DefaultVolume; }
    }

    /// <summary>
    /// Inverse of DKQuality.s_disableAudio; every engine call here is guarded by it, directly or
    /// through InternalPostEvent.
    /// </summary>
    public static bool IsAudioEnabled {
        get { return !DKQuality.s_disableAudio; }
    }

    /// <summary>
    /// Sets an engine switch on the given object, skipping empty group or state names.
    /// </summary>
    public static void SetSwitch(string switchGroup, string switchState, GameObject gameObject) {
        if(!IsAudioEnabled) {
            return;
        }

        if(string.IsNullOrEmpty(switchGroup) || string.IsNullOrEmpty(switchState)) {
            return;
        }

        if (s_instance.EnableLogging) {
            Logger.Log("================SET SWITCH {0} : {1}================", switchGroup, switchState);
        }

        AkSoundEngine.SetSwitch(switchGroup, switchState, gameObject);
    }

    /// <summary>
    /// Unlike the no-object overload, a null target drops the event instead of falling back to the
    /// controller's object.
    /// </summary>
    public static void PostEvent(string audioEvent, GameObject gameObject) {
        if(gameObject == null) {
            return;
        }

        InternalPostEvent(audioEvent, gameObject);
    }

    /// <summary>
    /// Plays an event at a world position by creating a throwaway child of the controller object
    /// that carries an AkGameObject, so the engine has an emitter at that point.
    /// </summary>
    public static void PostEvent(string audioEvent, Vector3 pos) {
        var go = new GameObject(string.Format("Audio: {0} {1}", audioEvent, pos));
        go.transform.parent = s_gameObject.transform;
        go.transform.position = pos;
        // The AkGameObject component is what registers the new object with the engine before the
        // post.
        go.AddComponent<AkGameObject>();

        InternalPostEvent(audioEvent, go);
        // Unity defers Destroy to the end of the frame, so the post happens on a live object
        // before it goes away.
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>
    /// Places the sound at the center of a grid tile at height 0: tile (3, 7) becomes position
    /// (3.5, 0, 7.5).
    /// </summary>
    public static void PostEvent(string audioEvent, IntVector2 tile) {
        PostEvent(audioEvent, new Vector3(tile.x + 0.5f, 0, tile.y + 0.5f));
    }

    /// <summary>
    /// A positive delay defers the post through a coroutine; zero or a negative delay posts at once
    /// on the controller's object.
    /// </summary>
    public static void PostEvent(string audioEvent, float delayS = 0) {
        if(delayS > 0) {
            if (s_instance.EnableLogging) {
                Logger.Log("================POST EVENT {0} DELAYED {1}================", audioEvent, delayS);
            }

            // Mute, throttle and enabled checks run when the delayed post fires, not now, because
            // the coroutine calls back into PostEvent with no delay.
            s_instance.QueueEvent(audioEvent, delayS);

        } else {
            InternalPostEvent(audioEvent, null);
        }
    }

    /// <summary>
    /// Stops every playing sound in the engine; nothing is posted through InternalPostEvent, so the
    /// mute flag does not affect it.
    /// </summary>
    public static void StopAllAudio() {
        if(!IsAudioEnabled) {
            return;
        }

        AkSoundEngine.StopAll();
    }

    /// <summary>
    /// Reads the saved level for a type, e.g. "MUSIC_VOLUME_SETTING" for MUSIC, falling back to the
    /// system default volume.
    /// </summary>
    public static float GetVolume(SoundType type) {
        return PlayerPrefs.GetFloat(string.Format(c_VOLUME_SETTING_FORMAT, type.ToString()), SystemDefaultVolume);
    }

    /// <summary>
    /// Applies a level to the engine parameter, saves it, and posts a pause or unpause fader event
    /// when the level crosses zero; e.g. VOICE 0.5 then 0 posts VoicePause, a second 0 posts
    /// nothing, and then 0.3 posts VoiceUnpause.
    /// </summary>
    public static void SetVolume(SoundType type, float level, VolumeSetter setter = VolumeSetter.USER) {
        // The per-type flag makes the fader events fire only on a change of state, not on every
        // call.
        if(s_audioMuted[(int)type]) {
            if(level > 0) {
                s_audioMuted[(int)type] = false;
                PostEvent(GetFaderUnpauseEvent(type));
            }

        } else if(level == 0) {
            // The flag is set even when the pause sound is suppressed, so the next positive level
            // still posts the unpause event.
            s_audioMuted[(int)type] = true;
            if(!m_dontPlayVoiceTurnOffSound) {
                PostEvent(GetFaderPauseEvent(type));
            }
        }

        // The level goes to the engine as a global parameter value, with no game object.
        SetParameter(GetVolumeParameter(type), level);
        // string.Format uses the enum name here as well, so this is the same key GetVolume reads,
        // and it is written for both USER and SYSTEM calls.
        PlayerPrefs.SetFloat(string.Format(c_VOLUME_SETTING_FORMAT, type), level);

        // Only user changes to music update the separate key that InitializeAudioSettings restores
        // music from, so system-driven music levels are not brought back at the next init.
        if(type == SoundType.MUSIC && setter == VolumeSetter.USER) {
            PlayerPrefs.SetFloat(c_USER_MUSIC_VOLUME, level);
        }
    }

    /// <summary>
    /// Common path for every post: checks in order for audio enabled, mute flag, empty or "None"
    /// name, and throttling, then picks a target object and a callback style.
    /// </summary>
    private static void InternalPostEvent(string audioEvent, GameObject gameObject) {
        if(!IsAudioEnabled) {
            return;
        }

        // Muting is checked before throttling so a dropped post does not record a play time and
        // start a throttle window.
        if(s_mute) {
            return;
        }

        // "None" is treated the same as an empty name, so it counts as no event.
        if(string.IsNullOrEmpty(audioEvent) || audioEvent == "None") {
            return;
        }

        // Coming after the other gates, a post that passes this check is the one that sets the
        // event's new last play time.
        if(EventThrottled(audioEvent)) {
            return;
        }

        // A post with no target plays on the controller's own object.
        if(gameObject == null) {
            if (s_instance.EnableLogging) {
                Logger.Log("================POST EVENT {0} on wwise================", audioEvent);
            }

            gameObject = s_gameObject;
        } else {
            // Footstep posts, whose names end in "_step" in any case, are logged only when
            // LogFootsteps is also set.
            if (s_instance.EnableLogging && (s_instance.LogFootsteps || !audioEvent.EndsWith("_step", StringComparison.CurrentCultureIgnoreCase))) {
                Logger.Log("================POST EVENT {0} on {1}================", audioEvent, gameObject.transform.parent);
            }
        }

        // Event names with this prefix, matched in any case, are posted with marker callbacks so
        // their markers can drive subtitles.
        if (audioEvent.StartsWith("play_vo_horny_", StringComparison.CurrentCultureIgnoreCase)) {
            AkSoundEngine.PostEvent(audioEvent, gameObject, (uint)AkCallbackType.AK_Marker, MarkerCallback, null);

        } else if (audioEvent.Equals("Play_UI_worker_title_01", StringComparison.CurrentCultureIgnoreCase)) {
            // This one title event asks for music user cue callbacks, which MusicCallback turns
            // into follow-up music posts.
            AkSoundEngine.PostEvent(audioEvent, gameObject, (uint)AkCallbackType.AK_MusicSyncUserCue, MusicCallback, null);

        } else {
            AkSoundEngine.PostEvent(audioEvent, gameObject);
        }
    }

    /// <summary>
    /// Handles markers from the prefixed voice events: the marker label is used as a subtitle key
    /// and, when subtitles are on and the key exists, its text is queued as a center-screen
    /// message.
    /// </summary>
    private static void MarkerCallback(object in_cookie, AkCallbackType in_type, object in_info) {
        if(in_type == AkCallbackType.AK_Marker) {
            AkCallbackManager.AkMarkerCallbackInfo markerInfo = (AkCallbackManager.AkMarkerCallbackInfo)in_info;

            if (s_instance.EnableLogging) {
                Logger.Log("================WWISE MARKER CALLBACK : {0}================", markerInfo.strLabel);
            }

            // Only trigger in-client subtitles when asking for VO
            if (Subtitles && !string.IsNullOrEmpty(markerInfo.strLabel) && StringTables.Subtitle.HasValue(markerInfo.strLabel)) {
                // The false argument is passed straight to QueueCenterMessage.
                CenterScreenMessage.QueueCenterMessage(StringTables.Subtitle.GetValue(markerInfo.strLabel), false);
            }
        }
    }

    /// <summary>
    /// Reacts to user cues in the title music: a cue named like Cues.BuildLoopA starts the build
    /// loop and one named like Cues.RaidLoopBHeartDamaged starts the heart-damaged raid music; any
    /// other cue name does nothing.
    /// </summary>
    private static void MusicCallback(object in_cookie, AkCallbackType in_type, object in_info)
    {
        if(in_type == AkCallbackType.AK_MusicSyncUserCue)
        {
            AkCallbackManager.AkMusicSyncCallbackInfo musicInfo =
                (AkCallbackManager.AkMusicSyncCallbackInfo)in_info;

            if (s_instance.EnableLogging) {
                Logger.Log("================WWISE USER CUE CALLBACK : {0}================", musicInfo.pszUserCueName);
            }

            // Names are compared with ordinary case-sensitive string equality against the
            // inspector cue names.
            if(musicInfo.pszUserCueName == Cues.BuildLoopA) {
                PostEvent(Music.BuildmodeRegularLoop);

            } else if(musicInfo.pszUserCueName == Cues.RaidLoopBHeartDamaged) {
                PostEvent(Music.RaidmodeHeartDamaged);

            } else {
                // Nothing
            }
        }
    }

    /// <summary>
    /// Maps a sound type to the inspector name of its volume parameter.
    /// </summary>
    private static string GetVolumeParameter(SoundType type) {
        switch(type) {
            case SoundType.MASTER:
                return s_instance.VolumeGroups.Master;
            case SoundType.UI:
                return s_instance.VolumeGroups.UI;
            case SoundType.MUSIC:
                return s_instance.VolumeGroups.Music;
            case SoundType.SFX:
                return s_instance.VolumeGroups.SFX;
            case SoundType.VOICE:
                return s_instance.VolumeGroups.Voice;
        }

        // Reached only for e_maxSoundType, which has no parameter.
        return null;
    }

    /// <summary>
    /// Maps a sound type to the options event posted when its level drops to zero.
    /// </summary>
    private static string GetFaderPauseEvent(SoundType type) {
        switch(type) {
            case SoundType.MASTER:
                return Options.MasterPause;
            case SoundType.UI:
                return Options.UiPause;
            case SoundType.MUSIC:
                return Options.MusicPause;
            case SoundType.SFX:
                return Options.SfxPause;
            case SoundType.VOICE:
                return Options.VoicePause;
        }

        return null;
    }

    /// <summary>
    /// Maps a sound type to the options event posted when its level rises from zero.
    /// </summary>
    private static string GetFaderUnpauseEvent(SoundType type) {
        switch(type) {
            case SoundType.MASTER:
                return Options.MasterUnpause;
            case SoundType.UI:
                return Options.UiUnpause;
            case SoundType.MUSIC:
                return Options.MusicUnpause;
            case SoundType.SFX:
                return Options.SfxUnpause;
            case SoundType.VOICE:
                return Options.VoiceUnpause;
        }

        return null;
    }

    /// <summary>
    /// Sets a global engine parameter, doing nothing while audio is disabled.
    /// </summary>
    private static void SetParameter(string param, float value) {
        if(!IsAudioEnabled) {
            return;
        }

        AkSoundEngine.SetRTPCValue(param, value);
    }

    /// <summary>
    /// Starts the delay coroutine on the controller; PostEvent calls this only with a positive
    /// delay.
    /// </summary>
    private void QueueEvent(string audioEvent, float delayS) {
        if(delayS > 0) {
            StartCoroutine(DelayEvent(audioEvent, delayS));

        } else {
            //Nothing
        }
    }

    /// <summary>
    /// Waits in scaled game time, then posts with no delay so the normal checks run at that moment;
    /// the coroutine belongs to the controller's object and ends with it.
    /// </summary>
    private IEnumerator DelayEvent(string audioEvent, float delayS) {
        yield return new WaitForSeconds(delayS);
        PostEvent(audioEvent);
    }

    /// <summary>
    /// Returns true when a registered event played too recently and otherwise records the current
    /// time as its last play; unregistered events are never throttled and record nothing.
    /// </summary>
    private static bool EventThrottled(string audioEvent) {
        float lastPlay = 0.0f;
        // A stored time of 0 means never played, so the first post of a registered event is let
        // through.
        if(s_customThrottleEvents.TryGetValue(audioEvent, out lastPlay)) {
            // The per-event wait wins over the default; e.g. MinionNew has 20 seconds, so after a
            // play at time 100 a post at 115 is dropped (100 + 20 >= 115) and one at 121 plays and
            // stores 121.
            float throttleS = s_instance.defaultEventThrottleS;
            if (s_customThrottleEventWaitS.ContainsKey(audioEvent)) {
                throttleS = s_customThrottleEventWaitS[audioEvent];
            }

            // If we're throttled, return true
            if(lastPlay > 0.0f && lastPlay + throttleS >= Time.time) {
                // Dropped posts leave the stored time untouched, so the window counts from the
                // last play that got through, not from the last attempt.
                if (s_instance.EnableLogging) {
                    Logger.Log("================EVENT {0} THROTTLED================", audioEvent);
                }
                return true;
            }

            // If we're not throttled, mark down this new event time and return false
            s_customThrottleEvents[audioEvent] = Time.time;
            // The new time is written only here, after the gate passes.
            return false;
        }

        return false;
    }

    /// <summary>
    /// Registers events for throttling with a last play time of 0; names already present keep their
    /// stored time and wait.
    /// </summary>
    private void ThrottleEvents(params string[] events) {
        for(int i = 0; i < events.Length; i++) {
            // Don't complain about double adding due to the following scenario:
            // 1. Set sth with custom throttle
            // 2. Add it to events need throttling
            // 3. Force re-init at title page
            // 4. Throttle same events due to DLC
            if (!s_customThrottleEvents.ContainsKey(events[i])) {
                // 0 marks the event as not yet played, so EventThrottled lets its first post
                // through.
                s_customThrottleEvents.Add(events[i], 0.0f);
            }
        }
    }

    /// <summary>
    /// Gives every listed event the same custom wait.
    /// </summary>
    private void CustomThrottleEvents(float customThrottleS, params string[] events) {
        for(int i = 0; i < events.Length; i++) {
            CustomThrottleEvent(events[i], customThrottleS);
        }
    }

    /// <summary>
    /// Registers the event if needed and then sets or replaces its wait, so the last wait set for a
    /// name is the one used.
    /// </summary>
    private void CustomThrottleEvent(string audioEvent, float customThrottleS) {
        ThrottleEvents(new[] { audioEvent });
        // The indexer overwrites any earlier wait instead of throwing on a duplicate key.
        s_customThrottleEventWaitS[audioEvent] = customThrottleS;
    }

    /// <summary>
    /// Restores output mode and all volume levels from saved settings, muting voice the first time
    /// French is used; it runs at the end of LoadAudioBanks.
    /// </summary>
    private static void InitializeAudioSettings() {
        // An empty default means a first run counts as a language change.
        string lastInitLanguage = PlayerPrefs.GetString(c_LAST_INIT_LANGUAGE, string.Empty);
        int soundOpt = PlayerPrefs.GetInt(c_SOUND_OPTIMIZE_SETTING, (int)OptimizeOption.EARBUDS);
        OptimizeOption optimizeOption = (OptimizeOption)soundOpt;

        // A saved value outside the three options posts no output-mode event.
        switch (optimizeOption) {
            case OptimizeOption.EARBUDS:
                PostEvent(Options.UseEarbuds);
                break;
            case OptimizeOption.HEADPHONES:
                PostEvent(Options.UseHeadphones);
                break;
            case OptimizeOption.SPEAKERS:
                PostEvent(Options.UseSpeakers);
                break;
        }

        // Suppresses the pause sounds while saved levels are reapplied, so restoring a zero volume
        // makes no sound.
        m_dontPlayVoiceTurnOffSound = true;
        for (int i = 0; i < (int)SoundType.e_maxSoundType; i++) {
            SoundType type = (SoundType)i;
            if (type == SoundType.e_maxSoundType) {
                continue;
            }

            // Music is restored from the user-chosen level rather than the last level set, so
            // system changes to music are not carried over.
            string playerPrefKey = (type == SoundType.MUSIC) ? c_USER_MUSIC_VOLUME : string.Format(c_VOLUME_SETTING_FORMAT, type.ToString());
            // On the first init with French after a different language, voice is muted, subtitles
            // are turned off and notifications fall back to SFX; later inits with French load the
            // saved voice level, which this branch set to 0.
            if (type == SoundType.VOICE && StringTables.LanguageCode == "fr" && lastInitLanguage != StringTables.LanguageCode) {
                SetVolume(AudioController.SoundType.VOICE, 0.0f, VolumeSetter.SYSTEM);
                Subtitles = false;
                AudioNotifyOption = NotificationOption.SFX;
            } else {
                // Each level goes through SetVolume, which updates the mute flags, the engine
                // parameter and the saved value together.
                SetVolume(type, PlayerPrefs.GetFloat(playerPrefKey, SystemDefaultVolume), VolumeSetter.SYSTEM);
            }
        }
        // Restored so later user changes to zero post their pause sounds again.
        m_dontPlayVoiceTurnOffSound = false;
        // Recording the language here makes the French branch fire only once per change of
        // language.
        PlayerPrefs.SetString(c_LAST_INIT_LANGUAGE, StringTables.LanguageCode);
    }
}
