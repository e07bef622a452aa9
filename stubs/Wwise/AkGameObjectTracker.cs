// Stand-in for the Wwise position-tracking component (AkGameObjectTracker), for the console port: sends its object's moves to the sound engine.
using UnityEngine;

public class AkGameObjectTracker : MonoBehaviour {
    private Vector3 m_sentPosition;

    private void OnEnable() {
        UpdateObjectPosition();
    }

    private void OnDestroy() {
        AkSoundEngine.UnregisterGameObj(gameObject);
    }

    public bool HasMovedInLastFrame() {
        return transform.position != m_sentPosition;
    }

    public void UpdateObjectPosition() {
        m_sentPosition = transform.position;
        AkSoundEngine.SetObjectPosition(gameObject, m_sentPosition);
    }
}
