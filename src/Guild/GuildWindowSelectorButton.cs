using UnityEngine;

// A selector button of the guild window: the view it opens, its border colour, its badge and whether it is disabled.
public class GuildWindowSelectorButton : MonoBehaviour
{
    public GuildWindow.SelectorButtonType ButtonType;
    public UISprite Border;
    public GameObject Badge;
    public bool disabled;

    public Color BorderColor
    {
        get { return Border.color; }
        set { Border.color = value; }
    }

    public void ShowBadge()
    {
        Badge.SetActive(true);
    }

    public void HideBadge()
    {
        Badge.SetActive(false);
    }
}
