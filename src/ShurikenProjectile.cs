/*
 * Flies a shuriken on a falling arc from its starting point. On its first hit it damages the
 * victim, if there is one, boosts the thrower's focus and is destroyed; otherwise lifeTime ends
 * it.
 */
using UnityEngine;

public class ShurikenProjectile : MonoBehaviour {

	public float startTime, velocity, gravity, lifeTime;
	public int damage;
	public Vector3 forward;
	public Shuriken parent;
	public bool isLocal;
	public PlayerInput parentPlayer;

	private Vector3 origin;

	void Start() {
		origin = transform.position;
	}

	void Update() {
		float t = Time.time - startTime;
		// Straight flight along forward, minus the fall of half gravity times t squared. With
		// gravity 10, after t = 1 it sits 5 units below the straight line.
		Vector3 position = origin + forward * velocity * t + Vector3.down * 0.5f * gravity * t * t;
		RaycastHit hit;
		if (ProjectileFlight.MoveTo(transform, position, parent.hitLayers, out hit)) {
			PlayerInput player = ProjectileFlight.Victim(hit, isLocal, parentPlayer);
			if (player != null) {
				player.DamagePlayer(parentPlayer, Weapon.WeaponType.Shuriken, transform.position, damage);
				// The weapon is gone if its thrower died meanwhile.
				if (parent != null) {
					parent.BoostFocus();
				}
			}
			Destroy(gameObject);
		} else if (t > lifeTime) {
			Destroy(gameObject);
		}
	}
}
