/// <summary>
/// Spawns one creature when the job finishes. A defensive creature appears only if its building is
/// built or damaged, and it wanders around that building. An offensive creature needs an active
/// combat manager and deploys at the building returned by OnWantRaidEntrance for entranceIndex. The
/// finished event fires only when a building was found, passing the creature, which may be null,
/// and the wave number.
/// </summary>
public class RaidSpawnJob : Job
{
    public delegate void RaidSpawnJobFinished(string type, Creature.TeamType team, Creature creature, Building building, int wave);

    public delegate Building GetRaidEntrance(int index);

    public override int Priority => 1;

    public override CreatureState CreatureState => CreatureState.None;

    public event RaidSpawnJobFinished OnRaidSpawnJobFinished;

    public event GetRaidEntrance OnWantRaidEntrance;

    public string creatureType
    {
        get;
        set;
    }

    public Building building
    {
        get;
        set;
    }

    public Creature.TeamType team
    {
        get;
        set;
    }

    public int entranceIndex
    {
        get;
        set;
    }

    public int tier
    {
        get;
        set;
    }

    public int wave
    {
        get;
        set;
    }

    protected override void OnFinish()
    {
        Building building = null;
        Creature creature = null;
        if (GameManager.CreatureManager != null)
        {
            if (team == Creature.TeamType.Defensive && (this.building.State == Building.BuildingState.Built || this.building.State == Building.BuildingState.Damaged))
            {
                building = this.building;
                // A zero job length places the creature directly; any other length uses the
                // dungeon spawn type.
                SpawnType spawnType = ((JobLengthMS == 0) ? SpawnType.ST_DUNGEON_PLACE : SpawnType.ST_DUNGEON_SPAWN);
                creature = GameManager.CreatureManager.SpawnCreature(creatureType, spawnType, building, team, tier);
                creature.WanderBuilding = this.building;
                creature.WanderTile = this.building.Tile;
            }
            else if (team == Creature.TeamType.Offensive && GameManager.CombatManager != null)
            {
                if (OnWantRaidEntrance != null)
                {
                    building = OnWantRaidEntrance(entranceIndex);
                }

                creature = GameManager.CreatureManager.SpawnCreature(creatureType, SpawnType.ST_ATTACKER_DEPLOY, building, team, tier);
            }
        }

        // Without a building the callback is skipped, so the spawner never learns of this
        // creature.
        if (building != null && OnRaidSpawnJobFinished != null)
        {
            OnRaidSpawnJobFinished(creatureType, team, creature, building, wave);
        }
    }
}
