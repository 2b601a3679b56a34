/*
 * A throwing-star weapon driven by a focus value that rises when other living players are near or
 * when BoostFocus is called. Focus drains over time otherwise, tints the weapon and speeds up
 * fire. Primary shots are counted in projectilesFired, which is serialized to peers; every copy
 * then spawns its own projectiles from that counter, spaced by minTimeBetweenProjectiles.
 * Secondary sends a RemoteBurst RPC that fans out a spread of projectiles on all peers and resets
 * focus to zero.
 */
using UnityEngine;

public class Shuriken : Weapon
{
	private const float minAudioPitch = 1f;
	private const float maxAudioPitch = 1.2f;

	public GameObject projectilePrefab;
	public float projectileVelocity = 40f;
	public float projectileGravity = 3f;
	public float projectileLifetime = 5f;
	public int baseDamage = 15;

	private bool canFire = true;
	public float maxTimeout = 0.8f;
	public float minTimeout = 0.2f;
	public float burstTimeout = 1.5f;
	public float fireTimeout;

	public int minBurstCount = 3;
	public int maxBurstCount = 10;
	public float burstSpread = 2;

	private float focus;
	public float focusDrain = 0.33f;
	public float focusGain = 0.33f;
	private float focusFortificationTimeout;
	private bool focusFortificated;
	public float focusFortificationDuration = 0.5f;

	private bool canSpawnProjectile = true;
	public float minTimeBetweenProjectiles = 0.1f;
	public int maxQueuedProjectiles = 5;

	public float projectileTimeout;
	private int handledProjectiles;
	private int projectilesFired;

	public Renderer weaponRenderer;
	public Color defaultColor;
	public Color focusColor;

	public float playerRangingFocusGain = 0.1f;
	public float playerRangingRange = 10;
	public float playerRangingInterval = 0.5f;
	private float playerRangingTime;

	protected override void Update()
	{
		if (isLocal)
		{
			playerRangingTime += Time.deltaTime;
			// Every playerRangingInterval seconds, each other living player within
			// playerRangingRange adds playerRangingFocusGain and holds focus from draining for one
			// interval.
			if (playerRangingTime > playerRangingInterval)
			{
				playerRangingTime = 0;

				PlayerInput[] otherPlayers = (PlayerInput[])FindObjectsOfType(typeof(PlayerInput));
				foreach (PlayerInput player in otherPlayers)
				{
					if (!player.isLocal && !player.dead && Vector3.Distance(player.transform.position, weaponParent.player.transform.position) < playerRangingRange)
					{
						focus += playerRangingFocusGain;
						focusFortificated = true;
						focusFortificationTimeout = playerRangingInterval;
					}
				}
			}
		}

		if (focusFortificated)
		{
			focusFortificationTimeout -= Time.deltaTime;
			focusFortificated = focusFortificationTimeout > 0;
		}
		else
		{
			// Focus that is not being held drains toward zero at focusDrain per second.
			focus = Mathf.MoveTowards(focus, 0f, focusDrain * Time.deltaTime);
		}

		weaponRenderer.material.SetColor("_Color", Color.Lerp(defaultColor, focusColor, focus));

		if (!canFire)
		{
			fireTimeout -= Time.deltaTime;
			canFire = fireTimeout <= 0;
		}
		else
		{
			if (isLocal && firePrimary)
			{
				projectilesFired++;
				// Higher focus shortens the cooldown: focus 0.5 gives Lerp(0.8, 0.2, 0.5) = 0.5 s
				// with defaults.
				fireTimeout = Mathf.Lerp(maxTimeout, minTimeout, focus);
				canFire = false;
				weaponParent.AddRecoil(Vector3.forward * 100);
			}
			else if (isLocal && fireSecondary)
			{
				// Burst size grows with focus: focus 0.2 gives Lerp(3, 10, 0.2) = 4.4, rounded to
				// 4.
				BroadcastBurst(Mathf.RoundToInt(Mathf.Lerp(minBurstCount, maxBurstCount, focus)));
				canFire = false;
				fireTimeout = burstTimeout;
				weaponParent.AddRecoil(Vector3.forward * 500);
			}
		}

		if (!canSpawnProjectile)
		{
			projectileTimeout -= Time.deltaTime;
			canSpawnProjectile = projectileTimeout <= 0;
		}
		else
		{
			// Spawns at most one queued projectile per minTimeBetweenProjectiles, so a backlog of
			// fired shots is released one at a time.
			if (handledProjectiles < projectilesFired)
			{
				SpawnProjectile(transform.position, transform.forward, Time.time, true);
				handledProjectiles++;
				canSpawnProjectile = false;
				projectileTimeout = minTimeBetweenProjectiles;
			}
		}
	}

	private void SpawnProjectile(Vector3 position, Vector3 direction, float startTime, bool sound)
	{
		ShurikenProjectile projectile = ((GameObject)Instantiate(projectilePrefab, position, Quaternion.LookRotation(direction, Vector3.up))).GetComponent<ShurikenProjectile>();
		projectile.startTime = startTime;
		projectile.velocity = projectileVelocity;
		projectile.gravity = projectileGravity;
		projectile.lifeTime = projectileLifetime;
		projectile.damage = baseDamage;
		projectile.forward = direction;
		projectile.parent = this;
		projectile.isLocal = isLocal;
		projectile.parentPlayer = weaponParent.player;
		if (sound) {
			audio.pitch = Mathf.Lerp(minAudioPitch, maxAudioPitch, focus);
			audio.Play();
		}
	}

	protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		int fired = projectilesFired;

		if (stream.isWriting)
		{
			fired = projectilesFired;
			stream.Serialize(ref fired);
		}
		else
		{
			stream.Serialize(ref fired);
			projectilesFired = fired;
		}

		// Keeps at most maxQueuedProjectiles pending by skipping the oldest, so a large jump in
		// the synced count does not spawn a long stream of stale shots.
		if (projectilesFired - handledProjectiles > maxQueuedProjectiles)
		{
			handledProjectiles = projectilesFired - maxQueuedProjectiles;
		}
	}

	public void BoostFocus()
	{
		float originalFocus = focus;
		focus = Mathf.Clamp01(focus + focusGain);
		focusFortificated = true;
		focusFortificationTimeout = focusFortificationDuration;
		// Shortens the running cooldown by how much the gain lowers the per-shot timeout: raising
		// focus from 0 to 0.33 cuts 0.8 − 0.602 = 0.198 s.
		float timeout = Mathf.Lerp(maxTimeout, minTimeout, originalFocus) - Mathf.Lerp(maxTimeout, minTimeout, focus);
		fireTimeout -= timeout;
	}

	[RPC]
	private void RemoteBurst(Vector3 position, Vector3 direction, int count, NetworkMessageInfo info)
	{
		focus = 0;
		count = Mathf.Clamp(count, minBurstCount, maxBurstCount);
		// Backdated by the message's age, so receivers start the burst in step with the sender.
		float startTime = Time.time - (float)(Network.time - info.timestamp);
		// Projectiles are spread burstSpread degrees apart in yaw, centred on the aim: 5
		// projectiles at 2 degrees go from −4 to +4.
		float leftAngle = (count - 1) * burstSpread * 0.5f;
		Quaternion rotation = Quaternion.LookRotation(direction);
		Vector3 angles = rotation.eulerAngles;
		angles.y -= leftAngle;
		audio.pitch = minAudioPitch * 0.5f;
		audio.Play();
		for (int i = 0; i < count; i++)
		{
			SpawnProjectile(position, Quaternion.Euler(angles) * Vector3.forward, startTime, false);
			angles.y += burstSpread;
		}
	}

	private void BroadcastBurst(int count)
	{
		networkView.RPC("RemoteBurst", RPCMode.All, transform.position, transform.forward, count);
	}
}
