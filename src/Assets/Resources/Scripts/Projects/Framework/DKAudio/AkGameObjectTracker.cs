using UnityEngine;

// Keeps a moving object's sound position up to date: it joins AudioController's tracker queue while enabled,
// and AudioController sends the moves of a few trackers each frame.
public class AkGameObjectTracker : MonoBehaviour {
    private Vector3 m_sentPosition;

    private void OnEnable() {
        AudioController.TrackerQueue.Add(this);
        UpdateObjectPosition();
    }

    private void OnDisable() {
        AudioController.TrackerQueue.Remove(this);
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
