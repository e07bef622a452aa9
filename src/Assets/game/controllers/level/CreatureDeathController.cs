/*
 * On its first Update, it drops a tombstone if the creature calls for one, plays the despawn
 * effect, hands off children tagged to persist, and destroys the creature object.
 */
using UnityEngine;

public class CreatureDeathController : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		CreatureController ctrl = gameObject.GetComponent<CreatureController>();

		if (ctrl.Creature.DropTombstoneOnDeath)
		{
			DungeonTombstoneController.CreateTombstone(ctrl.Creature);
		}				

		// play death effect
		EffectController.Play(ctrl.Effects.AtDespawn, transform.position, transform.rotation);

		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>())
		{
			if (t.CompareTag("PersistEffectAfterCreatureDeath"))
			{
				EffectController.MoveObjectToChild(t);
			}
		}
		Destroy(gameObject);
	}
}
