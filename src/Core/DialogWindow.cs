/*
 * Shows one modal dialog at a time. The public helpers build a Request and hand it to Show, which
 * displays it at once or, for QueueModal while a dialog is up, leaves it in a static queue; any
 * other request first dismisses the dialog on screen. Display fills the labels, buttons and images
 * and pushes a back-key callback. Dismiss, reached from the buttons, Close or the back key, clears
 * m_current, hides the window, runs the matching callback and then displays the next queued
 * request. A non-null m_current is what counts as a dialog showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The modal dialog: title, text, one or two buttons (optionally priced in a resource), a close button and a corner image.
// Dialogs asked for while one is showing wait in a queue.
public class DialogWindow : MonoSingleton<DialogWindow>
{
    public static readonly Color YesButtonColor = new Color(0.2f, 0.75f, 0.2f, 1f);
    public static readonly Color NoButtonColor = new Color(0.8f, 0.2f, 0.2f, 1f);

    public class DialogButtonParams
    {
        public string Label;
        public Action Callback;
        public Color ButtonColor;
        public string SpriteName;

        /// <summary>
        /// Without a callback the button only closes the dialog; the default is the yes green with
        /// no icon.
        /// </summary>
        public DialogButtonParams(string label) : this(label, null, YesButtonColor, string.Empty) { }
        public DialogButtonParams(string label, Action callback) : this(label, callback, YesButtonColor, string.Empty) { }
        public DialogButtonParams(string label, Action callback, Color color) : this(label, callback, color, string.Empty) { }

        public DialogButtonParams(string label, Action callback, Color color, string spriteName)
        {
            Label = label;
            Callback = callback;
            ButtonColor = color;
            SpriteName = spriteName;
        }
    }

    // A button that shows a price in a resource instead of a word.
    public class DialogResourceButtonParams : DialogButtonParams
    {
        public ResourceMeter.Resource Resource;
        public int Amount;

        /// <summary>
        /// The label is the amount as DkUtil formats it and the icon is the resource's sprite;
        /// Resource and Amount are kept beside them.
        /// </summary>
        public DialogResourceButtonParams(ResourceMeter.Resource resource, int amount, Action callback, Color color)
            : base(DkUtil.FormatAmountText((long)amount), callback, color, DkUtil.GetResourceSpriteName(resource))
        {
            Resource = resource;
            Amount = amount;
        }
    }

    /// <summary>
    /// Everything one dialog needs, held until it is dismissed; OnClosed runs only when it closes
    /// without a button being chosen.
    /// </summary>
    private class Request
    {
        public string Title, Text, CornerSprite;
        public DialogButtonParams Yes, No;
        public bool ShowClose, DimBackground;
        public Action OnClosed;
    }

    public GameObject WindowRoot;
    public UILabel TitleLabel;
    public UILabel TextLabel;
    public UIButton YesButton;
    public UILabel YesLabel;
    public UISprite YesIcon;
    public UIButton NoButton;
    public UILabel NoLabel;
    public GameObject CloseButton;
    public UISprite CornerImage;
    public GameObject Background;
    public string GemCornerImage = "icon_gems_large";

    /// <summary>
    /// Static, so waiting requests belong to the class rather than to a window instance; Dismiss
    /// takes them out one at a time.
    /// </summary>
    private static readonly Queue<Request> s_queue = new Queue<Request>();
    private Request m_current;

    public static bool IsShowing()
    {
        return Instance != null && Instance.m_current != null;
    }

    public static void ShowModal(string title, string text, DialogButtonParams yes, bool showCloseButton = false, string cornerSprite = null, bool dimBackground = false)
    {
        // Replaces rather than queues: a dialog already up is dismissed first, and its OnClosed
        // runs as though it had been closed without a button.
        Show(new Request { Title = title, Text = text, Yes = yes, ShowClose = showCloseButton, CornerSprite = cornerSprite, DimBackground = dimBackground }, false);
    }

    public static void ShowModal(string title, string text, DialogButtonParams yes, DialogButtonParams no, bool showCloseButton = false, string cornerSprite = null)
    {
        // Unlike the overload above, this one never dims the background.
        Show(new Request { Title = title, Text = text, Yes = yes, No = no, ShowClose = showCloseButton, CornerSprite = cornerSprite }, false);
    }

    public static void QueueModal(string title, string text, DialogButtonParams yes, DialogButtonParams no, string cornerSprite, bool showCloseButton, Action onClosed)
    {
        // The argument order puts the corner sprite before the close-button flag, unlike
        // ShowModal.
        Show(new Request { Title = title, Text = text, Yes = yes, No = no, CornerSprite = cornerSprite, ShowClose = showCloseButton, OnClosed = onClosed }, true);
    }

    // Too few gems: offers the gem shop.
    public static void ShowGemsPrompt()
    {
        // Reads Instance, so a DialogWindow must exist; the No button has no callback and only
        // closes the dialog.
        ShowModal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TEXT"],
            new DialogButtonParams(StringTables.Ui["DIALOG_GET_GEMS"], BuildUIController.OpenGemShopClicked, YesButtonColor),
            new DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, NoButtonColor), false, Instance.GemCornerImage);
    }

    // Too few gems where the shop cannot be opened (in a raid): only informs.
    public static void ShowGemsError()
    {
        // Goes through the one-button overload: no close button, the gem corner image and no
        // dimming.
        ShowModal(StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_TITLE"], StringTables.Ui["DIALOG_NOT_ENOUGH_GEMS_ERROR"],
            new DialogButtonParams(StringTables.Ui["DIALOG_YES"]), false, Instance.GemCornerImage, false);
    }

    public static void ShowQuitRaidPrompt()
    {
        ShowModal(StringTables.Ui["DIALOG_QUIT_RAID_TITLE"], StringTables.Ui["DIALOG_QUIT_RAID_TEXT"],
            new DialogButtonParams(StringTables.Ui["DIALOG_YES"], RaidUIController.QuitClicked, YesButtonColor),
            new DialogButtonParams(StringTables.Ui["DIALOG_NO"], null, NoButtonColor), false);
    }

    public static void ShowPurchaseCanceledPrompt(uint errorCode, uint causeErrorCode)
    {
        ShowModal(StringTables.Ui["DIALOG_PURCHASE_CANCELED_TITLE"], StringTables.Ui["DIALOG_PURCHASE_CANCELED_TEXT", errorCode, causeErrorCode],
            new DialogButtonParams(StringTables.Ui["DIALOG_YES"]), false);
    }

    public static void Close()
    {
        if (Instance != null) Instance.Dismiss(null);
    }

    private static void Show(Request request, bool queue)
    {
        DialogWindow window = Instance;
        if (window.m_current != null)
        {
            if (queue)
            {
                s_queue.Enqueue(request);
                return;
            }
            // showNext false keeps the queue from filling the gap that this request is about to
            // fill.
            window.Dismiss(null, false);
        }
        window.Display(request);
    }

    private void Display(Request request)
    {
        m_current = request;
        if (WindowRoot != null) WindowRoot.SetActive(true);
        gameObject.SetActive(true);
        if (TitleLabel != null) TitleLabel.text = request.Title ?? string.Empty;
        if (TextLabel != null) TextLabel.text = request.Text ?? string.Empty;
        SetButton(YesButton, YesLabel, YesIcon, request.Yes);
        SetButton(NoButton, NoLabel, null, request.No);
        if (CloseButton != null) CloseButton.SetActive(request.ShowClose);
        if (Background != null) Background.SetActive(request.DimBackground);
        if (CornerImage != null)
        {
            // A null or empty sprite name hides the corner image.
            CornerImage.gameObject.SetActive(!string.IsNullOrEmpty(request.CornerSprite));
            CornerImage.spriteName = request.CornerSprite ?? string.Empty;
        }
        // The back key then dismisses like the close button; Dismiss removes this entry again.
        BackKeyController.PushNavigationCallback(OnCloseClicked);
        AudioController.PostEvent(AudioController.Ui.PopupOpen, 0f);
    }

    private static void SetButton(UIButton button, UILabel label, UISprite icon, DialogButtonParams param)
    {
        if (button == null) return;
        // A null param hides the button. The No button never gets an icon because Display passes
        // none.
        button.gameObject.SetActive(param != null);
        if (param == null) return;
        if (label != null)
        {
            label.text = param.Label;
        }
        if (icon != null)
        {
            icon.gameObject.SetActive(!string.IsNullOrEmpty(param.SpriteName));
            icon.spriteName = param.SpriteName ?? string.Empty;
        }
        UISprite background = button.GetComponent<UISprite>();
        // The button's own sprite is tinted; for example, NoButtonColor turns it red.
        if (background != null) background.color = param.ButtonColor;
    }

    // Closes the dialog, runs the chosen button's callback (or, closed without a button, the on-closed one), then shows the next
    // queued dialog, unless another dialog is about to take its place (showNext false): the queued ones then wait for that one.
    private void Dismiss(DialogButtonParams chosen, bool showNext = true)
    {
        Request request = m_current;
        if (request == null) return;
        // Cleared before any callback runs. A callback that opens a dialog therefore displays it
        // at once, and the check below leaves the queue waiting behind it.
        m_current = null;
        // Removes only the consecutive entries at the top of the back-key stack whose target is
        // this window; entries pushed above them keep them in place.
        BackKeyController.RemoveAllLastWithTarget(this);
        if (WindowRoot != null) WindowRoot.SetActive(false);
        AudioController.PostEvent(AudioController.Ui.PopupClose, 0f);
        // A button without a callback runs nothing, not even OnClosed. For example, with A showing
        // and B queued, Yes on A runs A's Yes callback and then shows B.
        if (chosen != null && chosen.Callback != null) chosen.Callback();
        else if (chosen == null && request.OnClosed != null) request.OnClosed();
        if (showNext && m_current == null && s_queue.Count > 0) Display(s_queue.Dequeue());
    }

    private void OnYesClicked()
    {
        if (m_current != null) Dismiss(m_current.Yes);
    }

    private void OnNoClicked()
    {
        if (m_current != null) Dismiss(m_current.No);
    }

    private void OnCloseClicked()
    {
        // Close button and back key: no button is chosen, so the request's OnClosed runs.
        Dismiss(null);
    }
}
