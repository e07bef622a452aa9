/*
 * Finds its creature lazily through the floating controller's attached object. Each frame it sets
 * the slider to hit points over maximum, and it destroys itself on death or when detached.
 */
using UnityEngine;

// A creature's floating health bar: its slider shows the creature's hit points; it goes when the creature dies.
public class HealthBarController : MonoBehaviour
{
    public FloatingUIController FloatingController;
    public UISlider Slider;

    private Creature m_creature;

    private void Update()
    {
        if (m_creature == null && FloatingController.AttachedObject != null)
        {
            CreatureController controller = FloatingController.AttachedObject.GetComponent<CreatureController>();
            m_creature = controller != null ? controller.Creature : null;
        }
        if (m_creature == null)
            return;
        if (m_creature.Dead)
        {
            Destroy(gameObject);
            return;
        }
        // Max with 1 avoids dividing by zero; for example, 30 of 120 hit points gives 0.25.
        Slider.sliderValue = (float)m_creature.HitPoints / Mathf.Max(1, m_creature.MaxHitPoints);
    }

    /// <summary>
    /// Destroys the bar whatever detach behaviour is passed in.
    /// </summary>
    private void FloatingUI_OnDetachedFromObject(FloatingUIController.WhenDetatching vfx)
    {
        Destroy(gameObject);
    }
}
