/*
 * Turns press, hold and release on a button into one or more actions. A press arms the component,
 * Update adds frame time while the button's collider is enabled, and TryDoAction fires once after
 * a short delay, then repeats at shrinking intervals. A release before the first repeat fires a
 * single action. Each action goes to the static ActionHandler with the button's Functionality.
 */
using UnityEngine;
using System;
using System.Collections;

public class ClickAndHold : MonoBehaviour
{
	[Serializable]
	public class ActionButton
	{
		public GameObject ParentObject;
		public UISprite Background;
		public BoxCollider Collider;

        public enum Functionality
        {
            ZERO = 0,
            FAST_DECREMENT,
            DECREMENT,
            INCREMENT,
            FAST_INCREMENT,
            MAX,
            CONFIRM,
            CANCEL
        }

        public Functionality ButtonFunction;

        /// <summary>
        /// Shared by every ActionButton; DoAction does nothing while it is null.
        /// </summary>
        public static Action<Functionality> ActionHandler;

        public static Color DefaultButtonColor;
        public static Color DisabledButtonColor;

        public void Show(bool showing)
        {
            ParentObject.SetActive(showing);
        }

        public void Enable(bool enabled)
        {
            Collider.enabled = enabled;
            Background.color = enabled ? DefaultButtonColor : DisabledButtonColor;
        }

        public void DoAction()
        {
            if (ActionHandler != null)
            {
                ActionHandler(ButtonFunction);
            }
        }
	}

	private bool m_active;
	/// <summary>
	/// Set when a release comes with no active press; the next press consumes it, or ClearPending
	/// clears it after half a second.
	/// </summary>
	private bool m_pendingRelease;
    private ActionButton m_activeButton;

	public bool ActionPerformed;
	public float ActionTimer;
	public float ActionInterval;

	private const float c_PRESS_DELAY = 0.1f;
	private const float c_CHANGE_INTERVAL = 0.4f;
	private const float c_MIN_DELAY = 0.1f;
	private const float c_HOLD_SPEEDUP = 1.8f;

	private void OnDisable()
	{
		// Clears the hold so repeats do not resume when the object is enabled again.
		m_active = false;
		m_pendingRelease = false;
	}

	private void Update()
	{
		if (m_active)
		{
            // A disabled button pauses the timer but keeps the hold active.
            if (!CanDoAction())
            {
                return;
            }

			ActionTimer += Time.deltaTime;

			TryDoAction();
		}
	}

    public void DoClick(ActionButton button)
    {
        if (!m_active)
        {
            button.DoAction();
    	}
    }

    public void DoPress(ActionButton button)
	{
        if (!m_active)
        {
			if (!m_pendingRelease)
			{
				ActionPerformed = false;
				ActionTimer = 0;
				ActionInterval = 0;

                m_activeButton = button;
				m_active = true;
			}
			else // a release event has come in before the press event
			{
				m_pendingRelease = false;				
                button.DoAction();
			}
		}
	}

	public void DoRelease()
	{
		if (m_active)
		{
			m_active = false;

			if (!ActionPerformed)
			{
				DoAction();
			}
		}
		else
		{
			m_pendingRelease = true;
			// Restarts the half-second window from the latest release.
			StopAllCoroutines();
			StartCoroutine(ClearPending());
		}
	}

	private void TryDoAction()
	{
		if (!ActionPerformed)
		{
			if (ActionTimer > c_PRESS_DELAY)
			{
				ActionPerformed = true;
				// Keeping the overshoot ties repeat timing to elapsed time rather than to frame
				// boundaries.
				ActionTimer -= c_PRESS_DELAY;
				ActionInterval = c_CHANGE_INTERVAL;
				AudioController.PostEvent(AudioController.Ui.Ticked, 0);
				DoAction();
			}
		}
		else
		{
			if (ActionTimer > ActionInterval)
			{
				ActionTimer -= ActionInterval;
				// Intervals run 0.4, 0.222, 0.123, then clamp to 0.1.
				ActionInterval = Mathf.Max((ActionInterval / c_HOLD_SPEEDUP), c_MIN_DELAY);
				AudioController.PostEvent(AudioController.Ui.Ticked, 0);
				DoAction();
			}
		}
	}

	private bool CanDoAction()
	{
        return m_activeButton.Collider.enabled;
	}

	private void DoAction()
	{
        m_activeButton.DoAction();
	}

	IEnumerator ClearPending()
	{
		yield return new WaitForSeconds(0.5f);
		m_pendingRelease = false;
	}
}
