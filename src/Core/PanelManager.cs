/*
 * Maps each Panel value to a parent GameObject in a static dictionary that every PanelManager
 * shares. Awake registers the scene objects assigned in the inspector. GetPanel makes a bare
 * object named after the panel when none is registered or the registered one has been destroyed,
 * and AddToPanel and RemoveFromPanel move objects under or out of that parent.
 */
using System.Collections.Generic;
using UnityEngine;

// Keeps one parent object per UI layer; floating timers and help pop-ups are put under their layer.
public class PanelManager : MonoBehaviour
{
    public enum Panel
    {
        Timer,
        HelpDialog,
    }

    public GameObject TimerPanel;
    public GameObject HelpDialogPanel;

    /// <summary>
    /// Static, so entries outlive the manager that added them, and for each panel it has assigned,
    /// the last PanelManager to wake wins.
    /// </summary>
    private static readonly Dictionary<Panel, GameObject> s_panels = new Dictionary<Panel, GameObject>();

    private void Awake()
    {
        if (TimerPanel != null) s_panels[Panel.Timer] = TimerPanel;
        if (HelpDialogPanel != null) s_panels[Panel.HelpDialog] = HelpDialogPanel;
    }

    public static GameObject GetPanel(Panel panel)
    {
        GameObject go;
        // The go == null test also catches a registered object that Unity has since destroyed. For
        // example, Timer with nothing assigned yields a new object named "TimerPanel".
        if (!s_panels.TryGetValue(panel, out go) || go == null)
        {
            go = new GameObject(panel.ToString() + "Panel");
            s_panels[panel] = go;
        }
        return go;
    }

    public static void AddToPanel(GameObject go, Panel panel)
    {
        if (go == null) return;
        Transform t = go.transform;
        // Assigning transform.parent keeps world scale, so the local scale is saved and restored;
        // otherwise it would change under a scaled panel.
        Vector3 scale = t.localScale;
        t.parent = GetPanel(panel).transform;
        t.localScale = scale;
    }

    public static void RemoveFromPanel(GameObject go, Panel panel)
    {
        // Only objects still parented to this panel are detached. Calling this may itself create
        // the panel through GetPanel.
        if (go != null && go.transform.parent == GetPanel(panel).transform)
        {
            go.transform.parent = null;
        }
    }
}
