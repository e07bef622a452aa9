/*
 * Launches a dead creature upward and backward with random spin under gravity and no collisions.
 * Update then destroys it once it falls below ReapHeight.
 */
using UnityEngine;

public class CreatureFlingDeathController : MonoBehaviour
{
	public float ReapHeight = -20.0f;

	void Start()
	{
		SkinnedAnimation anim = gameObject.GetComponentInChildren<SkinnedAnimation>();

		if (anim != null)
		{
			anim.Play("Idle");
			anim.ShowMesh = true;
		}

		Rigidbody rb = gameObject.AddComponent<Rigidbody>();
		rb.useGravity = true;
		rb.detectCollisions = false;
		rb.velocity = new Vector3(0, 30, -10);
		rb.AddTorque(Random.Range(100, 290), Random.Range(100, 290), Random.Range(100, 290));
	}

	void Update()
	{
		if (gameObject.transform.position.y < ReapHeight)
		{
			Destroy(gameObject);
		}
	}
}
