using UnityEngine;

/// <summary>
/// Turns the camera around Y in 90-degree steps, one at a time, and hides itself at start when the
/// building LOD height is below the camera's maximum height.
/// </summary>
public class RotateCameraButton : MonoBehaviour {
	public float rotationSmoothTime = 0.5f;
	private CameraController m_cameraController;
	private float m_currentRotation;
	private bool m_rotating;

	private void Awake() {
		if( m_cameraController == null ) {
			m_cameraController = (CameraController)GameObject.FindObjectOfType( typeof( CameraController ) );
		}
	}
	
	private void Start() {
		if( DKQuality.s_buildingLODHeight < m_cameraController.MaxCameraHeight ) {
			gameObject.SetActive( false );
		}
	}

	
	private void OnRotateClicked() {
		if( !m_rotating ) {
			m_rotating = true;
			m_currentRotation += 90;
			m_cameraController.RotateCameraY( m_currentRotation, rotationSmoothTime, delegate() {
				// Wrapping once the rotation finishes keeps the angle under 360, so 270 + 90
				// becomes 0; until then m_rotating ignores further clicks.
				m_currentRotation %= 360;
				m_rotating = false;
			});
		}
	}
}
