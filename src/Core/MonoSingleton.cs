using UnityEngine;

// One instance per type: Instance finds an object already in the scene before it makes one, and calls SingletonAwake once when it is first resolved.
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T s_instance;
    private static bool s_resolving;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                if (s_resolving)
                {
                    return Object.FindObjectOfType(typeof(T)) as T;
                }
                s_resolving = true;
                try
                {
                    T found = Object.FindObjectOfType(typeof(T)) as T;
                    if (found == null)
                    {
                        found = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                    s_instance = found;
                }
                finally
                {
                    s_resolving = false;
                }
                s_instance.SingletonAwake();
            }
            return s_instance;
        }
    }

    protected virtual void SingletonAwake()
    {
    }
}
