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
    Assert.Equal(2, Posted(click));
    Assert.Equal(1, Posted(minionNew));

    Engine.Run(19f);
    AudioController.PostEvent(minionNew);
    Assert.Equal(1, Posted(minionNew));
    Engine.Run(2f);
    AudioController.PostEvent(minionNew);
    Assert.Equal(2, Posted(minionNew));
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
    Assert.Equal(new[] { AudioController.Global.MuteAudio, AudioController.Global.UnmuteAudio, click },
                 AkSoundEngine.PostedEvents.Select(e => e.EventName).ToArray());

    AudioController.SetVolume(AudioController.SoundType.SFX, 0f);
    Assert.Equal(1, Posted(AudioController.Options.SfxPause));
    Assert.Equal(0f, AudioController.GetVolume(AudioController.SoundType.SFX));
    AudioController.SetVolume(AudioController.SoundType.SFX, 0.6f);
    Assert.Equal(1, Posted(AudioController.Options.SfxUnpause));
    Assert.Equal(0.6f, AudioController.GetVolume(AudioController.SoundType.SFX));
  }
}
