using System.Collections.Generic;

// CoreData's list of challenges.
public class Challenges
{
    public List<ChallengeData> challenges = new List<ChallengeData>();
}
