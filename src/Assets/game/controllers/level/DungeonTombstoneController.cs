/*
 * Spawns a tombstone prefab where a creature dies, under one shared container created in Start.
 * The layout's grid decides whether a tombstone is added at that spot, and the prefab's controller
 * is then bound to it.
 */
using UnityEngine;

public class DungeonTombstoneController : MonoBehaviour
{
	static Transform m_tombstoneParent;

	void Start()
	{
		GameObject go = new GameObject("Tombstones");
		go.transform.parent = this.transform;
		go.transform.localPosition = Vector3.zero;
		// The container is stored statically, so Start must run before CreateTombstone, and a
		// later instance's Start replaces it.
		m_tombstoneParent = go.transform;
	}


	public static void CreateTombstone(Creature creature)
    {
		if(GameManager.Layout == null)
			return;
		
		// A null result means no tombstone was added, so nothing is spawned.
		Tombstone tombstone = GameManager.Layout.TombstoneGrid.TryAddTombstone(creature.Position);

		if (tombstone != null)
		{
			GameObject go = Instantiate(Resources.Load("Buildings/tombstone")) as GameObject;
			go.transform.parent = m_tombstoneParent;
			// Grid positions are scaled down by 100, so (250, 0, 400) becomes (2.5, 0, 4).
			go.transform.position = new Vector3(tombstone.Position.x, tombstone.Position.y, tombstone.Position.z) / 100f;

			// little bit of randomness so creatures walking across the grave don't all stop at the exact same point
			go.transform.position += new Vector3(Random.Range(-0.1f, 0.1f), 0, Random.Range(-0.1f, 0.1f));

			if (!DKQuality.s_useHalfSizedTextures)
			{
				BundleManager.ReplaceTexturesInPrefab(go);
			}

			TombstoneController tombstoneController = go.GetComponent<TombstoneController>();
			// A controller is added when the prefab has none, so the tombstone can always be
			// assigned.
			if (tombstoneController == null)
			{
				tombstoneController = go.AddComponent<TombstoneController>();
			}
			tombstoneController.Tombstone = tombstone;
		}
	}

}
