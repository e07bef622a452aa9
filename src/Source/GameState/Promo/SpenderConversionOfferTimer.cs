/*
 * While a player exists and the offer UI is enabled, sets the attached label every frame to one
 * fixed localized title.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class SpenderConversionOfferTimer : MonoBehaviour
{
  public bool UseWords = false;
  private UILabel m_label;

  private void Awake()
  {
    m_label = GetComponent<UILabel>();
  }

  private void Update()
  {
    if (GameManager.CurrentPlayer == null || !SpenderConversionOfferController.EnableOfferUI)
      return;

    UpdateLabel();
  }

  private void UpdateLabel()
  {
    m_label.text = StringTables.Ui["NEW_USER_CONVERSION_BUNDLE_TITLE"];
  }
}
