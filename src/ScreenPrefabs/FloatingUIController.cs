using UnityEngine;

/// <summary>
/// Floating UIController class. Attach to any GameObject's that need to have floating UI following.
/// </summary>
public class FloatingUIController : MonoBehaviour
{
	public enum WhenDetatching
	{
		PLAY_VFX,
		SURPRESS_VFX,
	}
	
	public UnityEngine.GameObject AttachedObject;
	public Vector3                worldOffset;
	public Vector2                cameraOffset;
	public bool                   floaty;
	public bool                   Billboard;
	public bool                   Immobile;
	public bool                   ScreenSpace;
	public WhenDetatching         SurpressVFXWhenDetaching;

	Vector3 m_attachedObjectPosition;
	Vector3 m_position;
	bool m_attached = false;
	float m_timeStamp;
	
	void Start()
	{
		if( AttachedObject == null )
		{
			SendMessage( "FloatingUI_OnDetachedFromObject", SurpressVFXWhenDetaching, SendMessageOptions.DontRequireReceiver);
			m_attached = false;
			return;
		}

		m_attached = false;
		m_attachedObjectPosition = Vector3.zero;
		// Random.value in [0,1] staggers both the first throttled tick and the bob phase, so many
		// floating UIs neither update on the same frame nor bob in step. With UpdateRate 0.05 and
		// 0.4, the first update comes after 0.02 s.
		m_timeStamp = Random.value;
		
        m_updateTimer = UpdateRate * m_timeStamp;
	}

	private float m_updateTimer;
	public float UpdateRate = 0.05f;
	
	public float FloatFreq = 2.5f;
	public float WorldFloatScale = 0.1f;
	
	public void Update()
	{
		m_updateTimer -= Time.deltaTime;
		
		if (m_updateTimer > 0)
        {
            return;
        }
		
		// The timer is reset rather than carried over, so at most one update runs per UpdateRate
		// seconds (0.05 s gives about 20 a second) and leftover time is dropped.
		m_updateTimer = UpdateRate;

		if (AttachedObject != null)
		{
			// If we are set immobile we only want to do any calculation when the object the UI is attached to changes position
			bool doUpdate = (Immobile && !m_attached) || !Immobile;
			
			if (doUpdate)
			{
                m_attachedObjectPosition = AttachedObject.transform.position;
			}
			
			// A floaty UI must be recomputed every tick even when immobile, because its sine
			// offset changes with time.
			if (doUpdate || floaty)
			{
				UpdatePosition(false);
			}
			
			if (Billboard)
			{
				UpdateBillboard();
			}
			
			// Set after the first pass, so an Immobile UI reads the attached position only once.
			m_attached = true;
		}
		else if (m_attached)
		{
			// Sent once, on the first tick after the attached object goes null.
			SendMessage( "FloatingUI_OnDetachedFromObject", SurpressVFXWhenDetaching, SendMessageOptions.DontRequireReceiver);
			m_attached = false;
		}
	}
	
	/// <summary>
	/// The default true re-reads the attached position and needs AttachedObject to be non-null.
	/// Update passes false because it has already read the position, or deliberately kept the old
	/// one when immobile.
	/// </summary>
	public void UpdatePosition(bool fullUpdate = true)
	{
		if (fullUpdate)
		{
            m_attachedObjectPosition = AttachedObject.transform.position;
		}

		m_position = m_attachedObjectPosition;

		//World offset in simple forward/backward, up/down coming from in game functions.
		if (worldOffset != Vector3.zero)
		{
			m_position += worldOffset;
		}
	
		//World offset like the one above but is adjusted to the camera.
		if (cameraOffset != Vector2.zero)
		{
			m_position += (cachedCameraTransform.rotation * cameraOffset);
		}
	
		//Floaty system, simple sine wave used to tween.
		if (floaty)
		{
			// The bob height is ±WorldFloatScale and the period is 2π/FloatFreq, about 2.5 s with
			// the defaults.
			m_position.y += Mathf.Sin((m_timeStamp + Time.realtimeSinceStartup) * FloatFreq) * WorldFloatScale;
		}

		//Apply calculations to localpos and localcoord for how UI is displayed on the screen, depending on the
		//type set.
		if (ScreenSpace)
		{
			// Turns the world position into a pixel offset from the screen centre with depth
			// dropped, then scales it into the UI root's units.
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(m_position);
            screenPoint.x -= Screen.width*0.5f;
            screenPoint.y -= Screen.height*0.5f;
			screenPoint.z = 0;
			screenPoint *= UIRoot.GetPixelSizeAdjustment(gameObject);
			cachedTransform.localPosition = screenPoint;
		}
		else
		{
			cachedTransform.localPosition = m_position;
			
			//The fullupdate call is a way to leverage the billboard code if the ui is set to continually update.

			if (fullUpdate && Billboard)
			{
				UpdateBillboard();
			}
		}
	}
	
	void UpdateBillboard()
	{
		Vector3 direction = m_position - cachedCameraTransform.position;
		// Zeroing x keeps the direction in the y-z plane, so the UI only tilts towards the camera
		// and never turns sideways.
		direction.x = 0.0f;
		direction = Vector3.Normalize(direction);
		cachedTransform.localRotation = Quaternion.LookRotation(direction, m_cachedCameraTransform.up);
	}

	#region Cached objects

	Camera m_cachedCamera;
	Camera cachedCamera
	{
		get
		{
			if (m_cachedCamera == null)
			{
				m_cachedCamera = Camera.main;
			}
			return m_cachedCamera;
		}
	}

	Transform m_cachedCameraTransform;
	Transform cachedCameraTransform
	{
		get
		{
			if (m_cachedCameraTransform == null)
			{
				m_cachedCameraTransform = cachedCamera.transform;
			}
			return m_cachedCameraTransform;
		}
	}

	Transform m_cachedTransform = null;
	Transform cachedTransform
	{
		get
		{
			if (m_cachedTransform == null)
			{
				m_cachedTransform = transform;
			}

			return m_cachedTransform;
		}
	}
	
	public static void ClearAll()
	{
		foreach(Transform child in PanelManager.GetPanel(PanelManager.Panel.Timer).transform)
		{
			// Destroy is deferred to the end of the frame, so the children being iterated stay in
			// place during the loop.
			Destroy(child.gameObject);
		}
	}

	#endregion
}
