/*
 * Show fills the labels, moves the dialog to the attached widget's position when one is set, and
 * then activates it.
 */
using UnityEngine;

// The resource help pop-up: title, drip rate and storage lines and a description, anchored by an arrow to the meter it explains.
public class HelpDialog : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel DripRateLabel;
    public UILabel DripRateValue;
    public UILabel MaxStorageLabel;
    public UILabel MaxStorageValue;
    public UILabel DescriptionLabel;
    public UIAnchor ArrowFillAnchor;

    public UIWidget AttachedObject { get; set; }

    public void Show(string title, string dripRateLabel, string dripRate, string maxStorageLabel, string maxStorage, string description)
    {
        TitleLabel.text = title;
        SetLine(DripRateLabel, DripRateValue, dripRateLabel, dripRate);
        SetLine(MaxStorageLabel, MaxStorageValue, maxStorageLabel, maxStorage);
        DescriptionLabel.text = description;
        if (AttachedObject != null)
        {
            // Without an attached widget the dialog stays wherever it last was.
            transform.position = AttachedObject.transform.position;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// A line whose value is null or empty is hidden together with its label; both texts are still
    /// assigned.
    /// </summary>
    private static void SetLine(UILabel label, UILabel value, string labelText, string valueText)
    {
        bool show = !string.IsNullOrEmpty(valueText);
        label.gameObject.SetActive(show);
        value.gameObject.SetActive(show);
        label.text = labelText;
        value.text = valueText;
    }
}
