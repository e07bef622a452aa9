using System.Collections.Generic;

// CoreData's list of boosts.
public class BoostData
{
  public List<Boost> boosts = new List<Boost>();
}
