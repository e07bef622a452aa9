public class DefenseRaidSummary
{
	public string raid_name;
	public uint total_gold_reward;      // Gold this Raid rewards regardless of success
	public uint total_stone_reward;     // Stone this Raid rewards regardless of success
	public uint total_dreadstone_reward; // dreadstone this Raid rewards regardless of success
	public uint total_gem_reward;       // gems this Raid rewards regardless of success
			
	public DefenseRaidSummary (dkprotocol.PVEDefenseRaidSummary msg)
	{
		raid_name = msg.raid_name;
		total_gold_reward = msg.gold;
		total_stone_reward = msg.stone;
		total_dreadstone_reward = msg.dreadstone;
		total_gem_reward = msg.gem;
	}
	
	public DefenseRaidSummary (string raidName, uint goldReward, uint stoneReward) 
	{
		raid_name = raidName;
		total_gold_reward = goldReward;
		total_stone_reward = stoneReward;
	}
	
	public override string ToString()
	{
		string s = raid_name;
		s += ", " + total_gold_reward.ToString();
		s += ", " + total_stone_reward.ToString();
		return s;
	}
}
