using UnityEngine;

// Asset bundle access: creature prefabs, PVE data and high-resolution textures by name. In the port
// every asset comes from Resources (text assets from src/Resources, prefabs the start adds by path).
public static class BundleManager
{
    public enum ReplacementTextureResolution
    {
        High,
    }

    private const string c_CREATURE_PATH = "Creatures/";
    private const string c_TEXTURE_PATH = "Textures/";

    // The running scheduled event, whose creature_models swap creatures for their event models.
    public static ScheduledEventData.ScheduledEvent CurrentEventForCreatureModels
    {
        get { return GameManager.CoreData != null ? GameManager.CoreData.CurrentEvent : null; }
    }

    public static GameObject LoadCreature(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        ScheduledEventData.ScheduledEvent currEvent = CurrentEventForCreatureModels;
        ScheduledEventData.ScheduledEvent.CreatureModel model;
        if (currEvent != null && currEvent.creature_models.TryGetValue(name, out model) && !string.IsNullOrEmpty(model.model_name))
        {
            GameObject eventPrefab = Resources.Load(c_CREATURE_PATH + model.model_name) as GameObject;
            if (eventPrefab != null)
                return eventPrefab;
        }
        return Resources.Load(c_CREATURE_PATH + name) as GameObject;
    }

    public static TextAsset LoadPVEData(string name)
    {
        return Resources.Load(name) as TextAsset;
    }

    // Swaps the material's main texture for the same-named texture of the given resolution, when there is one.
    public static void ReplaceTexturesInMaterial(Material material, ReplacementTextureResolution resolution)
    {
        if (material == null || material.mainTexture == null)
            return;
        Texture2D replacement = Resources.Load(c_TEXTURE_PATH + resolution + "/" + material.mainTexture.name) as Texture2D;
        if (replacement != null)
            material.mainTexture = replacement;
    }

    public static void ReplaceTexturesInPrefab(GameObject go)
    {
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
            ReplaceTexturesInMaterial(renderer.sharedMaterial, ReplacementTextureResolution.High);
    }
}
