using UnityEngine;

// Scales its object down, keeping the ratio, so content of ContentSize fits the screen; never scales up.
public class UIShrinkKeepingRatio : MonoBehaviour
{
    public Vector2 ContentSize = new Vector2(1024f, 768f);
    public bool UpdateNow = true;

    public void Update()
    {
        if (!UpdateNow)
        {
            return;
        }
        UpdateNow = false;

        float scale = Mathf.Min(1f, Mathf.Min(Screen.width / ContentSize.x, Screen.height / ContentSize.y));
        transform.localScale = new Vector3(scale, scale, 1f);
    }
}
