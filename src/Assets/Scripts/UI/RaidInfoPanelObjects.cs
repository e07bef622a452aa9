/*
 * Serializable bundle of raid info panel widgets, so one inspector field holds the start button,
 * plunder display, name label and icons.
 */
using System;
using UnityEngine;

[Serializable]
public class RaidInfoPanelObjects
{
	public Collider StartRaidButtonCollider;
	public GameObject StartRaidLockedIcon;
	public GameObject StartRaidButton;
	public UILabel StartRaidButtonLabel;

	public UILabel AvailablePlunderLabel;
	public UIResourceDisplay AvailablePlunder;
	public UILabel RaidNameLabel;
	public UISprite Icon;
	public UISprite ImmortalIcon;
	public GameObject ResourcesRoot;
}
