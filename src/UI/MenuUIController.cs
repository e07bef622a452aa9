using UnityEngine;

// Opens and closes the menu bar's windows (settings, game settings, achievements, dreadstone conversion, replays).
// Each open window puts its close on the back-key stack, so back or its close button hides it.
public class MenuUIController : MonoSingleton<MenuUIController>
{
    public GameObject SettingsMenu;
    public GameObject GameSettingsMenu;
    public GameObject AchievementsWindow;
    public GameObject DreadstoneConversionWindow;
    public GameObject ReplayWindow;

    public static void ShowSettingsMenu()
    {
        Instance.Show(Instance.SettingsMenu);
    }

    public static void ShowGameSettingsMenu()
    {
        Instance.Show(Instance.GameSettingsMenu);
    }

    public static void ShowAchievementsWindow()
    {
        Instance.Show(Instance.AchievementsWindow);
    }

    public static void ShowDreadstoneConversionWindow()
    {
        Instance.Show(Instance.DreadstoneConversionWindow);
    }

    public static void HideDreadstoneConversionWindow()
    {
        Instance.Hide(Instance.DreadstoneConversionWindow);
    }

    public static void ShowReplayWindow()
    {
        Instance.Show(Instance.ReplayWindow);
    }

    public static bool IsReplayWindowShowing()
    {
        return Instance.ReplayWindow.activeInHierarchy;
    }

    private void Show(GameObject window)
    {
        if (window.activeSelf)
            return;
        window.SetActive(true);
        BackKeyController.PushNavigationCallback(() => window.SetActive(false));
    }

    private void Hide(GameObject window)
    {
        if (window.activeSelf)
        {
            BackKeyController.GoBack();
        }
    }
}
