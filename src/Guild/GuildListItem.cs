using System;
using UnityEngine;

// A row of the guild screens' lists (roster, search results, chat, perks, achievements, notifications, tournament results).
public class GuildListItem : MonoBehaviour
{
    public UILabel Title;
    public UILabel Detail;
    public UILabel Value;
    public UISprite Icon;
    public int Index;
    public Action<GuildListItem> Clicked;

    public void Set(string title, string detail, string value)
    {
        Title.text = title;
        Detail.text = detail;
        Value.text = value;
    }

    private void OnClick()
    {
        if (Clicked != null)
        {
            Clicked(this);
        }
    }
}
