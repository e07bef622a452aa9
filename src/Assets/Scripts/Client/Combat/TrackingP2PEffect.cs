/*
 * Keeps a point-to-point particle effect aimed at a building or creature. Start resolves the
 * target's controller object once. Each frame, Update turns the particle system toward that object
 * and stretches the particles to span the gap.
 */
using UnityEngine;

public class TrackingP2PEffect : MonoBehaviour {
  public IDungeonObject Target;
  public Vector3 Origin;
  public Vector3 Offset;

  ParticleSystem m_particleSystem;
  ParticleSystemRenderer m_particleRenderer;

  GameObject m_targetObject;

	// Use this for initialization
	void Start () {
    m_particleSystem = GetComponentInChildren<ParticleSystem>();
    m_particleRenderer = m_particleSystem.GetComponent<ParticleSystemRenderer>();
    Building building = Target as Building;
    Creature creature = Target as Creature;
    if (building != null && building.BuildingController != null) {
      m_targetObject = building.BuildingController.gameObject;
    } else if (creature != null && creature.CreatureController != null) {
      m_targetObject = creature.CreatureController.gameObject;
    }
	}
	
	// Update is called once per frame
	void Update () {
    if (m_particleSystem != null && m_particleRenderer != null &&
        Target != null && m_targetObject) {
      Vector3 target = m_targetObject.transform.position + Offset;
      m_particleSystem.transform.LookAt(target);
      m_particleSystem.transform.localRotation *= Quaternion.Euler(0, 180, 0);
      // The length comes from the fixed Origin, not from the effect's own position: an Origin of
      // (0,0,0) and a target at (3,4,0) give a lengthScale of 5.
      float dist = Vector3.Distance(Origin, target);
      m_particleRenderer.lengthScale = dist;
    }
	}
}
