/*
 * Posts drop-down sounds through AudioController. The isExpanded flag chooses between the expand
 * and collapse sounds, and other code must set it because this class never changes it.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Mythic/Drop Down Audio Event")]
public class UIDropDownAudioEvent : MonoBehaviour
{
    [AudioEvent]
    public string ExpandEvent;

    [AudioEvent]
    public string CollapseEvent;

    [AudioEvent]
    public string SelectClickedEvent;

    [HideInInspector]
    public bool isExpanded = false;

    void OnDropDownClick()
    {
        if (enabled)
        {
            // A true flag plays ExpandEvent and a false flag plays CollapseEvent. If the chosen
            // name is empty, nothing plays.
            if (isExpanded)
            {
                if (!string.IsNullOrEmpty(ExpandEvent))
                {
                    AudioController.PostEvent(ExpandEvent);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(CollapseEvent))
                {
                    AudioController.PostEvent(CollapseEvent);
                }
            }
        }
    }

    public void OnSelectClicked()
    {
        if (enabled)
        {
            // A selection with no event of its own reuses the collapse sound.
            string clickedEvent = !string.IsNullOrEmpty(SelectClickedEvent) ? SelectClickedEvent : CollapseEvent;
            AudioController.PostEvent(clickedEvent);
        }
    }
}
