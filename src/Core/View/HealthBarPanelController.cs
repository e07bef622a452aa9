/*
 * Keeps the latest panel in a static field and builds each creature's bar in code. Each bar is a
 * child object with a HealthBarController, a FloatingUIController pointed at the creature, and a
 * Slider child.
 */
using UnityEngine;

// The UI panel holding the creatures' health bars.
public class HealthBarPanelController : MonoBehaviour
{
    /// <summary>
    /// World units added above the creature's heightOffset; for example, a heightOffset of 2 places
    /// the bar 3.2 up.
    /// </summary>
    private const float c_BAR_HEIGHT = 1.2f;

    private static HealthBarPanelController s_instance;

    private void Awake()
    {
        s_instance = this;
    }

    private void OnDestroy()
    {
        // Clears the field only if it still holds this panel, so a newer panel is not lost.
        if (s_instance == this)
            s_instance = null;
    }

    public static HealthBarController AttachToCreature(CreatureController creatureController)
    {
        // Creates a bare panel when none has woken yet.
        if (s_instance == null)
            s_instance = new GameObject("HealthBarPanel").AddComponent<HealthBarPanelController>();

        GameObject go = new GameObject("HealthBar_" + creatureController.name);
        go.transform.parent = s_instance.transform;
        HealthBarController healthBar = go.AddComponent<HealthBarController>();
        healthBar.FloatingController = go.AddComponent<FloatingUIController>();
        healthBar.FloatingController.AttachedObject = creatureController.gameObject;
        healthBar.FloatingController.worldOffset = new Vector3(0f, creatureController.heightOffset + c_BAR_HEIGHT, 0f);
        GameObject slider = new GameObject("Slider");
        slider.transform.parent = go.transform;
        healthBar.Slider = slider.AddComponent<UISlider>();
        return healthBar;
    }
}
