using UnityEngine;

/// <summary>
/// Steps from currentTime up to now under gravity. It sticks where it hits the level, and bursts
/// on touching another player or when the fuse runs out.
/// </summary>
public class NadeProjectile : MonoBehaviour {

	public float currentTime;
	public Vector3 velocity;
	public bool isLocal;
	public PlayerInput parentPlayer;
	public int hitLayers = (1 << 0) | (1 << 9);

	private const float step = 0.02f, fuse = 2f, radius = 5f;
	private float fuseStart;
	private bool stopped;

	void Start() {
		fuseStart = currentTime;
	}

	void Update() {
		while (currentTime + step <= Time.time) {
			currentTime += step;
			if (Step() || currentTime - fuseStart >= fuse) {
				Burst();
				return;
			}
		}
	}

	// True when it touches another player.
	bool Step() {
		if (stopped) {
			return false;
		}
		velocity += Vector3.down * 9.81f * step;
		RaycastHit hit;
		if (!ProjectileFlight.MoveTo(transform, transform.position + velocity * step, hitLayers, out hit)) {
			return false;
		}
		transform.position = hit.point;
		PlayerInput player = Hitbox.GetPlayerInstance(hit);
		if (player != null && player != parentPlayer) {
			return true;
		}
		velocity = Vector3.zero;
		stopped = true;
		return false;
	}

	void Burst() {
		if (isLocal) {
			foreach (PlayerInput player in (PlayerInput[])FindObjectsOfType(typeof(PlayerInput))) {
				if (player != parentPlayer && !player.dead && Vector3.Distance(player.transform.position, transform.position) < radius) {
					player.DamagePlayer(parentPlayer, Weapon.WeaponType.NadeLauncher, transform.position, 60);
				}
			}
		}
		Destroy(gameObject);
	}
}
