using UnityEngine;

/// <summary>
/// A disc that curves sideways by the roll it was fired with. On a hit the shooter's copy removes
/// every copy with Network.Destroy; the others fly on until then or until lifeTime ends.
/// </summary>
public class DiscProjectile : MonoBehaviour {

	public float startTime, velocity, sideAcceleration, lifeTime;
	public Vector3 origin, forward;
	public int damage;
	public bool isLocal;
	public DiscGun parent;
	public PlayerInput parentPlayer;

	void Update() {
		float t = Time.time - startTime;
		Vector3 side = Vector3.Cross(Vector3.up, forward).normalized;
		Vector3 position = origin + forward * velocity * t + side * (0.05f * sideAcceleration * t * t);
		RaycastHit hit;
		if (ProjectileFlight.MoveTo(transform, position, parent.hitLayers, out hit) && isLocal) {
			PlayerInput player = ProjectileFlight.Victim(hit, isLocal, parentPlayer);
			if (player != null) {
				player.DamagePlayer(parentPlayer, Weapon.WeaponType.DiscGun, transform.position, damage);
			}
			Network.Destroy(gameObject);
		} else if (t > lifeTime) {
			Destroy(gameObject);
		}
	}
}
