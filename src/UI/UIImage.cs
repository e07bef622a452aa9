using UnityEngine;

// An image shown by resource name: setting ImageName loads that texture into the UITexture on the object.
public class UIImage : MonoBehaviour
{
    private string m_imageName;

    public string ImageName
    {
        get { return m_imageName; }
        set
        {
            m_imageName = value;
            UITexture texture = GetComponent<UITexture>();
            if (texture != null)
            {
                texture.mainTexture = string.IsNullOrEmpty(value) ? null : Resources.Load(value) as Texture2D;
            }
        }
    }
}
