/*
 * Plain data holder for a bundle's name, hash, size and zipped size.
 */
using UnityEngine;

public class BundleData
{
    public string name;
    public string hash;
    public long size;
    public long zippedSize;
}
