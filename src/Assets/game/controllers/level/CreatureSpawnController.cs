/*
 * Creates the scene objects for the creatures that the CreatureManager spawns. Awake makes a new
 * manager and subscribes to its CreatureSpawned event. In a PvP raid, Start first fills per-type
 * pools with inactive copies of the army creatures, then starts the manager and the OnStart hook.
 * A deploy spawn takes a pooled object; other spawns instantiate a prefab. Each spawned object
 * then gets a CreatureController and, depending on game state, a health bar.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreatureSpawnController : MonoBehaviour
{
    public Vector3 shieldIconOffset = new Vector3(0f, 1.4f, 0f);
    /// <summary>
    /// Filled under each army entry's creature name; CreateCreatureObject reads it by the
    /// creature's StrippedType.
    /// </summary>
    public Dictionary<string, List<GameObject>> m_creatureFactory = new Dictionary<string, List<GameObject>>();

    void Awake()
    {
        // Done in Awake so the manager and the handler exist before Start runs OnStart, which may
        // spawn.
        GameManager.CreatureManager = new CreatureManager();
		GameManager.CreatureManager.CreatureSpawned += CreateCreatureObject;
    }

    void Start()
	{			
		if (DkUtil.IsCurrentGameState<PvpRaidState>() && GameManager.CurrentPlayer != null && GameManager.CurrentPlayer.army != null && GameManager.CurrentPlayer.army.army_list != null)
		{
			foreach (ArmyData.ArmyCreature creature in GameManager.CurrentPlayer.army.army_list )
			{
				GameObject creatureObject = BundleManager.LoadCreature( DkUtil.StripPrefabName(creature.creature) );

				if (creatureObject != null)
				{	
					if (!m_creatureFactory.ContainsKey(creature.creature))
					{
						m_creatureFactory.Add(creature.creature, new List<GameObject>());
					}
					List<GameObject> pool = m_creatureFactory[creature.creature];

					// One inactive copy per army unit: a count of 4 gives four pooled objects.
					for (int i = 0; i < creature.count; ++i)
					{
						GameObject instantiatedCreature = (Instantiate(creatureObject)) as GameObject;
						instantiatedCreature.name = creature.creature;
						instantiatedCreature.SetActive(false);
						pool.Add(instantiatedCreature);
					}
				}
			}
		}

		// Runs after the pools are filled, so deploys made from here on can draw from them.
		GameManager.CreatureManager.OnStart();
		OnStart();
	}

    protected virtual void OnStart()
    {
    }

	void Update()
	{
	}

	/// <summary>
	/// Handler for CreatureSpawned: finds or builds the object, then binds the creature to a
	/// controller.
	/// </summary>
	void CreateCreatureObject(Creature creature, SpawnType spawnType, bool audio, bool vfx, Building spawnAtBuilding)
	{
		GameObject go = null;

		if (spawnType == SpawnType.ST_DEPLOY)
		{
			List<GameObject> creatureArray = null;
			m_creatureFactory.TryGetValue(creature.StrippedType, out creatureArray);
			// Pooled objects are taken from the front and removed, so each one is used once. A
			// missing or empty pool falls through to instantiation.
			if (creatureArray != null && creatureArray.Count > 0)
			{
				go = creatureArray[0];
				if (go != null)
				{
					go.SetActive(true);
					creatureArray.RemoveAt(0);
				}
			}
		}

		// skinned variant of the same creature
		if (go == null)
		{
			string skinnedPrefix = null;

			// An attacker deploy during a defense raid that has a model suffix tries a skinned
			// prefab named type plus suffix.
			if (spawnType == SpawnType.ST_ATTACKER_DEPLOY && GameManager.DefenseRaid != null && !string.IsNullOrEmpty(GameManager.DefenseRaid.model_suffix))
			{
				skinnedPrefix = creature.StrippedType + GameManager.DefenseRaid.model_suffix;
			}

			ScheduledEventData.ScheduledEvent currEvent = BundleManager.CurrentEventForCreatureModels;
			if (currEvent != null)
			{
				// The current event can force the displayed tier when its force_tier is zero or
				// more.
				if ((currEvent.creature_models.ContainsKey(creature.StrippedType)) && (currEvent.creature_models[creature.StrippedType].force_tier >= 0))
				{
					creature.DisplayTier = currEvent.creature_models[creature.StrippedType].force_tier;
				}
			}

			GameObject prefab = null;
			if (!string.IsNullOrEmpty(skinnedPrefix))
			{
				prefab = BundleManager.LoadCreature(skinnedPrefix);
				// A skin resets the display tier to 0 and overrides any event tier, even if the
				// skinned load fails.
				creature.DisplayTier = 0;
			}

			// Falls back to the plain type when no skin applies or the skinned load returned null.
			if (prefab == null)
			{
				prefab = BundleManager.LoadCreature(creature.StrippedType);
			}
			
			if (prefab != null)
			{
				go = Instantiate(prefab) as GameObject;
				go.name = creature.Type;
			}
			else
			{
				// With no prefab, an invisible cube is made so the steps below have an object, and
				// the network client is shut down.
				go = GameObject.CreatePrimitive(PrimitiveType.Cube);
				go.name = creature.Type;
				go.renderer.enabled = false;
				ClientNet.Shutdown();
			}
		}

		// Parenting under this controller lets DestroyAllControllers remove every creature object.
		go.transform.parent = this.transform;

		CreatureController creatureController = go.GetComponent<CreatureController>();
		if (creatureController == null)
		{
			creatureController = go.AddComponent<CreatureController>();
		}

		creatureController.SetCreature(creature);
		creatureController.PlaySpawnEffects(audio, vfx);

        StatusListener statusListener = go.GetComponentInChildren<StatusListener>();
	    // A positive display_status is cast to a StatusFlag and shown as an override.
	    if (statusListener != null && creature.CreatureData.display_status > 0)
	    {
	        statusListener.AddStatusEffectOverride(go, (StatusFlag)creature.CreatureData.display_status);
	    }

        // In raids and replays every creature gets a health bar, and in replays it is billboarded.
        // Elsewhere, only guild defenders get one.
        if (DkUtil.IsCurrentGameState<PvpRaidState>() || DkUtil.IsCurrentGameState<PvpReplayState>())
        {
            HealthBarController healthBar = HealthBarPanelController.AttachToCreature(creatureController);

            if (DkUtil.IsCurrentGameState<PvpReplayState>())
            {
                healthBar.FloatingController.Billboard = true;
            }
        }
        else if (spawnType == SpawnType.ST_GUILD_DEFENDER)
        {
            HealthBarPanelController.AttachToCreature(creatureController);
        }
        
	}

	protected void DestroyAllControllers()
	{
		foreach (Transform child in transform)
		{
			Destroy(child.gameObject);
		}
	}
}
