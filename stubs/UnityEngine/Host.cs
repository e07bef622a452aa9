// Stand-in for the device and its screen: a typed-command host that drives the player loop, for the console port.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
  /// The device's keys the game reads: the Android back key arrives as Escape.
  public enum KeyCode { Escape = 27 }

  /// The device's pointer on the dungeon and its keys: the host presses, moves and releases them; the game polls them.
  public static class Input
  {
    static int s_downFrame = -1, s_upFrame = -1, s_keyFrame = -1;
    static KeyCode s_key;
    static bool s_held;
    public static Vector3 mousePosition { get; private set; }
    /// <summary>
    /// Only button 0 is ever held or pressed in this stub; Unity also reports buttons 1 and 2.
    /// </summary>
    public static bool GetMouseButtonDown(int button) { return button == 0 && s_downFrame == Time.frameCount; }
    public static bool GetMouseButton(int button) { return button == 0 && s_held; }
    public static bool GetMouseButtonUp(int button) { return button == 0 && s_upFrame == Time.frameCount; }
    /// <summary>
    /// Only the last key pressed is kept in this stub; Unity reports every key pressed in a frame.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) { return key == s_key && s_keyFrame == Time.frameCount; }
    internal static void PressKey(KeyCode key) { s_key = key; s_keyFrame = Time.frameCount + 1; }
    // a fresh start of the player: frame counts begin again, so nothing pressed before is seen again
    internal static void Reset() { s_downFrame = s_upFrame = s_keyFrame = -1; s_held = false; }
    internal static void Press(Vector3 pos) { mousePosition = pos; s_held = true; s_downFrame = Time.frameCount + 1; }
    internal static void Move(Vector3 pos) { mousePosition = pos; }
    internal static void Release(Vector3 pos) { mousePosition = pos; s_held = false; s_upFrame = Time.frameCount + 1; }
  }

  public static class Host
  {
    public const int FramesPerSecond = 30;
    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// Reads commands, one a line, until quit or the end of input; runs a frame after each.
    public static void Run(TextReader input, TextWriter output)
    {
      string line;
      while ((line = input.ReadLine()) != null)
      {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) continue;
        if (line == "quit") break;
        output.Write(Execute(line));
        output.Flush();
        Engine.Step(1f / FramesPerSecond);
      }
      Engine.Quit();
    }

    /// Runs one command and returns what it prints.
    public static string Execute(string line)
    {
      string[] a = line.Split(new[] { ' ' }, 2);
      string cmd = a[0], rest = a.Length > 1 ? a[1].Trim() : "";
      try
      {
        switch (cmd)
        {
          case "look": return Look(rest);
          case "wait": Engine.Run(Number(rest), FramesPerSecond); return "";
          case "tap":
          case "hold":
          {
            float hold = 0f;
            string path = rest;
            if (cmd == "hold") { int i = rest.LastIndexOf(' '); path = rest.Substring(0, i); hold = Number(rest.Substring(i + 1)); }
            GameObject go = Engine.FindByPath(path);
            if (go == null) return "no active object at " + path + "\n";
            UICamera.Press(go, true);
            if (hold > 0f) Engine.Run(hold, FramesPerSecond);
            UICamera.Press(go, false);
            UICamera.Click(go);
            return "";
          }
          case "type":
          {
            // the device keyboard: the last word is the text put in the field at path
            int i = rest.LastIndexOf(' ');
            GameObject go = Engine.FindByPath(rest.Substring(0, i));
            UIInput field = go != null ? go.GetComponent<UIInput>() : null;
            if (field == null) return "no text field at " + rest.Substring(0, i) + "\n";
            field.text = rest.Substring(i + 1);
            return "";
          }
          case "back":
            // the Android back key: the game reads it in the next frame
            Input.PressKey(KeyCode.Escape);
            Engine.Step(1f / FramesPerSecond);
            return "";
          case "drag" when !IsDungeonDrag(rest):
          {
            // a drag on the UI object at path by dx, dy: press, drag, release (no click after a drag)
            string[] w = rest.Split(' ');
            string path = string.Join(" ", w.Take(w.Length - 2));
            Vector2 delta = new Vector2(Number(w[w.Length - 2]), Number(w[w.Length - 1]));
            GameObject go = Engine.FindByPath(path);
            if (go == null) return "no active object at " + path + "\n";
            UICamera.Press(go, true);
            UICamera.Drag(go, delta);
            UICamera.Press(go, false);
            return "";
          }
          case "touch":
          case "drag":
          {
            float[] n = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray();
            Vector3 from = new Vector3(n[0], n[1], 0f), to = cmd == "drag" ? new Vector3(n[2], n[3], 0f) : from;
            float hold = cmd == "touch" ? (n.Length > 2 ? n[2] : 0.1f) : 0.5f;
            // the press lands on its first tile in a frame of its own before the pointer moves on
            Input.Press(from);
            Engine.Step(1f / FramesPerSecond);
            int frames = Math.Max(2, (int)(hold * FramesPerSecond));
            for (int i = 1; i <= frames; i++) { Input.Move(from + (to - from) * ((float)i / frames)); Engine.Step(1f / FramesPerSecond); }
            Input.Release(to);
            Engine.Step(1f / FramesPerSecond);
            return "";
          }
          default: return "unknown command: " + cmd + " (look, tap, hold, type, touch, drag, back, wait, quit)\n";
        }
      }
      catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
      {
        return "bad arguments for " + cmd + "\n";
      }
    }

    // drag x1 z1 x2 z2 (four numbers) is a drag on the dungeon; drag path dx dy one on the UI
    static bool IsDungeonDrag(string args)
    {
      string[] w = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      return w.Length == 4 && w.All(x => float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
    }

    /// The screen: the active objects under path (default all), indented, with their widgets' state.
    public static string Look(string path)
    {
      var sb = new StringBuilder();
      if (path.Length > 0)
      {
        GameObject go = Engine.FindByPath(path);
        if (go == null) return "no active object at " + path + "\n";
        Print(go.transform, 0, sb);
      }
      else foreach (GameObject root in Engine.Roots.Where(g => g.activeInHierarchy)) Print(root.transform, 0, sb);
      return sb.ToString();
    }

    static void Print(Transform t, int depth, StringBuilder sb)
    {
      if (!t.gameObject.activeInHierarchy) return;
      sb.Append(' ', depth * 2).Append(t.name);
      foreach (Component c in t.gameObject.GetComponents<Component>())
      {
        if (c is UILabel l) sb.Append(" [label \"").Append(l.text).Append("\"]");
        else if (c is UISprite s) sb.Append(" [sprite ").Append(s.spriteName).Append(']');
        else if (c is UITexture x) sb.Append(" [texture ").Append(x.mainTexture != null ? x.mainTexture.name : "none").Append(']');
        else if (c is UIButton b) sb.Append(b.isEnabled ? " [button]" : " [button disabled]");
        else if (c is UISlider sl) sb.Append(" [slider ").Append(sl.sliderValue.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
        else if (c is UICheckbox cb) sb.Append(cb.isChecked ? " [checked]" : " [unchecked]");
        else if (c is UIPanel p && !p.enabled) sb.Append(" [panel hidden]");
      }
      int turned = Mathf.RoundToInt(t.localEulerAngles.y) % 360;
      if (turned != 0) sb.Append(" [turned ").Append(turned).Append(']');
      // a widget that moves (by its position tween) shows where it is when it is off its parent's centre
      Vector3 at = t.localPosition;
      if ((Mathf.RoundToInt(at.x) != 0 || Mathf.RoundToInt(at.y) != 0) && t.GetComponent<TweenPosition>() != null)
        sb.Append(" [at ").Append(Mathf.RoundToInt(at.x)).Append(' ').Append(Mathf.RoundToInt(at.y)).Append(']');
      sb.Append('\n');
      foreach (Transform c in t.m_children.ToList()) Print(c, depth + 1, sb);
    }
  }
}
