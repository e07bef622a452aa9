using UnityEngine;

// A cave row with a background: rows alternate sides down the list and are darkened by a luminance.
public class GenericCaveListItem : BaseCaveListItem
{
    public UISprite Background;
    public GameObject BottomConnector;

    private static int s_count;

    public static void ResetCount()
    {
        s_count = 0;
    }

    public void SetGenericItemData(int orderValue, float luminance)
    {
        m_orderValue = orderValue;
        InitBackground(luminance);
    }

    public void SetLastItem()
    {
        BottomConnector.SetActive(false);
    }

    protected void InitBackground(float luminance)
    {
        luminance = Mathf.Clamp(luminance, 0f, 1f);
        Background.color = new Color(luminance, luminance, luminance, 1f);

        Vector3 scale = Background.transform.localScale;
        scale.x = Mathf.Abs(scale.x) * ((s_count % 2 == 0) ? 1f : -1f);
        Background.transform.localScale = scale;
        s_count++;
    }
}
