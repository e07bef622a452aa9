using UnityEngine;

public class InstallationDialogsController : MonoSingleton<InstallationDialogsController>
{
    public static bool ShowInstallationDialogs
    {
        get { return PlayerPrefs.HasKey("finished_tutorial_at"); }
    }

    private void Awake()
    {
        // This needs to still use "if" even though SingletonAwake is being
        // used. Singletons aren't initialized until they're referenced,
        // so it doesn't help here.
        if (this != Instance)
        {
            gameObject.SetActive(false);
            return;
        }

        DontDestroyOnLoad(gameObject);

        ClientNet.OnPlayerReceived += OnPlayerReceived;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            ClientNet.OnPlayerReceived -= OnPlayerReceived;
        }
    }

    private void OnPlayerReceived(PlayerData player)
    {
        if (!PlayerPrefs.HasKey("finished_tutorial_at") &&
            player.saved_tutorial_sequence == TutorialSequenceID.TUTORIAL_COMPLETE)
        {
            PlayerPrefs.SetString("finished_tutorial_at", System.DateTime.Now.ToString());
            PlayerPrefs.Save();
        }
    }
}
