using System.Collections.Generic;
using UnityEngine;

// Shows a creature's status effects; an override keeps one shown for good (a creature whose data displays a status).
public class StatusListener : MonoBehaviour
{
    // Effect prefabs, indexed by StatusFlag.
    public GameObject[] StatusEffects = new GameObject[0];

    private readonly Dictionary<StatusFlag, GameObject> m_overrides = new Dictionary<StatusFlag, GameObject>();

    public void AddStatusEffectOverride(GameObject target, StatusFlag flag)
    {
        if (m_overrides.ContainsKey(flag))
            return;
        int index = (int)flag;
        GameObject prefab = index < StatusEffects.Length ? StatusEffects[index] : null;
        m_overrides[flag] = prefab != null ? EffectController.Play(prefab, target) : null;
    }
}
