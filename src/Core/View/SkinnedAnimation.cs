/*
 * Awake fills the renderer list from the children when none were assigned, and takes the first
 * renderer's shared material. ShowMesh toggles all renderers, and Play passes a clip name to the
 * first Animation found below this object.
 */
using UnityEngine;

// A creature's animated mesh: plays its clips by name and shows or hides its renderers.
public class SkinnedAnimation : MonoBehaviour
{
    public Renderer[] Renderers;
    public Material SharedMaterial;

    private bool m_showMesh = true;
    private string m_clip;

    public bool ShowMesh
    {
        get { return m_showMesh; }
        set
        {
            m_showMesh = value;
            foreach (Renderer renderer in Renderers)
                renderer.enabled = value;
        }
    }

    private void Awake()
    {
        // Includes inactive children.
        if (Renderers == null || Renderers.Length == 0)
            Renderers = GetComponentsInChildren<Renderer>(true);
        if (SharedMaterial == null && Renderers.Length > 0)
            SharedMaterial = Renderers[0].sharedMaterial;
    }

    public void Play(string clip)
    {
        m_clip = clip;
        // The Animation is searched for on every call, and the clip name is stored even when none
        // is found.
        Animation anim = GetComponentInChildren<Animation>();
        if (anim != null)
            anim.Play(m_clip);
    }
}
