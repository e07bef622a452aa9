// Stand-in for Unity's Application, Screen, Debug, Resources, RenderSettings and Handheld, for the console port.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
  public enum SystemLanguage { English, Chinese, French, German, Italian, Spanish, Portuguese, Russian, Japanese, Korean, ChineseSimplified, ChineseTraditional, Unknown }
  public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

  public static class Application
  {
    /// <summary>
    /// Fixed values that a test can change; Unity reports the device's language and the platform it
    /// runs on.
    /// </summary>
    public static SystemLanguage systemLanguage = SystemLanguage.English;
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    /// The stand-in is the player, never the editor: always playing.
    public static bool isPlaying { get { return true; } }
    /// Folder for saved data: $UNITY_PERSISTENT_DATA_PATH, else "persistent" under the working directory.
    public static string persistentDataPath
    {
      get { return Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent"); }
    }
    /// URLs the game asked the device to open, in order.
    public static readonly List<string> OpenedUrls = new List<string>();
    /// <summary>
    /// Only records and logs the URL; Unity hands it to the system to open.
    /// </summary>
    public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
    public static string loadedLevelName { get; private set; } = "";
    /// <summary>
    /// Only records the name and logs it; Unity's LoadLevel actually loads that scene.
    /// </summary>
    public static void LoadLevel(string name) { loadedLevelName = name; Debug.Log("LoadLevel " + name); }
  }

  public static class Screen
  {
    /// <summary>
    /// Fixed and writable here; in Unity these are read-only and give the real screen size.
    /// </summary>
    public static int width = 1024;
    public static int height = 768;
  }

  public static class Handheld
  {
    public static int Vibrations { get; private set; }
    /// <summary>
    /// Only counts the calls; Unity vibrates the device.
    /// </summary>
    public static void Vibrate() { Vibrations++; }
  }

  public static class RenderSettings
  {
    public static Color ambientLight = Color.white;
  }

  public static class Debug
  {
    public static void Log(object message) { Console.Error.WriteLine(message); }
    public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
    public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
  }

  public class TextAsset : Object
  {
    public TextAsset(string text) { this.text = text; }
    public string text { get; private set; }
  }

  /// Resources.Load reads text assets from the Resources folder beside the program (src/Resources);
  /// objects the start builds in code (prefabs) are added under their path with Add.
  public static class Resources
  {
    static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
    public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

    public static void Add(string path, Object asset) { s_assets[path] = asset; }
    public static Object Load(string path)
    {
      if (s_assets.TryGetValue(path, out Object o)) return o;
      foreach (string ext in new[] { ".txt", ".json", ".bytes", "" })
      {
        string file = Path.Combine(Root, path + ext);
        if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
      }
      return null;
    }
    public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    /// <summary>
    /// Does nothing here; Unity's frees assets that nothing references and returns an
    /// AsyncOperation.
    /// </summary>
    public static void UnloadUnusedAssets() { }
  }

  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Event)] public sealed class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
  [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
  /// <summary>
  /// The type argument is thrown away; in Unity, adding the component also adds the required one.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
  [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}
