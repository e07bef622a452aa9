/*
 * Keeps the last amount set for each resource in a dictionary and mirrors it on a child object
 * found by the resource's name. On first use it builds that child with an Icon sprite and a Label.
 * SetResource writes the amount and, optionally, the price before discount. ResetValues clears the
 * amounts and hides every child, and a later SetResource shows its entry again.
 */
using System.Collections.Generic;
using UnityEngine;

// Shows amounts of one or more resources, each as an icon and a number on a child object named after the resource.
public class UIResourceDisplay : MonoBehaviour
{
    public static readonly Color AffordableColor = Color.white;
    public static readonly Color UnaffordableColor = new Color(1f, 0.2f, 0.2f, 1f);

    public bool HideZeroAmounts;

    private readonly Dictionary<ResourceMeter.Resource, int> m_amounts = new Dictionary<ResourceMeter.Resource, int>();

    private Transform GetEntry(ResourceMeter.Resource resource, bool create)
    {
        // Entries are found by child name, so a child already in the prefab with the resource's
        // name is reused instead of built.
        Transform entry = transform.Find(resource.ToString());
        if (entry == null && create)
        {
            GameObject go = new GameObject(resource.ToString());
            go.transform.parent = transform;
            // Reset after parenting, because assigning transform.parent keeps world scale.
            go.transform.localScale = Vector3.one;
            UISprite icon = new GameObject("Icon").AddComponent<UISprite>();
            icon.transform.parent = go.transform;
            icon.spriteName = DkUtil.GetResourceSpriteName(resource);
            UILabel label = new GameObject("Label").AddComponent<UILabel>();
            label.transform.parent = go.transform;
            entry = go.transform;
        }
        return entry;
    }

    private UILabel GetLabel(Transform entry, string name)
    {
        Transform child = entry.Find(name);
        if (child == null)
        {
            UILabel label = new GameObject(name).AddComponent<UILabel>();
            label.transform.parent = entry;
            return label;
        }
        return child.GetComponent<UILabel>();
    }

    public void SetResource(ResourceMeter.Resource resource, int amount)
    {
        SetResource(resource, amount, 0);
    }

    public void SetResource(ResourceMeter.Resource resource, int amount, int discount)
    {
        m_amounts[resource] = amount;
        Transform entry = GetEntry(resource, true);
        // This also reactivates an entry hidden by ResetValues. With HideZeroAmounts set, an
        // amount of 0 hides the entry instead.
        entry.gameObject.SetActive(!(HideZeroAmounts && amount == 0));
        GetLabel(entry, "Label").text = DkUtil.FormatAmountText(amount, false);
        Transform discountEntry = entry.Find("Discount");
        if (discount > 0)
        {
            // Shows the price before discount: an amount of 80 with a discount of 20 formats 100
            // through GENERIC_DISCOUNT_FORMAT. The Discount label is created on the first
            // discount.
            GetLabel(entry, "Discount").text = StringTables.Ui["GENERIC_DISCOUNT_FORMAT", DkUtil.FormatAmountText(amount + discount, false)];
        }
        else if (discountEntry != null)
        {
            // The text is cleared rather than the label removed, so a later discount reuses it.
            discountEntry.GetComponent<UILabel>().text = string.Empty;
        }
    }

    public void SetResource(Currency cost)
    {
        // The cost's amount is cast to int, and no discount is shown.
        SetResource(cost.currencyType, (int)cost.amount, 0);
    }

    public int GetResource(ResourceMeter.Resource resource)
    {
        int amount;
        // A resource never set, or cleared by ResetValues, reads as 0.
        return m_amounts.TryGetValue(resource, out amount) ? amount : 0;
    }

    public void ResetValues()
    {
        m_amounts.Clear();
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void SetResourceTextColor(ResourceMeter.Resource resource, Color color)
    {
        Transform entry = GetEntry(resource, true);
        GetLabel(entry, "Label").color = color;
    }
}
