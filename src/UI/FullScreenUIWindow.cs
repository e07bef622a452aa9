using UnityEngine;

// Base of the full screen windows: the Unity messages are routed to Do* hooks the windows override.
public abstract class FullScreenUIWindow : MonoBehaviour
{
    private void Awake()
    {
        DoAwake();
    }

    private void Start()
    {
        DoStart();
    }

    private void OnEnable()
    {
        DoEnable();
    }

    private void OnDisable()
    {
        DoDisable();
    }

    private void OnDestroy()
    {
        DoDestroy();
    }

    protected virtual void DoAwake() {}
    protected virtual void DoStart() {}
    protected virtual void DoEnable() {}
    protected virtual void DoDisable() {}
    protected virtual void DoDestroy() {}
}
