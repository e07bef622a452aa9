/*
 * Collects an email address, checks it against a shared regex, and sends it with the chosen
 * mailing preference to the server, then handles the reply. The response listener is attached in
 * Start and removed only in OnDestroy, so it stays attached while the window is hidden; the
 * handler ignores replies unless the window is active. Each time the window opens, the preference
 * resets to ALL and Close is pushed as the back-key action.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using dkprotocol;
using System;

public class EmailDialogWindow : MonoBehaviour {

	public UILabel TitleLabel;
    public UILabel ErrorLabel;
    public UIInput EmailInput;

    /// <summary>
    /// Mailing preference sent with the request; the checkbox handlers below change it.
    /// </summary>
    private SubmitEmailAddressRequest.ReceiveEmailType m_emailType = SubmitEmailAddressRequest.ReceiveEmailType.ALL;

    private void Start()
    {
        TitleLabel.text = StringTables.Ui.GetValue( "EMAIL_DIALOG_TITLE", GameManager.CoreData.email_sign_up_gem_reward_amount );
        RegisterForEvents();
    }

    private void OnEnable()
    {
        BothChecked( true );
        BackKeyController.PushNavigationCallback( Close, BackKeyController.BackKeyCallbackKey.NONE );
    }

    private void OnDestroy()
    {
        UnregisterForEvents();
    }

    private void SubmitClicked() 
	{
        // Surrounding whitespace is trimmed before validating and sending.
        string cleanedEmail = EmailInput.text.Trim();

        if ( ValidateEmail( cleanedEmail ) )
        {
            var request = new SubmitEmailAddressRequest();
            request.email_address = cleanedEmail;
            request.type = m_emailType;
            request.source = SubmitEmailAddressRequest.SubmitEmailSource.MAIN_MENU;
            ClientNet.SendMessageToUEP( MessageType.MsgType_SubmitEmailAddressRequest, request, ClientNet.Compression.None );
            // The error is hidden once the request is sent; success or failure shows only when the
            // response arrives.
            ErrorLabel.gameObject.SetActive( false );
        }
        else
        {
            ErrorLabel.text = StringTables.Support[ "FORM_EMAIL_ERROR" ];
            ErrorLabel.gameObject.SetActive( true );
        }
    }

    private void DKChecked( bool isActive )
    {
        // Only the activation call changes the type, so the most recently activated option wins.
        if ( isActive )
        {
            m_emailType = SubmitEmailAddressRequest.ReceiveEmailType.DK_ONLY;
        }
    }

    private void EAChecked( bool isActive )
    {
        if ( isActive )
        {
            m_emailType = SubmitEmailAddressRequest.ReceiveEmailType.EA_ONLY;
        }
    }

    private void BothChecked( bool isActive )
    {
        if ( isActive )
        {
            m_emailType = SubmitEmailAddressRequest.ReceiveEmailType.ALL;
        }
    }

    private void OnCloseButtonClicked()
    {
        BackKeyController.GoBack( BackKeyController.BackKeyCallbackKey.NONE );
    }

    private void ClientNet_OnSubmitEmailAddressResponseReceived( SubmitEmailAddressResponse.ResponseStatus status )
    {
        // this check is here because we have recieved SubmitEmailAddressResponses to a uep too out of the blue and crashed
        // if we didn't open this window to begin with.
        if ( !gameObject.activeInHierarchy )
            return;

        if ( status == SubmitEmailAddressResponse.ResponseStatus.OK )
        {
            // On success the window is popped through the back-key stack and a gem-reward message
            // is queued.
            BackKeyController.GoBack( BackKeyController.BackKeyCallbackKey.NONE );
            CenterScreenMessage.QueueCenterMessage( StringTables.CenterScreenMessage.GetValue( "GAINED_GEMS_FROM_EMAIL_SIGN_UP", GameManager.CoreData.email_sign_up_gem_reward_amount ), false );
        }
        else
        {
            ErrorLabel.text = StringTables.Ui[ "EMAIL_DIALOG_ERROR" ];
            ErrorLabel.gameObject.SetActive( true );
        }
    }

    private void Close()
    {
        gameObject.SetActive( false );
    }

    private void RegisterForEvents()
    {
        ClientNet.OnSubmitEmailAddressResponseReceived += ClientNet_OnSubmitEmailAddressResponseReceived;
    }

    private void UnregisterForEvents()
    {
        ClientNet.OnSubmitEmailAddressResponseReceived -= ClientNet_OnSubmitEmailAddressResponseReceived;
    }

    private bool ValidateEmail(string email)
    {
        if ( string.IsNullOrEmpty( email ) == false )
        {
            // Empty or null input fails without running the regex.
            Regex regex = DKConsts.c_EMAIL_REGEX;
            return regex.IsMatch( email.Trim() );
        }

        return false;
    }
}
