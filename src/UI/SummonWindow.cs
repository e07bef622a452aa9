using UnityEngine;

// The creature summon window; isBeingHeld is true while one of its creature buttons is held down to summon.
public class SummonWindow : MonoBehaviour
{
    public static bool isBeingHeld;
}
