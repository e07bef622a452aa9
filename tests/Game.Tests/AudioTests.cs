using System.Linq;
using UnityEngine;
using Xunit;

// F1: AudioController posts to the Wwise stand-in, throttles repeats, mutes and saves volumes.
public class AudioTests
{
  static int Posted(string audioEvent)
  {
    return AkSoundEngine.PostedEvents.Count(e => e.EventName == audioEvent);
  }

  [Fact]
  public void EventsReachWwiseAndAThrottledEventWaitsItsThrottleTime()
  {
    Scene.Start();
    AkSoundEngine.PostedEvents.Clear();
    string click = AudioController.Ui.Clicked, minionNew = AudioController.Voice.MinionNew; // MinionNew: 20 s

    AudioController.PostEvent(click);
    AudioController.PostEvent(click);
    AudioController.PostEvent(minionNew);
    AudioController.PostEvent(minionNew);
    // The click is not throttled, so both posts reach Wwise; the second MinionNew within its
    // throttle time is dropped.
    Assert.Equal(2, Posted(click));
    Assert.Equal(1, Posted(minionNew));

    // 19 s after the first post is still inside the 20 s throttle; after 2 s more, at 21 s, it is
    // past it.
    Engine.Run(19f);
    AudioController.PostEvent(minionNew);
    Assert.Equal(1, Posted(minionNew));
    Engine.Run(2f);
    AudioController.PostEvent(minionNew);
    Assert.Equal(2, Posted(minionNew));
  }

  // The centre-screen message within a few seconds (messages queued before it go first).
  static bool Shows(string message)
  {
    // 40 checks 0.25 s apart give the message up to 10 s of game time.
    for (int i = 0; i < 40; ++i, Engine.Run(0.25f))
      if (Scene.Label("UI Root/CenterScreenMessage/MessageLabel") == message) return true;
    return false;
  }

  // With subtitles on (the saved setting) each marker of a voice line puts its subtitle on the centre-screen message;
  // with them off none shows. A tap on a HUD button posts its click.
  [Fact]
  public void VoiceMarkersShowSubtitlesAndButtonsClick()
  {
    // Set before Scene.Start so the start sees it; the finally removes it so later tests start
    // without it.
    PlayerPrefs.SetInt("SUBTITLES_SETTING", 1);
    try
    {
      Scene.Start();
      AkSoundEngine.PostedEvents.Clear();
      Host.Execute("tap UI Root/HUD/QuestButton");
      Assert.Equal(1, Posted(AudioController.Ui.Clicked));

      AudioController.PostEvent(AudioController.Voice.RateApp);
      Assert.True(Shows(StringTables.Subtitle["SUB_RATE_APP_01"]));
      Assert.True(Shows(StringTables.Subtitle["SUB_RATE_APP_02"]));

      // Turning subtitles off holds for the next voice line without a new start.
      AudioController.Subtitles = false;
      AudioController.PostEvent(AudioController.Voice.RateApp);
      Assert.False(Shows(StringTables.Subtitle["SUB_RATE_APP_01"]));
    }
    finally { PlayerPrefs.DeleteKey("SUBTITLES_SETTING"); }
  }

  [Fact]
  public void MuteAndZeroVolumeSilenceAndTheVolumeIsSaved()
  {
    Scene.Start();
    AkSoundEngine.PostedEvents.Clear();
    string click = AudioController.Ui.Clicked;

    AudioController.MuteAudio();
    AudioController.PostEvent(click);
    AudioController.UnmuteAudio();
    AudioController.PostEvent(click);
    // A click while muted is not posted at all, so only the mute, the unmute and the later click
    // appear, in that order.
    Assert.Equal(new[] { AudioController.Global.MuteAudio, AudioController.Global.UnmuteAudio, click },
                 AkSoundEngine.PostedEvents.Select(e => e.EventName).ToArray());

    // Volume 0 posts SfxPause once, and a nonzero volume after it posts SfxUnpause once.
    AudioController.SetVolume(AudioController.SoundType.SFX, 0f);
    Assert.Equal(1, Posted(AudioController.Options.SfxPause));
    Assert.Equal(0f, AudioController.GetVolume(AudioController.SoundType.SFX));
    AudioController.SetVolume(AudioController.SoundType.SFX, 0.6f);
    Assert.Equal(1, Posted(AudioController.Options.SfxUnpause));
    Assert.Equal(0.6f, AudioController.GetVolume(AudioController.SoundType.SFX));
  }

  // A start after another (the scene built anew, as each start builds it) sets the new audio controller up again
  // without an exception.
  [Fact]
  public void AStartAfterAnotherSetsTheAudioUpAgain()
  {
    Scene.Start();
    System.IO.TextWriter err = System.Console.Error;
    System.IO.StringWriter log = new System.IO.StringWriter();
    // Debug.LogException writes "Exception:" to Console.Error, so the error stream is captured for
    // the check; the finally restores it even if Start throws.
    System.Console.SetError(log);
    try { Scene.Start(); }
    finally { System.Console.SetError(err); }
    Assert.DoesNotContain("Exception:", log.ToString());
  }
}
