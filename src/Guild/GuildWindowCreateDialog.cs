/*
 * Checks the entered guild name and the player's gems, then sends a create request and waits for
 * the server's answer. The listener is attached in Awake and removed in OnDestroy so it stays
 * attached while the dialog is hidden, and m_waitingForResponse both blocks repeat sends and makes
 * the dialog ignore create responses it did not ask for. A successful response closes the dialog
 * and raises OnCreateDialogClosed; a failed one shows an error and allows another try.
 */
using System;
using dkprotocol;
using UnityEngine;

// Creates a guild: a name within the manifest's length limits, open or invitation only, for the creation gem cost.
public class GuildWindowCreateDialog : MonoBehaviour
{
    public UIInput NameInput;
    public UICheckbox InviteOnlyCheckbox;
    public UIResourceDisplay CostDisplay;
    public UILabel ErrorLabel;

    public event Action OnCreateDialogClosed;

    private bool m_waitingForResponse;

    private void Awake()
    {
        GuildController.GuildCreated += GuildController_GuildCreated;
    }

    private void OnDestroy()
    {
        GuildController.GuildCreated -= GuildController_GuildCreated;
    }

    private void OnEnable()
    {
        NameInput.text = string.Empty;
        ErrorLabel.gameObject.SetActive(false);
        CostDisplay.SetResource(ResourceMeter.Resource.Gems, (int)GameManager.CoreData.guild_creation_gem_cost);
        // Registers CloseDialog with the back-key stack each time the dialog opens; OnDisable
        // removes this dialog's entries again.
        BackKeyController.PushNavigationCallback(CloseDialog);
    }

    private void OnDisable()
    {
        BackKeyController.RemoveAllLastWithTarget(this);
    }

    private void OnCreateClicked()
    {
        if (m_waitingForResponse)
        {
            return;
        }

        string guildName = NameInput.text.Trim();
        CoreData coreData = GameManager.CoreData;
        // The check uses the trimmed name and is inclusive at both ends; with limits 3 and 20,
        // "ab" is rejected and "abc" is accepted.
        if (guildName.Length < coreData.guild_name_min_length || guildName.Length > coreData.guild_name_max_length)
        {
            ShowError(StringTables.Guild["CREATE_NAME_LENGTH", coreData.guild_name_min_length, coreData.guild_name_max_length]);
            return;
        }
        // When this call returns true the request is not sent and the dialog stays open.
        if (DkUtil.NotifyPurchaseMoreGems(coreData.guild_creation_gem_cost))
        {
            return;
        }

        m_waitingForResponse = true;
        ErrorLabel.gameObject.SetActive(false);
        GuildController.SendCreateGuildRequest(guildName, 0,
            InviteOnlyCheckbox.isChecked ? GuildRecord.GuildRecruitingStatus.InvitationOnly : default(GuildRecord.GuildRecruitingStatus));
    }

    private void OnCancelClicked()
    {
        BackKeyController.GoBack();
    }

    private void CloseDialog()
    {
        gameObject.SetActive(false);
        if (OnCreateDialogClosed != null)
        {
            OnCreateDialogClosed();
        }
    }

    private void GuildController_GuildCreated(CreateGuildResponse msg)
    {
        if (!m_waitingForResponse)
        {
            return;
        }
        m_waitingForResponse = false;

        if (msg.status == CreateGuildResponse.ResponseStatus.OK)
        {
            CloseDialog();
        }
        else
        {
            ShowError(StringTables.Guild["CREATE_FAILED"]);
        }
    }

    private void ShowError(string text)
    {
        ErrorLabel.text = text;
        ErrorLabel.gameObject.SetActive(true);
    }
}
