/*
 * Pairs a texture with a tier range given by start and end tiers.
 */
using System;
using UnityEngine;

[Serializable]
public class TieredTexture2D {
  public Texture2D Texture2D;
  public int StartTier;
  public int EndTier;
}
