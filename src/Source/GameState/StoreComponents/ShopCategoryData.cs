/*
 * Shop entry for a whole store category, named after its enum value, that can carry tutorial
 * sequences exposed as its purchase tutorial sequences.
 */
using System.Collections.Generic;

public class ShopCategoryData : ShopItemData
{
  private ShopData.Category m_category;
  private List<TutorialSequenceID> m_tutorialSequences = new List<TutorialSequenceID>();

  public ShopCategoryData(ShopData.Category category, string icon) :
    base(category.ToString(), icon)
  {
    m_category = category;
  }

  public ShopCategoryData(ShopData.Category category, string icon, List<TutorialSequenceID> tutorialSequences) :
    this(category, icon)
  {
    // Copies the given sequences into this item's own list, which the property returns directly.
    m_tutorialSequences.AddRange(tutorialSequences);
  }

  public ShopData.Category Category
  {
    get
    {
      return m_category;
    }
  }

  public override List<TutorialSequenceID> PurchaseTutorialSequences
  {
    get
    {
      return m_tutorialSequences;
    }
  }
}
