/*
 * A grid button for guild creatures that shows queued and remaining counts and starts with its
 * cancel button hidden.
 */
using System;
using UnityEngine;

public class GuildCreatureGridButton : CreatureGridButton
{
    public UILabel InQueueText;
    public UILabel InDungeonText;
	public GameObject CancelButton;

    public Action<GuildCreatureGridButton> OnCancel;

	void Start() 
	{
		CancelButton.SetActive( false );
	}

	void Update() 
	{
	
	}
	
	public void SetCreatureCountInQueue( uint count )
	{
		if ( InQueueText != null )
			InQueueText.text = count.ToString();
	}

	public void SetCreatureCountBottomLabel( uint count )
	{
		if ( InDungeonText != null )
			InDungeonText.text = StringTables.Guild[ "CREATURES_LEFT", count.ToString() ];
	}

    /// <summary>
    /// Fires Clicked at once without creating a pending touch, so the base hold-to-summon repeat
    /// never starts and release has nothing to do.
    /// </summary>
    public override void OnClick()
    {
        if ( Clicked != null )
            Clicked( this );
    }

    public override void OnRelease() { }

    private void OnCancelClicked()
    {
        if ( OnCancel != null )
        {
            OnCancel( this );
        }
    }
}
