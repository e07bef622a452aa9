// Stand-in for NGUI's UITweener, TweenPosition, TweenScale, TweenRotation and TweenAlpha (NGUI 2.x), for the console port.
using System;
using UnityEngine;

// Runs a factor from 0 to 1 (or back) over `duration` seconds after `delay`, frame by frame in real
// (unscaled) time as NGUI does; when a one-shot run ends it calls onFinished, sends callWhenFinished to
// eventReceiver and disables itself.
public abstract class UITweener : MonoBehaviour
{
  public enum Method { Linear, EaseIn, EaseOut }
  public enum Style { Once, Loop, PingPong }
  public delegate void OnFinished(UITweener tween);

  public Method method = Method.Linear;
  public Style style = Style.Once;
  public float delay;
  public float duration = 1f;
  public int tweenGroup;
  public string callWhenFinished = "";
  public OnFinished onFinished;
  GameObject m_eventReceiver;

  bool m_started;
  float m_startTime;
  float m_duration;
  float m_amountPerDelta = 1000f;
  float m_factor;

  public GameObject eventReceiver { get { return m_eventReceiver; } set { m_eventReceiver = value; } }

  float amountPerDelta
  {
    get
    {
      if (m_duration != duration)
      {
        m_duration = duration;
        m_amountPerDelta = Math.Abs(duration > 0f ? 1f / duration : 1000f) * Math.Sign(m_amountPerDelta);
      }
      return m_amountPerDelta;
    }
  }

  void Start() { Update(); }

  void Update()
  {
    float delta = Time.unscaledDeltaTime, time = Time.realtimeSinceStartup;
    if (!m_started) { m_started = true; m_startTime = time + delay; }
    if (time < m_startTime) return;

    m_factor += amountPerDelta * delta;
    if (style == Style.Loop) { if (m_factor > 1f) m_factor -= (float)Math.Floor(m_factor); }
    else if (style == Style.PingPong)
    {
      if (m_factor > 1f) { m_factor = 1f - (m_factor - (float)Math.Floor(m_factor)); m_amountPerDelta = -m_amountPerDelta; }
      else if (m_factor < 0f) { m_factor = -m_factor; m_factor -= (float)Math.Floor(m_factor); m_amountPerDelta = -m_amountPerDelta; }
    }

    if (style == Style.Once && (m_factor > 1f || m_factor < 0f))
    {
      m_factor = Mathf.Clamp(m_factor, 0f, 1f);
      Sample(m_factor, true);
      if (onFinished != null) onFinished(this);
      if (m_eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
        m_eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
      if ((m_factor == 1f && m_amountPerDelta > 0f) || (m_factor == 0f && m_amountPerDelta < 0f)) enabled = false;
    }
    else Sample(m_factor, false);
  }

  // Applies the eased factor to the tweened property.
  public void Sample(float factor, bool isFinished)
  {
    float val = Mathf.Clamp(factor, 0f, 1f);
    if (method == Method.EaseIn) val = 1f - (float)Math.Sin(0.5 * Math.PI * (1f - val));
    else if (method == Method.EaseOut) val = (float)Math.Sin(0.5 * Math.PI * val);
    OnUpdate(val, isFinished);
  }

  // Starts playing towards the end (forward) or the start, from the next frame on (NGUI 2.x).
  public void Play(bool forward)
  {
    m_amountPerDelta = Math.Abs(amountPerDelta);
    if (!forward) m_amountPerDelta = -m_amountPerDelta;
    enabled = true;
  }

  // Back to the start of the direction it plays in; the delay counts again.
  public void Reset()
  {
    m_started = false;
    m_factor = m_amountPerDelta < 0f ? 1f : 0f;
    Sample(m_factor, false);
  }

  protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
  public Vector3 from;
  public Vector3 to;
  protected override void OnUpdate(float factor, bool isFinished) { transform.localPosition = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
  public Vector3 from = Vector3.one;
  public Vector3 to = Vector3.one;
  protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = from * (1f - factor) + to * factor; }
}

// Angles in degrees (Euler), interpolated per axis.
public class TweenRotation : UITweener
{
  public Vector3 from;
  public Vector3 to;
  protected override void OnUpdate(float factor, bool isFinished) { transform.localRotation = Quaternion.Euler(from * (1f - factor) + to * factor); }
}

// Fades the panel on its object, or else the first widget on it or below it.
public class TweenAlpha : UITweener
{
  public float from = 1f;
  public float to = 1f;
  UIWidget m_widget;
  UIPanel m_panel;

  protected override void OnUpdate(float factor, bool isFinished)
  {
    if (m_panel == null && m_widget == null)
    {
      m_panel = GetComponent<UIPanel>();
      if (m_panel == null) m_widget = GetComponentInChildren<UIWidget>();
    }
    float a = Mathf.Lerp(from, to, factor);
    if (m_panel != null) m_panel.alpha = a;
    else if (m_widget != null) m_widget.alpha = a;
  }
}
