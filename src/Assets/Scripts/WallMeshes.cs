/*
 * A serializable group of the meshes and materials for tunnel walls, floors, lanterns, arches,
 * decorations, embers and wall shadows, so the whole set can be held and assigned through one
 * serialized field.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using dkprotocol;

[System.Serializable]
public class WallMeshes
{
    public Mesh TunnelWallPost;
    public Mesh[] TunnelWalls;
    public Mesh TunnelWallLantern;
    public Mesh TunnelWallArch;
    public Material TunnelMaterial;
    public List<Mesh> TunnelWallDecorations;
    public List<Mesh> TunnelFloorDecorations;
    public Mesh TunnelFlatWall;
    public Mesh TunnelFlatFloor;
    public Mesh TunnelEmber;
    public Material EmberMaterial;
    public Mesh WallShadowSouth;
    public Mesh WallShadowWest;
    public Mesh WallShadowSouthCap;
    public Mesh WallShadowWestCap;
    public Material ShadowMaterial;
}
