/*
 * Keeps a single scene-persistent object whose destruction shuts down the client network;
 * CreateIfNeeded builds it on demand.
 */
using UnityEngine;

public class NetworkCleanup : MonoBehaviour
{
    private static NetworkCleanup s_instance = null;

    private void Awake()
    {
        if (s_instance != null)
        {
            gameObject.SetActive(false);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        // Disabled duplicates are also destroyed; this check keeps them from shutting down the
        // network.
        if (s_instance != this)
        {
            return;
        }

        ClientNet.Shutdown();
    }

    public static void CreateIfNeeded()
    {
        if (s_instance == null)
        {
            GameObject go = new GameObject("Network Cleanup");
            go.AddComponent<NetworkCleanup>();
        }
    }
}
