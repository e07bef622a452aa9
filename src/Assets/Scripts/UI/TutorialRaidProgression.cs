/*
 * Holds the ordered list of raids for the tutorial raid progression.
 */
using System.Collections.Generic;

public class TutorialRaidProgression
{
	public List<PVERaid> raid_progression;
}
