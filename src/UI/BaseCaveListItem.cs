using UnityEngine;

// A row of the campaign cave list; the list sorts its rows by OrderValue.
public class BaseCaveListItem : MonoBehaviour
{
    protected int m_orderValue;

    public int OrderValue { get { return m_orderValue; } }

    public void SetOrderValue(int orderValue)
    {
        m_orderValue = orderValue;
    }
}
