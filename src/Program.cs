using System;
using System.Reflection;
using UnityEngine;

// The start: Unity would load a scene and call the scripts; here the scene is built in code
// (BuildScene, which the tests call too), the game logs in, and the typed-command host plays the device.
public static class Program
{
  public static int Main(string[] args)
  {
    BuildScene();
    Host.Run(Console.In, Console.Out);
    return 0;
  }

  /// Builds the home scene inside the engine's scene loader, then starts the login.
  public static void BuildScene()
  {
    Engine.LoadScene(() =>
    {
      new GameObject("GameManager", typeof(GameManager));
      AudioController audio = new GameObject("AudioController").AddComponent<AudioController>();
      FillAudioEvents(audio);

      GameObject uiRoot = new GameObject("UI Root");
      uiRoot.AddComponent<Camera>();
      uiRoot.AddComponent<UICamera>();

      GameObject hud = Child(uiRoot, "HUD");
      Meter<ResourceMeter>(hud, "GoldMeter", ResourceMeter.Resource.Gold);
      Meter<ResourceMeter>(hud, "StoneMeter", ResourceMeter.Resource.Stone);
      Meter<ResourceMeter>(hud, "GemsMeter", ResourceMeter.Resource.Gems);
      Meter<ResourceMeter>(hud, "DreadstonesMeter", ResourceMeter.Resource.Dreadstones);
      Meter<ManaMeter>(hud, "ManaMeter", ResourceMeter.Resource.Mana);
    });
    GameStateMachine.GameState = new LoginState(false);
  }

  static GameObject Child(GameObject parent, string name)
  {
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    return go;
  }

  static T Meter<T>(GameObject parent, string name, ResourceMeter.Resource resource) where T : ResourceMeter
  {
    T meter = Child(parent, name).AddComponent<T>();
    meter.ResourceType = resource;
    meter.ResourceSource = ResourceMeter.Source.Player;
    return meter;
  }

  /// The scene holds the Wwise event names; here each event is named after its group and field.
  static void FillAudioEvents(object target)
  {
    foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
    {
      if (f.FieldType == typeof(string) && f.IsDefined(typeof(AudioEventAttribute), false))
      {
        if (string.IsNullOrEmpty((string)f.GetValue(target))) f.SetValue(target, target.GetType().Name + "." + f.Name);
      }
      else if (f.FieldType.DeclaringType == typeof(AudioController) && f.FieldType.IsClass && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
      {
        object group = f.GetValue(target) ?? Activator.CreateInstance(f.FieldType);
        f.SetValue(target, group);
        FillAudioEvents(group);
      }
    }
  }
}
