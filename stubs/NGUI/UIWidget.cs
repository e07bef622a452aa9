// Stand-in for NGUI's UIWidget, UISprite and UITexture (NGUI 2.x), for the console port.
using System;
using UnityEngine;

// Base of everything NGUI draws. The widget's size in pixels is its transform's scale times relativeSize,
// centred on its position; nothing is drawn, the state is kept.
public abstract class UIWidget : MonoBehaviour
{
  [SerializeField] Color m_color = Color.white;
  protected bool m_changed = true;

  public Color color
  {
    get { return m_color; }
    set { if (m_color != value) { m_color = value; m_changed = true; } }
  }
  public float alpha
  {
    get { return m_color.a; }
    set { Color c = m_color; c.a = Mathf.Clamp(value, 0f, 1f); color = c; }
  }
  public Transform cachedTransform { get { return transform; } }

  // Size in the widget's local space (before the transform's scale).
  public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }

  public virtual void MarkAsChanged() { m_changed = true; }

  // Whole-pixel scale and position (centre pivot: odd sizes sit on half pixels), as NGUI does.
  public virtual void MakePixelPerfect()
  {
    Vector3 scale = transform.localScale;
    int width = (int)Math.Round(scale.x), height = (int)Math.Round(scale.y);
    scale = new Vector3(width, height, 1f);
    Vector3 pos = transform.localPosition;
    pos.z = (float)Math.Round(pos.z);
    pos.x = width % 2 == 1 ? (float)Math.Floor(pos.x) + 0.5f : (float)Math.Round(pos.x);
    pos.y = height % 2 == 1 ? (float)Math.Ceiling(pos.y) - 0.5f : (float)Math.Round(pos.y);
    transform.localPosition = pos;
    transform.localScale = scale;
    m_changed = true;
  }
}

public class UISprite : UIWidget
{
  [SerializeField] string m_spriteName = "";
  [SerializeField] float m_fillAmount = 1f;
  [SerializeField] bool m_grayscale;

  public string spriteName
  {
    get { return m_spriteName; }
    set { if (m_spriteName != value) { m_spriteName = value ?? ""; m_changed = true; } }
  }
  // Portion of a filled sprite that shows, 0..1.
  public float fillAmount
  {
    get { return m_fillAmount; }
    set { float v = Mathf.Clamp(value, 0f, 1f); if (m_fillAmount != v) { m_fillAmount = v; m_changed = true; } }
  }
  // The game's addition to its NGUI copy: the sprite is drawn in shades of grey while set.
  public bool grayscale
  {
    get { return m_grayscale; }
    set { if (m_grayscale != value) { m_grayscale = value; m_changed = true; } }
  }
}

public class UITexture : UIWidget
{
  [SerializeField] Texture m_mainTexture;

  public Texture mainTexture
  {
    get { return m_mainTexture; }
    set { if (m_mainTexture != value) { m_mainTexture = value; m_changed = true; } }
  }
}
