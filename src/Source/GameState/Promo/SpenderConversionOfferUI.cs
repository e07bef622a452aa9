/*
 * Shows or hides an offer banner to follow the spender conversion offer controller, and fills its
 * label with the text for the current offer type. Subscribing in Awake rather than OnEnable keeps
 * the handler listening while the object is inactive, so it can switch itself back on.
 */
using UnityEngine;

public class SpenderConversionOfferUI : MonoBehaviour
{
  public UILabel BannerLabel;

  void Awake()
  {
    SpenderConversionOfferController.OnChangeEnabled += TryEnable;
  }

  private void OnEnable()
  {
    TryEnable();
  }

  private void OnDestroy()
  {
    SpenderConversionOfferController.OnChangeEnabled -= TryEnable;
  }

  private void TryEnable()
  {
    gameObject.SetActive(SpenderConversionOfferController.EnableOfferUI);

    if (BannerLabel != null)
    {
      if (SpenderConversionOfferController.OfferType == SpenderConversionOfferController.ConversionOfferType.FIRST_SPEND)
      {
        BannerLabel.text = StringTables.Store["STORE_IMP_BUNDLE_02"];
      }
      else
      {
        BannerLabel.text = StringTables.Store["STORE_IMP_PACKAGE_OFFERED", SpenderConversionOfferController.PackageOfferGems];
      }
    }
  }
}
