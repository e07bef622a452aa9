/*
 * Slides the boost bar open and shut sideways. Start builds the icons through the base class, then
 * sets the reveal tween from x 0 to the icons' width, and the hide tween to the reverse path. A
 * click, a rightward or leftward drag, or a granted boost calls OnToggleClicked, which picks
 * Reveal or Hide from m_closed and then flips it. Each reveal schedules an automatic collapse, and
 * each hide cancels it.
 */
using UnityEngine;

public class ExpandableBoostBar : BoostBar
{
	public TweenPosition RevealTween;

	public TweenPosition HideTween;

	public float SlideRate = 100f;
	public float MaxSlideDuration = 0.66f;
	public float MinSlideDuration = 0.33f;
	public float AutoCollapseDelay = 10f;

	private bool m_closed = true;

	private void Start()
	{
		base.Start();

		// With 3 icons in 40-wide cells, the bar slides to x 120.
		RevealTween.to = new Vector3(GetWidth(), transform.localPosition.y, transform.localPosition.z);
		RevealTween.from = new Vector3(0f, RevealTween.to.y, RevealTween.to.z);

		HideTween.from = RevealTween.to;
		HideTween.to = RevealTween.from;

		RegisterForEvents(true);
	}

	private void OnDestroy()
	{
		RegisterForEvents(false);
	}

	private void OnToggleClicked()
	{
		if (m_closed)
		{
			Reveal();
		}
		else
		{
			Hide();
		}

		// m_closed flips after Reveal or Hide, so the collapse scheduled by Reveal later sees
		// false and hides.
		m_closed = !m_closed;

		m_collapsePressed = false;
	}

	public Transform ArrowTransform;

	public GameObject ExpandButton;
	private bool m_collapsePressed = false;

	private void OnPositionTweenFinished()
	{
		Vector3 arrowScale = ArrowTransform.localScale;
		arrowScale.y *= -1f;

		ArrowTransform.localScale = arrowScale;

		if (m_closed)
		{
			// The grid is hidden only once the slide ends, so the icons stay visible while moving.
			m_grid.gameObject.SetActive(false);
		}
	}

	private void OnPress(bool pressed)
	{
		m_collapsePressed = pressed;
	}

	private void OnDrag(Vector2 delta)
	{
		if (!m_collapsePressed)
		{
			return;
		}

		if (UICamera.currentTouch.current != ExpandButton)
		{
			if ((delta.x > 0f && m_closed) || (delta.x < 0f && !m_closed))
			{
				OnToggleClicked();
			}
		}
	}

	private void CurrentPlayer_BoostGranted(uint boostId, ulong endTime, long cooldown)
	{
		// While a collapse is pending, a new boost restarts the full delay instead of toggling.
		if (IsInvoking("OnToggleClicked"))
		{
			CancelInvoke("OnToggleClicked");
			Invoke("OnToggleClicked", AutoCollapseDelay);
		}
		else
		{
			OnToggleClicked();
		}
	}

	private void RegisterForEvents(bool register)
	{
		if (register)
		{
			if (GameManager.CurrentPlayer != null)
			{
				GameManager.CurrentPlayer.BoostGranted += CurrentPlayer_BoostGranted;
			}
		}
		else
		{
			if (GameManager.CurrentPlayer != null)
			{
				GameManager.CurrentPlayer.BoostGranted -= CurrentPlayer_BoostGranted;
			}
		}
	}

	private void Reveal()
	{
		RevealTween.enabled = true;
		RevealTween.Reset();
		RevealTween.Play(true);

		AudioController.PostEvent(AudioController.UiPanels.MinionOpen);
		Invoke("OnToggleClicked", AutoCollapseDelay);

		m_grid.gameObject.SetActive(true);
	}

	private void Hide()
	{
		HideTween.enabled = true;
		HideTween.Reset();
		HideTween.Play(true);

		AudioController.PostEvent(AudioController.UiPanels.MinionClose);
		// Without this, a pending collapse would toggle the closed bar open again.
		CancelInvoke("OnToggleClicked");
	}
}
