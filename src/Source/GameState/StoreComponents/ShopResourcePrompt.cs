/*
 * Show fills the three labels, stores the button callback and pushes the close handler onto the
 * back-key stack. Both the button path and the close path remove this prompt's back-key entries
 * before hiding it, and the button path runs the callback first.
 */
using UnityEngine;
using System;

public class ShopResourcePrompt : MonoBehaviour
{
  public UILabel Heading;
  public UILabel Prompt;
  public UILabel ButtonText;
  public Action ButtonClicked;

  public void Show(string heading, string prompt, string buttonText, Action onButtonClicked)
  {
    gameObject.SetActive(true);

    Heading.text = heading;
    Prompt.text = prompt;
    ButtonText.text = buttonText;
    ButtonClicked = onButtonClicked;

    BackKeyController.PushNavigationCallback(OnCloseClick);
  }

  private void OnButtonClick()
  {
    BackKeyController.RemoveAllLastWithTarget(this);
    if (ButtonClicked != null)
      ButtonClicked();

    Close();
  }

  private void OnCloseClick()
  {
    BackKeyController.RemoveAllLastWithTarget(this);
    Close();
  }

  private void Close()
  {
    gameObject.SetActive(false);
  }
}
