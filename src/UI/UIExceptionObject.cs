using UnityEngine;

// Marks a widget that stays touchable while a tutorial blocks the rest of the UI, for the listed tutorial sequences.
public class UIExceptionObject : MonoBehaviour
{
  public TutorialSequenceID[] tutorialSequences;
  public UIWidget anchorWidget;

  private void OnEnable()
  {
    UICamera.AddUIExceptionObject(gameObject);
  }

  private void OnDisable()
  {
    UICamera.RemoveUIExceptionObject(gameObject);
  }
}
