/*
 * Wraps an NGUI popup list with an arrow that flips while open, optional dropdown audio, and a
 * selection-changed event. The popup is toggled by sending it OnClick. After each toggle,
 * UpdateArrow mirrors the open state into the arrow's vertical scale and the audio component.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DropDownControl : MonoBehaviour 
{
	public event Action<string> OnSelectionChangeDelegate;

	public UIPopupList DropDown;
	public GameObject OpenCloseButton;
	public UISprite DropDownArrowIcon;

	public UISprite SelectionBackground;
	public UILabel SelectionLabel;

	[HideInInspector]
	public bool hasDropDownAudio = false;
	[HideInInspector]
	public UIDropDownAudioEvent DropDownAudio;
	
	void Start()
	{
		// Try to find an audio component for the dropdown
		DropDownAudio = GetComponentInChildren<UIDropDownAudioEvent>();
		// Audio is optional; this flag is checked before each use of DropDownAudio.
		hasDropDownAudio = (DropDownAudio != null) ? true : false;
		
		if ( SelectionBackground != null )
			DropDown.backgroundWidth = SelectionBackground.transform.localScale.x;
	}
	
	void OnEnable()
	{
		UpdateArrow();
	}
	
	public void PopulateList( List<string> items, string defaultSelection = null )
	{
		DropDown.items = items;
		
		if( OpenCloseButton != null )
			OpenCloseButton.SetActive( DropDown.items != null && DropDown.items.Count > 1 );
		
		if( DropDown.items != null && DropDown.items.Count > 0 )
		{
			// Falls back to the first item when the default is null or absent; an empty or null
			// list leaves the selection unchanged.
			DropDown.selection = (defaultSelection != null && DropDown.items.Contains(defaultSelection)) ? defaultSelection : DropDown.items[0];
		}
	}
	
	public string GetSelection()
	{
		return DropDown.selection;
	}
	
	private void OnDropDownClick()
	{
		DropDown.gameObject.SendMessage("OnClick");
		UpdateArrow();
	}
	
	public void CloseDropdown()
	{
		DropDown.ClosePopup();
		UpdateArrow();
	}
	
	private void OnSelectionChange()
	{
		if( DropDown.isOpen )
		{
			// A pick made from the open list closes it by toggling, so the arrow and audio state
			// follow. The delegate fires whether or not the list was open.
			DropDown.gameObject.SendMessage("OnClick");
			if( hasDropDownAudio )
				DropDownAudio.OnSelectClicked();
			UpdateArrow();
		}
		
		if( OnSelectionChangeDelegate != null )
			OnSelectionChangeDelegate( DropDown.selection );
	}
	
	private void UpdateArrow()
	{
		Vector3 ptScale = new Vector3(DropDownArrowIcon.transform.localScale.x,
			DropDownArrowIcon.transform.localScale.y,DropDownArrowIcon.transform.localScale.z);
		
		if( DropDown.isOpen )
		{
			if (hasDropDownAudio)
				DropDownAudio.isExpanded = true;
			// Negative y flips the arrow vertically while open. Using Abs in both branches means
			// repeated calls give the same result.
			ptScale.y = -Mathf.Abs(ptScale.y);
		}
		else
		{
			if (hasDropDownAudio)
				DropDownAudio.isExpanded = false;
			ptScale.y = Mathf.Abs(ptScale.y);
		}
		DropDownArrowIcon.transform.localScale = ptScale;
	}
}
