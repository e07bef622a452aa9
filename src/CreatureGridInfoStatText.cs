/*
 * Sets a key label and a value label for one stat row, and shows or hides its background sprite on
 * request.
 */
using UnityEngine;

public class CreatureGridInfoStatText : MonoBehaviour {
    public UILabel Key;
    public UILabel Value;
    public UISprite Background;

    public void SetText(string key, string value){
        Key.text = key;
        Value.text = value;
    }

    public void ShowBackground(bool showing) {
        Background.gameObject.SetActive( showing );
    }
}
