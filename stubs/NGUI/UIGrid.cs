// Stand-in for NGUI's UIGrid (NGUI 2.x, with the game's SortFunction), for the console port.
using System;
using System.Collections.Generic;
using UnityEngine;

// Lays its children out in cells: along x (Horizontal) or y (Vertical), maxPerLine to a line (0 = one line),
// rows going down.
public class UIGrid : MonoBehaviour
{
  public enum Arrangement { Horizontal, Vertical }

  public Arrangement arrangement = Arrangement.Horizontal;
  public int maxPerLine;
  public float cellWidth = 200f;
  public float cellHeight = 200f;
  public bool repositionNow;
  public bool sorted;
  public bool hideInactive = true;
  // The game's addition: when set, Reposition orders the children with it.
  public Comparison<Transform> SortFunction;
  bool m_started;

  public static int SortByName(Transform a, Transform b) { return string.Compare(a.name, b.name, StringComparison.Ordinal); }

  void Start() { m_started = true; Reposition(); }

  void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

  // Places the (active) children in their cells; before the grid has started it waits for its Start.
  public void Reposition()
  {
    if (!m_started) { repositionNow = true; return; }
    var list = new List<Transform>();
    for (int i = 0; i < transform.childCount; i++)
    {
      Transform t = transform.GetChild(i);
      if (t && (!hideInactive || t.gameObject.activeSelf)) list.Add(t);
    }
    if (SortFunction != null) list.Sort(SortFunction);
    else if (sorted) list.Sort(SortByName);
    int x = 0, y = 0;
    foreach (Transform t in list)
    {
      float depth = t.localPosition.z;
      t.localPosition = arrangement == Arrangement.Horizontal
        ? new Vector3(cellWidth * x, -cellHeight * y, depth)
        : new Vector3(cellWidth * y, -cellHeight * x, depth);
      if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
    }
  }
}
