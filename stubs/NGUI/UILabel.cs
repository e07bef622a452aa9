// Stand-in for NGUI's UILabel and UIFont (NGUI 2.x), for the console port.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
  [SerializeField] string m_text = "";
  [SerializeField] UIFont m_font;
  [SerializeField] bool m_supportEncoding = true;
  [SerializeField] UIFont.SymbolStyle m_symbolStyle = UIFont.SymbolStyle.Uncolored;
  [SerializeField] bool m_shrinkToFit;
  Vector2 m_size;

  public string text
  {
    get { return m_text; }
    set
    {
      if (string.IsNullOrEmpty(value)) { if (m_text.Length != 0) { m_text = ""; m_changed = true; } }
      else if (m_text != value) { m_text = value; m_changed = true; }
    }
  }
  // The label's font; a label without one measures with the plain default font.
  public UIFont font { get { return m_font ?? UIFont.Default; } set { m_font = value; m_changed = true; } }
  public bool supportEncoding { get { return m_supportEncoding; } set { if (m_supportEncoding != value) { m_supportEncoding = value; m_changed = true; } } }
  public UIFont.SymbolStyle symbolStyle { get { return m_symbolStyle; } set { if (m_symbolStyle != value) { m_symbolStyle = value; m_changed = true; } } }
  public bool shrinkToFit { get { return m_shrinkToFit; } set { if (m_shrinkToFit != value) { m_shrinkToFit = value; m_changed = true; } } }

  // The printed size of the text in font units (the transform's scale is the font size in pixels).
  public override Vector2 relativeSize
  {
    get
    {
      if (m_changed)
      {
        m_size = m_text.Length == 0 ? new Vector2(1f, 1f) : font.CalculatePrintedSize(m_text, m_supportEncoding, m_symbolStyle);
        m_changed = false;
      }
      return m_size;
    }
  }
}

// Measures text as a monospaced bitmap font: every glyph advances half the line height.
public class UIFont
{
  public enum SymbolStyle { None, Uncolored, Colored }

  const float c_glyphAdvance = 0.5f;
  static readonly Regex s_colorCodes = new Regex(@"\[[0-9a-fA-F]{6}\]|\[-\]");
  internal static readonly UIFont Default = new UIFont();

  // Width of the widest line and the number of lines, in units of the font size.
  public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
  {
    if (string.IsNullOrEmpty(text)) return Vector2.zero;
    if (encoding) text = s_colorCodes.Replace(text, "");
    string[] lines = text.Split('\n');
    int widest = 0;
    foreach (string line in lines) widest = Math.Max(widest, line.TrimEnd('\r').Length);
    return new Vector2(widest * c_glyphAdvance, lines.Length);
  }
}
