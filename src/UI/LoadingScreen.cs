using UnityEngine;

// The loading screen: a global state (what is loading, or Null) shown by the screen object while not Null.
public class LoadingScreen : MonoBehaviour
{
    public enum State
    {
        Null,
        LoadingBuild,
        LoadingRaid
    }

    public GameObject Root;

    private static State s_state = State.Null;
    private static LoadingScreen s_instance;

    public static State GetState()
    {
        return s_state;
    }

    // Loading a raid (or its replay) builds the raid's scene, which is then shown.
    public static void SetState(State state)
    {
        s_state = state;
        if (state == State.LoadingRaid)
        {
            RaidScene.Build();
            s_state = State.Null;
        }
        if (s_instance != null)
        {
            s_instance.Refresh();
        }
    }

    private void Awake()
    {
        s_instance = this;
        Refresh();
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    private void Refresh()
    {
        Root.SetActive(s_state != State.Null);
    }
}
