/*
 * Each frame, in the editor too, copies the world x of HorizontalAlign and the world y of
 * VerticalAlign onto this transform, then adds Offset on just those axes in local space.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DoubleAlign : MonoBehaviour {
	public Transform HorizontalAlign;
	public Transform VerticalAlign;
	public Vector3 Offset;

	void Update () {
		Vector3 targetPosition = transform.position;
		Vector3 offset = Vector3.zero;
		if ( HorizontalAlign != null ) {
			targetPosition.x = HorizontalAlign.position.x;
			offset.x = Offset.x;
		}
		if ( VerticalAlign != null ) {
			targetPosition.y = VerticalAlign.position.y;
			offset.y = Offset.y;
		}
		transform.position = targetPosition;
		transform.localPosition += offset;
	}
}
