/*
 * A grenade launcher: a primary press on a ready launcher sends a RemoteFire RPC to all peers.
 * Each peer spawns a NadeProjectile with the same start position and velocity and starts the
 * fireTimeoutDuration cooldown that Update counts down.
 */
using UnityEngine;

public class NadeLauncher : Weapon
{
	public GameObject nadePrefab;
	public Transform muzzle;
	public float projectileSpeed = 40f;
	public float fireTimeoutDuration = 1.5f;
	private float fireTimeout;
	private bool canFire = true;

	public override void FirePrimary(bool down)
	{
		base.FirePrimary(down);
		if (down && canFire)
			BroadcastFire();
	}

	protected override void Update()
	{
		base.Update();
		if (!canFire)
		{
			fireTimeout -= Time.deltaTime;
			canFire = fireTimeout <= 0;
		}
	}

	[RPC]
	void RemoteFire(Vector3 position, Vector3 velocity, NetworkMessageInfo info)
	{
		// The cooldown starts here, on each peer that receives the shot, rather than in
		// FirePrimary.
		fireTimeout = fireTimeoutDuration;
		canFire = false;
		audio.Play();

		weaponParent.AddRecoil(Vector3.back * 300f + Vector3.up * 20);
		weaponParent.AddTorque(Vector3.left * 200f);

		NadeProjectile projectile = ((GameObject)Instantiate(nadePrefab, position, Quaternion.identity)).GetComponent<NadeProjectile>();
		// Backdated by the message's age, so receiving copies of the grenade start where the
		// sender's copy already is.
		projectile.currentTime = Time.time - (float)(Network.time - info.timestamp);
		projectile.velocity = velocity;
		projectile.isLocal = isLocal;
		projectile.parentPlayer = weaponParent.player;
	}

	private void BroadcastFire()
	{
		Vector3 horizontalSpeed = weaponParent.player.GetVelocity();
		// Keeps only the horizontal part of the player's velocity; the 5 units of upward velocity
		// give every shot a lob.
		horizontalSpeed.y = 0;
		networkView.RPC("RemoteFire", RPCMode.All, muzzle.position, transform.forward * projectileSpeed + horizontalSpeed + Vector3.up * 5);
	}
}
