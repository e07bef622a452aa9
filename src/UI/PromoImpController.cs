using UnityEngine;

// Poses the promo imp: offering on a new offer, celebrating once the imp is claimed.
public class PromoImpController : MonoBehaviour
{
  public enum PromoState
  {
    NEW_OFFER,
    CELEBRATION
  }

  public GameObject OfferPose;
  public GameObject CelebrationPose;

  private PromoState m_state;

  public PromoState State
  {
    get { return m_state; }
    set
    {
      m_state = value;
      OfferPose.SetActive(m_state == PromoState.NEW_OFFER);
      CelebrationPose.SetActive(m_state == PromoState.CELEBRATION);
    }
  }
}
