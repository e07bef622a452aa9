/*
 * Drives a building detail window. It slides the window in from the side, zooms the camera onto
 * the chosen building and later restores the camera, and it fills the info display once the window
 * is set up and a building has been given. SetUnit may run before or after Start, and whichever
 * runs last calls PopulateUnit. AnimateIn must come before AnimateOut, because the out path
 * restores camera values that only the in path saves.
 */
using UnityEngine;
using Dungeons;

public class UnitInfoWindow : MonoBehaviour
{
    public float CameraZoomRate = 40f;
    public Vector2 CameraFocus = new Vector2(0.25f, 0.5f);

    public UIScrollBar ContentScrollbar;
    public Transform WindowBounds;
    public UIPanel ContentPanel;
    public TweenPosition PositionTween;
    public BuildingInfoDisplay BuildingInfo;

    private Building m_unit;
    private bool m_initialized;
    private CameraController m_cameraController;
    private Vector3 m_cachedCameraLookat;
    private Vector2 m_cachedCameraFocus;
    private float m_cachedCameraHeight;

    private void Start()
    {
        // SendMessage runs the Update methods on these objects' components right away, before the
        // frame loop would, and the panel is then flagged to reposition.
        WindowBounds.SendMessage("Update");
        ContentPanel.SendMessage("Update");

        UIPanelStretch stretch = ContentPanel.GetComponent<UIPanelStretch>();
        if (stretch != null)
        {
            stretch.RepositionPanelNow = true;
        }
        // Set before the check below, so a unit given earlier is populated here and later SetUnit
        // calls populate directly.
        m_initialized = true;

        if (m_unit != null)
        {
            PopulateUnit();
        }
    }

    public void SetUnit(Building building)
    {
        m_unit = building;
        // Before Start has run, only the reference is stored, and Start populates it later.
        if (m_initialized)
        {
            PopulateUnit();
        }
    }

    public void AnimateIn()
    {
        AnimateWindow(true);
        AnimateCamera(true);

        if (m_unit != null)
        {
            AudioController.PostEvent(AudioController.Buildings.ZoomIn, m_unit.BuildingController.gameObject);
            AudioController.PostEvent(m_unit.BuildingController.Audio.ZoomIn, m_unit.BuildingController.gameObject);
        }
    }

    public void AnimateOut()
    {
        AnimateWindow(false);
        AnimateCamera(false);

        if (m_unit != null)
        {
            AudioController.PostEvent(AudioController.Buildings.ZoomOut, m_unit.BuildingController.gameObject);
            AudioController.PostEvent(m_unit.BuildingController.Audio.ZoomOut, m_unit.BuildingController.gameObject);
        }
    }

    private void CloseButtonClicked()
    {
        BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
    }

    private void WorldClicked()
    {
        BackKeyController.GoBack(BackKeyController.BackKeyCallbackKey.NONE);
    }

    private void PositionTween_onFinished(UITweener tween)
    {
    }

    #region Pop
    private void PopulateUnit()
    {
        BuildingInfo.SetBuilding(m_unit.Type, (uint)m_unit.Tier);
        BuildingInfo.CloseClicked = CloseButtonClicked;
    }
    #endregion

    #region Animation
    private void AnimateCamera(bool animateIn)
    {
        if (m_cameraController == null)
        {
            // Found once by scene search, then reused on later calls.
            m_cameraController = (CameraController)FindObjectOfType(typeof(CameraController));
        }

        float height;
        Vector2 focus;
        Vector3 center;

        if (animateIn)
        {
            // The camera's look-at, height and focus are saved only on the way in. If AnimateOut
            // runs first, it uses the fields' default values.
            m_cachedCameraLookat = m_cameraController.LookAt;
            m_cachedCameraHeight = m_cameraController.Height;
            m_cachedCameraFocus = m_cameraController.ScreenFocus;

            focus = CameraFocus;
            center = m_unit.BuildingController.CenterPosition;
            // Zooms to the lowest height the controller allows.
            height = m_cameraController.MinCameraHeight;
        }
        else
        {
            focus = m_cachedCameraFocus;
            center = m_cachedCameraLookat;
            height = m_cachedCameraHeight;
        }

        float zoom = m_cameraController.CenterAndZoom(center, height, CameraZoomRate, null);
        // The focus shift takes its duration from CenterAndZoom's result. For example, 0.5 gives
        // 0.5 seconds and 2 gives 0.125 seconds, while zero or a negative result falls back to
        // 0.66 seconds.
        float duration = zoom > 0f ? (0.25f / zoom) : 0.66f;
        m_cameraController.ShiftScreenFocus(focus, duration);
    }

    private void AnimateWindow(bool animateIn)
    {
        if (animateIn)
        {
            // The window starts offset along x by the bounds' x scale and eases to the local
            // origin. The out path tweens from the current position back to that offset.
            PositionTween.from = new Vector3(WindowBounds.localScale.x, 0f, 0f);
            PositionTween.to = Vector3.zero;
            PositionTween.method = UITweener.Method.EaseOut;
            PositionTween.onFinished = null;
        }
        else
        {
            PositionTween.from = transform.localPosition;
            PositionTween.to = new Vector3(WindowBounds.localScale.x, 0f, 0f);
            PositionTween.method = UITweener.Method.EaseIn;
            PositionTween.onFinished = PositionTween_onFinished;
        }

        // Tween it in
        PositionTween.enabled = true;
        // Reset followed by Play(true) restarts the tween forward from its start value, even if it
        // has already run.
        PositionTween.Reset();
        PositionTween.Play(true);
    }
    #endregion
}
