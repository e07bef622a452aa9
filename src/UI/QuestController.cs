using UnityEngine;

// The quest controller; its telemetry states name the quest checkpoints TelemetryManager logs.
public class QuestController : MonoBehaviour
{
    public enum TelemetryQuestState
    {
        STARTED,
        COMPLETED,
        CLAIMED
    }
}
