/*
 * Animates a floating resource label. Play picks a random drift direction within the configured
 * ranges, resets the label to the origin and starts the tweens on this object. Update then moves
 * the label every frame until TweenFinished clears the active flag.
 */
using UnityEngine;

[AddComponentMenu("Scripts/ResourceCollectionText")]
public class ResourceCollectionText : MonoBehaviour {
	public UILabel label;

	public Vector2 moveRangeX;
	public Vector2 moveRangeY;

	private bool m_active;
	public bool shouldChangeColor = true;
	public Color goldColor = Color.white;
	public Color stoneColor = Color.white;
	public Color manaColor = Color.white;
	public float moveSpeed = 1.0f;

	private Vector2 m_movementDirection = new Vector2();
	private Vector2 m_movementOffset = new Vector2();

	public void Play()
	{
		m_movementDirection.x = Random.Range(moveRangeX.x, moveRangeX.y);
		m_movementDirection.y = Random.Range(moveRangeY.x, moveRangeY.y);
		m_movementOffset = Vector2.zero;

		label.transform.localPosition = Vector3.zero;

		m_active = true;

		TweenHelper.StartTweens(gameObject, false);
	}

	void TweenFinished()
	{
		m_active = false;
	}

	void Update()
	{
		if(!m_active)
		{
			return;
		}

		// The offset grows by direction × speed × frame time, so the label drifts at a steady rate
		// whatever the frame rate, and its z stays unchanged.
		m_movementOffset += m_movementDirection * Time.deltaTime * moveSpeed;

		Vector3 labelLocalPosition = label.transform.localPosition;
		labelLocalPosition = new Vector3(m_movementOffset.x, m_movementOffset.y, labelLocalPosition.z);
		label.transform.localPosition = labelLocalPosition;
	}
}
