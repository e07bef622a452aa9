// Stand-in for Wwise's game-object component (AkGameObject), for the console port: gives the sound engine the object's position.
using UnityEngine;

public class AkGameObject : MonoBehaviour {
    private void Awake() {
        AkSoundEngine.SetObjectPosition(gameObject, transform.position);
    }

    private void OnDestroy() {
        AkSoundEngine.UnregisterGameObj(gameObject);
    }
}
