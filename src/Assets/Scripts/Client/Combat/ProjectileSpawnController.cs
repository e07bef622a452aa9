/*
 * Spawns the rendered object for a simulated projectile and links the two; Awake publishes the
 * component through GameManager so other code can reach it.
 */
using UnityEngine;

public class ProjectileSpawnController : MonoBehaviour {

  void Awake() {
    GameManager.ProjectileSpawnController = this;
  }

  public ProjectileController CreateProjectileController(Projectile projectile, GameObject projectilePrefab, GameObject projectileHitEffect, float yOffset = .5f) {

    // Simulation positions are in hundredths of a world unit.
    Vector3 spawnLoc = new Vector3(projectile.Position.x / 100.0f, yOffset, projectile.Position.z / 100.0f);
    GameObject projectileObject = Instantiate(projectilePrefab, spawnLoc, Quaternion.identity) as GameObject;
    projectileObject.name = projectilePrefab.name;
    projectileObject.transform.parent = transform;
    ProjectileController projectileController = projectileObject.GetComponent<ProjectileController>();
    if (projectileController == null) {
      projectileController = projectileObject.AddComponent<ProjectileController>();
    }

    //set the hit effect
    projectileController.HitEffect = projectileHitEffect;

    // HitEffect and InitialYOffset are set before Projectile because the Projectile setter places
    // the object using InitialYOffset.
    projectileController.InitialYOffset = yOffset;
    projectileController.Projectile = projectile;


    if (projectileObject.GetComponent<AkGameObjectTracker>() == null) {
      projectileObject.AddComponent<AkGameObjectTracker>();
    }
    return projectileController;
  }
}
