/*
 * Flies a disintegrator shot in a straight line from where it stands at its first frame, at
 * velocity units per second counted from startTime. On its first hit it damages the victim that
 * ProjectileFlight.Victim picks, if there is one, and is destroyed; with no hit it is destroyed
 * once lifeTime seconds have passed.
 */
using UnityEngine;

public class DisintegratorProjectile : MonoBehaviour {

	public float startTime, velocity, lifeTime;
	public Vector3 forward;
	public int damage;
	public bool isLocal;
	public Disintegrator parent;
	public PlayerInput parentPlayer;

	private Vector3 origin;

	void Start() {
		// The origin is read at Start, so the shot must already be placed before its first frame.
		origin = transform.position;
	}

	void Update() {
		float t = Time.time - startTime;
		RaycastHit hit;
		if (ProjectileFlight.MoveTo(transform, origin + forward * velocity * t, parent.hitLayers, out hit)) {
			PlayerInput player = ProjectileFlight.Victim(hit, isLocal, parentPlayer);
			if (player != null) {
				player.DamagePlayer(parentPlayer, Weapon.WeaponType.Disintegrator, transform.position, damage);
			}
			Destroy(gameObject);
		} else if (t > lifeTime) {
			Destroy(gameObject);
		}
	}
}
