/*
 * Lets the player pick how many dreadstones to trade for gems one for one and sends the trade to
 * the server. A click on the increase or decrease button moves the amount by one and starts a hold
 * timer. While a timer runs, Update adds a step each frame that grows with how long the button has
 * been held, then clamps the amount and refreshes the labels. Releasing a button sets its timer
 * back to zero, which stops the steps.
 */
using UnityEngine;

public class ConvertDreadstoneWindow : MonoBehaviour 
{
    public UIButton ConvertButton;
    public UILabel DreadstoneLabel;
    public UILabel GemLabel;
    public UIButton IncreaseButton;
    public UIButton DecreaseButton;

    /// <summary>
    /// Fractional amount, so slow holds build up over several frames; it is cut to a whole number
    /// wherever it is shown or sent.
    /// </summary>
    private float dreadstoneDelta = 0;
    /// <summary>
    /// A value above zero means the button is held; it counts seconds since the press.
    /// </summary>
    private float increaseTimer = 0;
    private float decreaseTimer = 0;

    private void OnEnable()
    {
        dreadstoneDelta = 0;
        UpdateDisplay();
    }

    private void ValidateDeltas()
    {
        // Keeps the amount between zero and the player's dreadstone count.
        if (dreadstoneDelta < 0)
        {
            dreadstoneDelta = 0;
        }
        else if (dreadstoneDelta > GameManager.CurrentPlayer.Dreadstones)
        {
            dreadstoneDelta =  (int)GameManager.CurrentPlayer.Dreadstones;
        }
    }

    private void UpdateDisplay()
    {
        // With 12 dreadstones and an amount of 3.7, the labels read 9 and +3.
        DreadstoneLabel.text = (GameManager.CurrentPlayer.Dreadstones - (uint)dreadstoneDelta).ToString();
        GemLabel.text = string.Format("+{0}", (uint)dreadstoneDelta);

        if (dreadstoneDelta == 0 && ConvertButton.isEnabled)
        {
            ConvertButton.isEnabled = false;
        }
        else if (dreadstoneDelta != 0 && !ConvertButton.isEnabled)
        {
            ConvertButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Per-frame step by hold time: below 0.33 s nothing beyond the click step, then 0.2, 0.5, 1.5,
    /// 3 and 6. Holding for 1.5 s adds 0.5 each frame.
    /// </summary>
    private void UpdateDelta(float timer, int modifier)
    {
        float multiplier = 0;

        if (timer < 0.33f)
        {
            
        }
        else if (timer < 1.0f)
        {
            multiplier = 0.2f;
        }
        else if (timer < 2.0f)
        {
            multiplier = 0.5f;
        }
        else if (timer < 4.0f)
        {
            multiplier = 1.5f;
        }
        else if (timer < 6.5f)
        {
            multiplier = 3.0f;
        }
        else
        {
            multiplier = 6.0f;
        }

        dreadstoneDelta += (multiplier * modifier);
    }

    public void OnConvertClicked()
    {
        var msg = new dkprotocol.DreadstoneToGemsConversion();
        msg.num_dreadstone = (uint)dreadstoneDelta;
        ClientNet.SendMessageToUEP<dkprotocol.DreadstoneToGemsConversion>(dkprotocol.MessageType.MsgType_DreadstoneToGemsConversion, msg, ClientNet.Compression.None);

        // The player's totals are updated locally right after the message is sent, with gems added
        // equal to the dreadstones taken.
        GameManager.CurrentPlayer.DeductResource(ResourceMeter.Resource.Dreadstones, (uint)dreadstoneDelta, "Dreadstone_Conversion");
        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems, (uint)dreadstoneDelta, "Dreadstone_Conversion");
        TelemetryManager.LogDreadstoneConversion((uint)dreadstoneDelta);
        CenterScreenMessage.QueueCenterMessage(StringTables.Ui["DREADSTONE_CONVERSION_CENTERSCREEN", (uint)dreadstoneDelta], false);
        OnCloseClicked();
    }

    public void OnCloseClicked()
    {
        MenuUIController.HideDreadstoneConversionWindow();
    }

    public void OnIncreaseClicked()
    {
        // Starting at a small positive value, not zero, marks the button as held for Update.
        increaseTimer = 0.01f;
        dreadstoneDelta += 1;
    }

    public void OnDecreaseClicked()
    {
        decreaseTimer = 0.01f;
        dreadstoneDelta -= 1;
    }

    public void OnIncreaseReleased()
    {
        increaseTimer = 0f;
    }

    public void OnDecreaseReleased()
    {
        decreaseTimer = 0f;
    }

    void Update ()
    {
        if (increaseTimer > 0)
        {
            increaseTimer += Time.deltaTime;
            UpdateDelta(increaseTimer, 1);
        }

        if (decreaseTimer > 0)
        {
            decreaseTimer += Time.deltaTime;
            UpdateDelta(decreaseTimer, -1);
        }

        ValidateDeltas();
        UpdateDisplay();
    }

}
