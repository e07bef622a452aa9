/*
 * Serializable data for tiered building visuals. A piece picks the meshes whose inclusive tier
 * range covers a given tier. Instances refer to a piece by index, with a mirror flag. Tint colors
 * are looked up by tier in the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TieredBuildingMesh {
  public GameObject Mesh;
  public int StartTier;
  public int EndTier;
}

[Serializable]
public class BuildingPiece {
  public string Name;
  public bool UseFullGameObject;
  public TieredBuildingMesh[] Meshes;

  /// <summary>
  /// With clearUnusedMeshes set, each non-null mesh outside the range is nulled in place, and
  /// requireFlush reports that at least one was cleared.
  /// </summary>
  public List<GameObject> GetMeshesForTier(int tier, out bool requireFlush, bool clearUnusedMeshes) {
    requireFlush = false;
    List<GameObject> meshes = new List<GameObject>();
    foreach (TieredBuildingMesh mesh in Meshes) {
      if (mesh.StartTier <= tier && mesh.EndTier >= tier) {
        meshes.Add(mesh.Mesh);
      }
      else if (mesh.Mesh != null && clearUnusedMeshes) {
        mesh.Mesh = null;
        requireFlush = true;
      }
    }
    return meshes;
  }
}

[Serializable]
public class BuildingPieceInstance {
  public int PieceIndex;
  public bool Mirror;
}

[Serializable]
public class TieredTintColor {
  public Color Color;
  public int StartTier;
  public int EndTier;

  /// <summary>
  /// The first entry whose range covers displayTier wins; if none does, opaque mid grey (0.5) is
  /// returned.
  /// </summary>
  public static Color GetColorForCurrentTier(TieredTintColor[] colors, int displayTier) {
    foreach (TieredTintColor tintColor in colors) {
      if (tintColor.StartTier <= displayTier && tintColor.EndTier >= displayTier) {
        return tintColor.Color;
      }
    }
    return new Color(.5f, .5f, .5f, 1);
  }
}
