/*
 * Fires a single projectile on every copy through an RPC, then blocks firing for
 * fireTimeoutDuration seconds. The cooldown starts inside RemoteFire, so each copy begins it when
 * the shot arrives, and Update counts it down. The red dot sight renderers are hidden on copies
 * that are not owned locally.
 */
using UnityEngine;

public class Disintegrator : AimableWeapon {

	public GameObject projectilePrefab;
	public Transform muzzle;

	public float projectileVelocity = 60.0f, projectileLifeTime = 5.0f;

	public int baseDamage = 1000;

	private float fireTimeout = 0.0f;
	public float fireTimeoutDuration = 2.5f;
	private bool canFire = true;

	public Renderer redDotSight;

	public Renderer redDotSightVisibility;

	protected override void Start () {
		base.Start ();
		if (!isLocal) {
			redDotSight.renderer.enabled = false;
			redDotSightVisibility.renderer.enabled = false;
		}
	}

	public override void FirePrimary (bool down) {
		base.FirePrimary (down);
		if (down && canFire) {
			BroadcastFire();
		}
	}

	protected override void Update () {
		base.Update();
		if (!canFire) {
			fireTimeout -= Time.deltaTime;
			canFire = fireTimeout <= 0.0f;
		}
	}

	[RPC]
	void RemoteFire(Vector3 position, Vector3 forward, NetworkMessageInfo info) {
		fireTimeout = fireTimeoutDuration;
		canFire = false;
		audio.Play();
		weaponParent.AddRecoil(-Vector3.forward * 200f);
		weaponParent.AddTorque(new Vector3(-100f, Random.Range(-80f, 80f), Random.Range(-80f, 80f)));

		DisintegratorProjectile proj = ((GameObject)Instantiate(projectilePrefab, position, Quaternion.LookRotation(forward))).GetComponent<DisintegratorProjectile>();

		// Subtracting the network delay from the start time lets late receivers advance the
		// projectile to where the sender's copy already is.
		proj.startTime = Time.time - (float)(Network.time - info.timestamp);
		proj.forward = forward;
		proj.velocity = projectileVelocity;
		proj.lifeTime = projectileLifeTime;

		proj.isLocal = isLocal;

		proj.parent = this;
		proj.damage = baseDamage;
		proj.parentPlayer = weaponParent.player;
	}

	void BroadcastFire() {
		networkView.RPC("RemoteFire", RPCMode.All, muzzle.position, transform.forward);
	}
}
