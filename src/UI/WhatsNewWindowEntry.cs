using UnityEngine;

// One entry of the What's-new window: icon, title and description of a new feature.
public class WhatsNewWindowEntry : MonoBehaviour
{
	public UISprite Icon;
	public UILabel TitleLabel;
	public UILabel DescriptionLabel;

	public static void Populate(WhatsNewWindowEntry entry, CoreData.WhatsNewEntry data, int index)
	{
		entry.Icon.spriteName = data.icon;
		entry.TitleLabel.text = StringTables.Ui[data.title];
		entry.DescriptionLabel.text = StringTables.Ui[data.desc];
	}
}
