/*
 * Holds one shop entry's name, icon and per-currency costs. Name and icon are fixed by the
 * protected constructor, so only subclasses create instances, while the costs stay settable
 * afterwards.
 */
using System;
using System.Collections.Generic;

public class ShopItemData {

  // Variables
  public string Name { get { return m_name; } }
  /// <summary>
  /// Upper-cases the stored name before passing it to DkUtil.CreateShopTitleName; subclasses may
  /// override this.
  /// </summary>
  public virtual string DisplayName { get { return DkUtil.CreateShopTitleName(m_name.ToUpper()); } }
  public string Icon { get { return m_icon; } }
  public uint GemCost { get { return m_gemCost; } set { m_gemCost = value; } }
  public uint GoldCost { get { return m_goldCost; } set { m_goldCost = value; } } 
  public uint StoneCost { get { return m_stoneCost; } set { m_stoneCost = value;} }
  public uint DreadstoneCost { get { return m_dreadstoneCost; } set { m_dreadstoneCost = value;} } 
  public uint CombatPointsDeductibleCost { get { return m_combatPointsDeductibleCost; } set { m_combatPointsDeductibleCost = value;} }
  /// <summary>
  /// Returns null by default; subclasses override it to supply sequences.
  /// </summary>
  public virtual List<TutorialSequenceID> PurchaseTutorialSequences { get { return null; } }
  public bool IsSubMenu { get; set; }
  protected string m_name;
  private string m_icon;
  private uint m_gemCost;
  private uint m_goldCost;
  private uint m_stoneCost;
  private uint m_dreadstoneCost;
  private uint m_combatPointsDeductibleCost;

  // Constructor
  protected ShopItemData(string name, string icon = "") {
    m_name = name;
    m_icon = icon;
  }

  protected static string GetCategoryName(ShopData.Category category) {
    // Enum.GetName returns the matching member's identifier as text, or null when the value
    // matches no member.
    return Enum.GetName(typeof(ShopData.Category), category);
  }
}
