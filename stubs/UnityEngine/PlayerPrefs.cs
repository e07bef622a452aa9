// Stand-in for Unity's PlayerPrefs: values in memory, Save() writes them as JSON to Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    static Dictionary<string, object> s_values;

    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
    static Dictionary<string, object> Values
    {
      get
      {
        if (s_values == null)
          s_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
        return s_values;
      }
    }

    public static bool HasKey(string key) { return Values.ContainsKey(key); }
    public static void DeleteKey(string key) { Values.Remove(key); }
    public static void DeleteAll() { Values.Clear(); }
    public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue; }
    public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out object v) && (v is double || v is float) ? System.Convert.ToSingle(v) : defaultValue; }
    public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
    public static void SetInt(string key, int value) { Values[key] = (long)value; }
    public static void SetFloat(string key, float value) { Values[key] = (double)value; }
    public static void SetString(string key, string value) { Values[key] = value; }
    /// <summary>
    /// Values reach the file only through Save, so anything not saved is lost once Reload drops the
    /// memory. Unity also writes its preferences to storage when the application quits.
    /// </summary>
    public static void Save()
    {
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
    }
    /// Drops the values held in memory so the next read loads the saved file (a new run of the player).
    public static void Reload() { s_values = null; }
  }
}
