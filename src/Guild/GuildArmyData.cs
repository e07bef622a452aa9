using System.Collections.Generic;

// The creatures the player's guild holds in deposit, by type.
public class GuildArmyData
{
    public class GuildCreature
    {
        public string Type;
        public uint Deposited;
    }

    public List<GuildCreature> Creatures = new List<GuildCreature>();

    // Copies the other army's counts (a working copy the troop dialogs may change).
    public void Set(GuildArmyData other)
    {
        Creatures.Clear();
        if (other == null)
        {
            return;
        }
        foreach (GuildCreature creature in other.Creatures)
        {
            Creatures.Add(new GuildCreature { Type = creature.Type, Deposited = creature.Deposited });
        }
    }

    public uint GetCreatureDepositedCount(string type)
    {
        foreach (GuildCreature creature in Creatures)
        {
            if (creature.Type == type)
            {
                return creature.Deposited;
            }
        }
        return 0;
    }
}
