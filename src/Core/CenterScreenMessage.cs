/*
 * Shows queued text in MessageLabel one message at a time. QueueCenterMessage adds to a static
 * queue that any caller can reach. The live instance's Update shows the head of the queue for
 * DisplayTimeS seconds, clears it, and takes the next message in the same frame.
 */
using System.Collections.Generic;
using UnityEngine;

// Messages shown one after another in the middle of the screen, each for a few seconds.
public class CenterScreenMessage : MonoBehaviour
{
    public UILabel MessageLabel;
    public float DisplayTimeS = 2.5f;

    /// <summary>
    /// Static, so messages queued while no instance exists wait for the next instance's Update.
    /// </summary>
    private static readonly Queue<string> s_queue = new Queue<string>();
    private static CenterScreenMessage s_instance;
    private float m_timeLeft;

    private void Awake()
    {
        s_instance = this;
        if (MessageLabel != null) MessageLabel.text = string.Empty;
    }

    private void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    public static void QueueCenterMessage(string message)
    {
        QueueCenterMessage(message, true);
    }

    public static void QueueCenterMessage(string message, bool playSound)
    {
        // The popup sound is passed as the voice event with playSound false, so it is posted once,
        // not twice.
        QueueCenterMessage(message, playSound ? AudioController.Ui.PopupOpen : null, false);
    }

    public static void QueueCenterMessage(string message, string voiceEvent, bool playSound)
    {
        // Empty text is dropped without any sound.
        if (string.IsNullOrEmpty(message)) return;
        s_queue.Enqueue(message);
        if (!string.IsNullOrEmpty(voiceEvent))
        {
            // Sounds play when the message is queued, not when it reaches the screen.
            AudioController.PostEvent(voiceEvent, 0f);
        }
        if (playSound)
        {
            AudioController.PostEvent(AudioController.Ui.PopupOpen, 0f);
        }
    }

    private void Update()
    {
        if (m_timeLeft > 0f)
        {
            m_timeLeft -= Time.deltaTime;
            if (m_timeLeft > 0f) return;
            if (MessageLabel != null) MessageLabel.text = string.Empty;
        }
        if (s_queue.Count > 0)
        {
            string message = s_queue.Dequeue();
            if (MessageLabel != null) MessageLabel.text = message;
            m_timeLeft = DisplayTimeS;
        }
    }
}
