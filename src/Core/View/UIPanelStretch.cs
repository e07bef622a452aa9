using UnityEngine;

// Stretches its UIPanel's clip area over the whole screen when asked to reposition.
public class UIPanelStretch : MonoBehaviour
{
    public bool RepositionPanelNow;

    private void Update()
    {
        if (!RepositionPanelNow)
            return;
        RepositionPanelNow = false;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel == null)
            return;
        float adjustment = UIRoot.GetPixelSizeAdjustment(gameObject);
        Vector4 clip = panel.clipRange;
        clip.z = Screen.width * adjustment;
        clip.w = Screen.height * adjustment;
        panel.clipRange = clip;
    }
}
