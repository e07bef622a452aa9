/*
 * A creature grid filled from the guild creature list, whose buttons also report cancel clicks
 * through CreatureCancelClicked.
 */
using dkprotocol;
using System;
using UnityEngine;

public class GuildCreatureGrid : CreatureGrid
{
    public Action<GuildCreatureGridButton> CreatureCancelClicked;

    protected override void InitializeButtons()
    {
        m_buttons.Clear();

        DkUtil.PopulateGrid<string, CreatureGridButton>( MinionGrid.Grid.transform, ButtonPrefab, GameManager.CoreData.guild_variables.guild_creatures,
            ( button, value, valueIdx ) => InitializeButton( button, value, valueIdx ) );
        // Repositioning and marking the parent changed let the NGUI layout pick up the new
        // children.
        MinionGrid.Grid.Reposition();
        NGUITools.MarkParentAsChanged( MinionGrid.Grid.gameObject );

        foreach ( CreatureGridButton itr in m_buttons )
        {
            GuildCreatureGridButton guildButton = itr as GuildCreatureGridButton;
            // Each button's cancel goes through OnCreatureCancelClicked, which reads
            // CreatureCancelClicked at call time, so listeners assigned later still get it.
            guildButton.OnCancel = OnCreatureCancelClicked;
        }
    }

    private void OnCreatureCancelClicked( GuildCreatureGridButton button )
    {
        if ( CreatureCancelClicked != null )
        {
            CreatureCancelClicked( button );
        }
    }
}
