using UnityEngine;

// Shrinks the button to fit its content within the given bounds.
[ExecuteInEditMode]
public class RaidSelectScale : MonoBehaviour {
	public Transform Bounds;

	void Start() {
		Shrink();
	}
	public void Update() {
		Shrink();
	}
	void Shrink() {
		if (Bounds != null) {
			Vector2 bounds = new Vector2(Bounds.localScale.x, Bounds.localScale.y);
			Vector2  size  = NGUIMath.CalculateRelativeWidgetBounds(transform).size;
			
			// The smaller ratio keeps both dimensions inside the bounds. For example, bounds
			// 200x100 and content 400x100 give 0.5.
			float minScale = Mathf.Min(bounds.x / size.x, bounds.y / size.y);
			Vector3 newScale = new Vector3(minScale, minScale, minScale);
			
			if (transform.localScale != newScale) {
				transform.localScale = newScale;
			}
			else {
				// We can destroy it as soon as it's good, because there's not much of a convenient 
				// place to scale this to beyond it just being the image. Should help avoid the overhead. 
				if (Application.isPlaying) {
					// In play mode the component removes itself once the scale settles. In edit
					// mode it keeps rescaling every Update.
					Destroy(this);
				}
			}
		}
	}
}
