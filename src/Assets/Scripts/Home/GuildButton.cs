using UnityEngine;

public class GuildButton : MonoBehaviour
{
    public GuildIcon Icon;

    /// <summary>
    /// Opening the guild view is delegated to BuildUIController's static handler.
    /// </summary>
    private void OnClick()
    {
        BuildUIController.OpenGuildClicked();
    }

    /// <summary>
    /// Icon must be assigned beforehand, or this call throws.
    /// </summary>
    public void SetIcon(uint id)
    {
        Icon.Set(id);
    }
}
