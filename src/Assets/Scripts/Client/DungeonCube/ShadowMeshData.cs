/*
 * Holds the vertex positions, triangle indices and UVs for building a mesh.
 */
using UnityEngine;

public class ShadowMeshData{
  public Vector3[] vertices;
  public int[] triangles;
  public Vector2[] uv;
}
