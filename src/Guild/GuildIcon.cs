using UnityEngine;

// A guild's emblem: the icon and its banner for a guild icon id.
public class GuildIcon : MonoBehaviour
{
    public UISprite Icon;
    public UISprite Banner;

    public void Set(uint id)
    {
        DkUtil.SetupGuildIcon(id, Icon, Banner);
    }
}
