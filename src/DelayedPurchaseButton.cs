/*
 * A gem purchase button that, for costly purchases, waits through a countdown during which a
 * second click cancels. A click checks the player's gems first. Cheap purchases, or any purchase
 * when gem notifications are off, execute at once. Otherwise the timer starts from the configured
 * rush time, and Update counts it down into the slider before executing. The timer value also
 * encodes the state: above zero means counting, and Refresh swaps the cost for a cancel label to
 * match.
 */
using System;
using UnityEngine;

/// <summary>
/// Removes the re-purchase functionality. 
/// Most users don't really intend to press it twice and it's not advertised at all.
/// They're just accidentally pressing it twice.
/// </summary>
public class DelayedPurchaseButton : MonoBehaviour
{
    public event Action OnExecutePurchaseDelegate;
    public event Action OnClickedCancelDelegate;
    public event Action OnStartDelayPurchaseDelegate;
    /// <summary>
    /// When assigned, it can veto a click that has enough gems; unassigned means proceed.
    /// </summary>
    public event Func<bool> OnShouldStartTimerDelegate;

    public BuildingController building { get; set; }

    public UIResourceDisplay Cost;
    public UISlider PurchaseCountdown;
    public UILabel CancelLabel;

    public UISprite ButtonBackground;
    public Color NormalButtonColor;
    public Color CancelButtonColor;

    /// <summary>
    /// Above zero while counting down. Cancelling sets it to -1 and ResetTimer sets it to 0, and
    /// both read as idle.
    /// </summary>
    private float m_purchaseCountdownTimer;

    void Start()
    {
        CancelLabel.text = StringTables.Ui[ "CANCEL_BUTTON" ];
    }

    void OnDisable()
    {
        // Hiding the button cancels a running countdown, so a hidden button drops it instead of
        // resuming it later.
        TryCancel();
    }

    void Update()
    {
        if ( m_purchaseCountdownTimer > 0.0f )
        {
            // The slider is set before the decrement and shows remaining time over total: with a 3
            // s rush time and 1.5 s left it reads 0.5.
            PurchaseCountdown.sliderValue = m_purchaseCountdownTimer / GameManager.CoreData.rush_timer_s;
            m_purchaseCountdownTimer -= Time.deltaTime;
            if ( m_purchaseCountdownTimer <= 0.0f )
            {
                ExecutePurchase();
            }
        }
    }

    public void TryCancel()
    {
        if ( m_purchaseCountdownTimer > 0.0f )
        {
            m_purchaseCountdownTimer = -1.0f;
            Refresh();
        }
    }

    public void SetCost( int amount )
    {
        Cost.SetResource( ResourceMeter.Resource.Gems, amount, 0 );
    }

    public void ResetTimer()
    {
        m_purchaseCountdownTimer = 0.0f;
    }

    public void ShowButton()
    {
        gameObject.SetActive( true );
        DisplayNormalState();
    }

    public void HideButton()
    {
        gameObject.SetActive( false );
    }

    private void OnButtonClicked()
    {
        // Cost is read back from the display, so SetCost must have been called first.
        uint uCost = ( uint )Cost.GetResource( ResourceMeter.Resource.Gems );
        if ( GameManager.CurrentPlayer.gems < uCost )
        {
            DialogWindow.ShowGemsPrompt();
        }
        else if ( OnShouldStartTimerDelegate == null || OnShouldStartTimerDelegate() )
        {
            // The countdown applies only at or above the minimum-gem threshold with notifications
            // on.
            if ( ( Cost.GetResource( ResourceMeter.Resource.Gems ) < GameManager.CoreData.rush_timer_min_gems ) || !GameSettingsWindow.GemNotifications )
            {
                ExecutePurchase();
            }
            else if ( m_purchaseCountdownTimer > 0.0f )
            {
                // Clicking during a countdown cancels it. Unlike TryCancel, this path also plays
                // the cancel sound and notifies listeners.
                m_purchaseCountdownTimer = -1.0f;
                Refresh();

                OnClickedCancel();
            }
            else
            {
                m_purchaseCountdownTimer = GameManager.CoreData.rush_timer_s;
                PurchaseCountdown.sliderValue = 1.0f;

                AudioController.PostEvent( AudioController.Ui.SpendGems, 0.0f /* seek */ );

                Refresh();

                OnStartDelayPurchase();
            }
        }
    }

    private void OnClickedCancel()
    {
        if ( OnClickedCancelDelegate != null )
        {
            // The cancel sound plays only when a listener is attached.
            AudioController.PostEvent( AudioController.Ui.CancelBuild, 0.0f /* seek */ );
            OnClickedCancelDelegate();
        }
    }

    private void OnStartDelayPurchase()
    {
        if ( OnStartDelayPurchaseDelegate != null )
        {
            OnStartDelayPurchaseDelegate();
        }
    }

    private void ExecutePurchase()
    {
        // The button hides itself before purchase listeners run.
        gameObject.SetActive( false );
        if ( OnExecutePurchaseDelegate != null )
        {
            OnExecutePurchaseDelegate();
        }
    }

    private void DisplayNormalState()
    {
        Cost.gameObject.SetActive( true );
        CancelLabel.gameObject.SetActive( false );
        PurchaseCountdown.gameObject.SetActive( false );

        ButtonBackground.color = NormalButtonColor;
    }

    private void Refresh()
    {
        // The countdown state swaps the cost for the cancel label and slider and recolours the
        // background.
        if ( m_purchaseCountdownTimer > 0.0f )
        {
            Cost.gameObject.SetActive( false );
            CancelLabel.gameObject.SetActive( true );
            PurchaseCountdown.gameObject.SetActive( true );

            ButtonBackground.color = CancelButtonColor;
        }
        else
        {
            DisplayNormalState();
        }
    }
}
