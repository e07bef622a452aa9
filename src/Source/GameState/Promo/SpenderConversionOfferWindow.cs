/*
 * Runs the spender conversion offer dialog in two states, a new offer and a celebration once the
 * imp is claimed, and mirrors the state onto the promo imp. On enable it fills its labels and
 * pushes DoContinue onto the back-key stack. Closing records or clears the offer on the player,
 * updates notifications and the banner controller, hides the window and opens a shop.
 */
using dkprotocol;
using System;
using UnityEngine;

public class SpenderConversionOfferWindow : MonoBehaviour
{
  public UILabel Title;
  public UILabel TopLine;
  public UILabel BottomLine;
  public UILabel Continue;
  public GameObject ContinueButton;
  public PromoImp Imp;

  public event Action OnImpClaimed;

  public enum WindowState
  {
    NEW_OFFER = 0,
    CELEBRATION
  }
  private WindowState m_state;
  public WindowState State
  {
    get
    {
      return m_state;
    }
    // Mirrors onto the imp only when it has a controller. Labels are refreshed only in OnEnable,
    // so set State before activating the window.
    set
    {
      m_state = value;

      if (Imp.ImpController != null)
      {
        if (m_state == WindowState.NEW_OFFER)
        {
          Imp.ImpController.State = PromoImpController.PromoState.NEW_OFFER;
        }
        else
        {
          Imp.ImpController.State = PromoImpController.PromoState.CELEBRATION;
        }
      }
    }
  }

  private void OnEnable()
  {
    SetStrings();
    BackKeyController.PushNavigationCallback(DoContinue);
    if (ContinueButton != null)
    {
      UICamera.AddUIExceptionObject(ContinueButton);
    }
  }

  private void OnContinueClick()
  {
    // Goes through the back-key stack, where OnEnable pushed DoContinue, instead of calling
    // DoContinue directly.
    BackKeyController.GoBack();
  }

  private void DoContinue()
  {
    if (ContinueButton != null)
    {
      UICamera.RemoveUIExceptionObject(ContinueButton);
    }

    if (State == WindowState.NEW_OFFER)
    {
      // Only the first acknowledgement starts the timer. The duration is converted from hours to
      // milliseconds as a long, e.g. 24 h gives 86,400,000 ms.
      if (!GameManager.CurrentPlayer.acknowledged_spender_conversion_offer)
      {
        GameManager.CurrentPlayer.acknowledged_spender_conversion_offer = true;
        GameManager.CurrentPlayer.spender_conversion_offer_start_time = SyncClock.Current;
        GameManager.CurrentPlayer.spender_conversion_offer_duration_ms = (long)GameManager.CoreData.spender_conversion_offer_duration_h * 3600000L;
      }
      NotificationController.ScheduleSpenderConversionOfferNotifications();

      // Sent on every continue in this state, not only the first.
      ClientNet.SendMessageToUEP<dkprotocol.DisplayedSpenderConversionOffer>(MessageType.MsgType_DisplayedSpenderConversionOffer, new dkprotocol.DisplayedSpenderConversionOffer(), ClientNet.Compression.None);
    }
    else
    {
      // Claiming resets the start time to -1 and cancels the offer reminders.
      GameManager.CurrentPlayer.spender_conversion_offer_start_time = -1;
      NotificationController.CancelSpenderConversionOfferNotifications();
      if (OnImpClaimed != null)
      {
        OnImpClaimed();
      }
    }

    SpenderConversionOfferController.TryEnableOfferUI();
    gameObject.SetActive(false);

    // State is still unchanged after hiding, so it decides which shop opens.
    if (State == WindowState.NEW_OFFER)
    {
      BuildUIController.OpenGemShopClicked();
    }
    else
    {
      // Prompt the pessimistic spenders to spend their gems on magic imps!
      BackKeyController.PushNavigationCallback(BuildUIController.OpenGemShopClicked);
      BuildUIController.OpenImpShopClicked();
    }
  }

  private void SetStrings()
  {
    if (State == WindowState.NEW_OFFER)
    {
      Title.text = StringTables.Ui["NEW_USER_CONVERSION_BUNDLE_TITLE"];
      TopLine.text = StringTables.Ui["NEW_USER_CONVERSION_BUNDLE_BODY_01", FormatTime()];
      BottomLine.text = StringTables.Ui["NEW_USER_CONVERSION_BUNDLE_BODY_02"];
      Continue.text = StringTables.Ui["DIALOG_CONTINUE"];
    }
    else
    {
      Title.text = StringTables.Ui["NEW_USER_BUNDLE_AWARD_TITLE"];
      TopLine.text = StringTables.Ui["NEW_USER_BUNDLE_AWARD_BODY_01"];
      BottomLine.text = StringTables.Ui["NEW_USER_BUNDLE_AWARD_BODY_02"];
      Continue.text = StringTables.Ui["DIALOG_YES"];
    }
  }

  private string FormatTime()
  {
    // Formats the full configured duration, not the time left. The string is built from seconds
    // up, with each unit prepended. Zero units are skipped, and hours are not folded into days.
    // For example, 1.5 h gives 5400 s: 0 seconds, 30 minutes, then 1 hour.
    int remainingSeconds = (int)(GameManager.CoreData.spender_conversion_offer_duration_h * 3600);
    string resultString = string.Empty;

    // Calculate seconds
    int s = remainingSeconds % 60;
    if (s > 0)
    {
      remainingSeconds = remainingSeconds - s;
      resultString = StringTables.Ui["TIMER_FORMAT_SECONDS", s] + " " + resultString;
    }

    // Calculate minutes
    int m = remainingSeconds / 60 % 60;
    if (m > 0)
    {
      remainingSeconds = remainingSeconds - m * 60;
      resultString = StringTables.Ui["TIMER_FORMAT_MINUTES", m] + " " + resultString;
    }

    // Calculate hours
    int h = remainingSeconds / 3600;
    if (h > 0)
    {
      remainingSeconds = remainingSeconds - h * 3600;
      resultString = StringTables.Ui["TIMER_FORMAT_HOURS", h] + " " + resultString;
    }

    return DkUtil.EncodeTextWithColor(resultString, "15b200");
  }
}
