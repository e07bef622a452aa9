using System;
using UnityEngine;

// The immortals window grid; its display presets tell the cells what to show.
public class ImmortalGrid : MonoBehaviour
{
  [Serializable]
  public struct Preset
  {
    public bool ShowPurchaseCost;
  }
}
