/*
 * Subscribes to the combat manager's ResourcesCollected event and keeps one floating text per
 * building and resource pair, created the first time that pair yields loot and reused after that.
 * Each later collection overwrites the amount, recolours the text when the prefab allows it, and
 * replays it. Texts are kept for the panel's whole lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

// The panel where the loot a raid takes from a building floats up from it (ResourceCollectionText): one text per
// building and resource, played again with each new take.
public class LootTextPanelController : MonoBehaviour
{
    /// <summary>
    /// World-space height above the building at which the text floats; it becomes the
    /// FloatingUIController's upward offset.
    /// </summary>
    private const float c_TEXT_HEIGHT = 1.5f;

    public ResourceCollectionText TextPrefab;

    /// <summary>
    /// Keyed by building and resource type, so gold and stone taken from one building get separate
    /// texts instead of overwriting each other.
    /// </summary>
    private readonly Dictionary<KeyValuePair<Building, DungeonCubeResourceType>, ResourceCollectionText> m_texts = new Dictionary<KeyValuePair<Building, DungeonCubeResourceType>, ResourceCollectionText>();
    private CombatManager m_combat;

    private void Start()
    {
        // Cached so OnDestroy unsubscribes from the same instance it subscribed to; if there is no
        // combat manager at Start, the panel never shows anything.
        m_combat = GameManager.CombatManager;
        if (m_combat != null)
            m_combat.ResourcesCollected += OnResourcesCollected;
    }

    private void OnDestroy()
    {
        if (m_combat != null)
            m_combat.ResourcesCollected -= OnResourcesCollected;
    }

    private void OnResourcesCollected(Building building, DungeonCubeResourceType type, int amount)
    {
        // A building without a controller has no scene object to anchor the text to, so its take
        // is ignored.
        if (building.BuildingController == null)
            return;
        KeyValuePair<Building, DungeonCubeResourceType> key = new KeyValuePair<Building, DungeonCubeResourceType>(building, type);
        ResourceCollectionText text;
        if (!m_texts.TryGetValue(key, out text))
        {
            text = Instantiate(TextPrefab);
            text.transform.parent = transform;
            // Every type other than gold is named "stone" here and, below, gets the stone colour.
            text.name = building.BuildingController.name + " " + (type == DungeonCubeResourceType.DCRT_GOLD ? "gold" : "stone");
            // The follower keeps the text over the building's object, raised by c_TEXT_HEIGHT.
            FloatingUIController floating = text.gameObject.AddComponent<FloatingUIController>();
            floating.AttachedObject = building.BuildingController.gameObject;
            floating.worldOffset = new Vector3(0f, c_TEXT_HEIGHT, 0f);
            m_texts[key] = text;
        }
        // Shows only the latest take, not a running total.
        text.label.text = DkUtil.FormatAmountText(amount, true);
        if (text.shouldChangeColor)
            text.label.color = type == DungeonCubeResourceType.DCRT_GOLD ? text.goldColor : text.stoneColor;
        text.Play();
    }
}
