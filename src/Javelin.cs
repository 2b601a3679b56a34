/*
 * A melee-and-throw weapon: holding secondary charges a throw, and releasing it after chargeTime
 * sends the javelin along a ballistic path computed from a shared start time, while primary stabs
 * players in a cone in front. Throws, landings and pickups go out as RPCs to every peer, so all
 * copies move the same way. Only the local owner's copy raycasts, deals damage and decides when to
 * land or be picked up. The flying and onGround flags carry the state: held, then flying, then on
 * the ground, then back in hand through RemotePickup.
 */
using UnityEngine;
using System.Collections.Generic;

public class Javelin : Weapon
{
	public ParticleSystem impactParticles;
	private Vector3 direction = Vector3.forward;
	public float speed = 40f;
	private bool canThrow = true;
	public float throwCooldown = 1f;
	public float stabCooldown = 0.7f;
	public float stabRange = 4f;
	public int baseDamage = 40;
	/// <summary>
	/// Minimum cosine between the javelin's forward and a stab target; 0.7 is a cone of roughly 45
	/// degrees to each side.
	/// </summary>
	public float cosAngle = 0.7f;
	public float slowRange = 10f;
	public float slowDuration = 5;
	public float slowMultiplier = 0.5f;
	public AudioClip throwSound;

	private bool flying;
	private bool chargingThrow;
	private float throwTimeout;
	private float stabTimeout;
	public float chargeTime = 0.5f;
	private float chargeTimeout;

	private Vector3 throwDirection = Vector3.forward;
	private Vector3 throwOrigin = Vector3.zero;
	public float flightSpeed = 70f;
	public float flightGravity = 10f;
	public int throwDamage = 70;
	private float flightStartTime;

	public float respawnTime = 10f;
	private float respawnTimeout;

	private Vector3 oldFlightPosition = Vector3.zero;
	private bool onGround;
	/// <summary>
	/// Players the current throw may still damage; a hit removes the player, so one throw damages
	/// each player at most once.
	/// </summary>
	private List<PlayerInput> undamagedPlayers = new List<PlayerInput>();

	protected override void Start()
	{
		base.Start();
	}

	private void Update()
	{
		visibleCrosshair = false;

		// Stabbing and throwing need the javelin in hand, the stab cooldown spent and no throw
		// being charged.
		bool canStab = !flying && !onGround && stabTimeout <= 0 && !chargingThrow;
		if (!canStab)
			stabTimeout -= Time.deltaTime;
		canThrow = canStab;

		if (!chargingThrow && fireSecondary && canThrow)
		{
			chargingThrow = true;
			chargeTimeout = 0;
		}

		if (chargingThrow)
		{
			weaponParent.AddRecoil(Vector3.back * 30f + Vector3.up * 20f + Vector3.right * 15f);

			chargeTimeout += Time.deltaTime;
			// Releasing secondary before chargeTime (0.5 s by default) only cancels the charge; a
			// throw needs a full charge on the owner's copy.
			bool hasChargedFully = chargeTimeout > chargeTime;
			visibleCrosshair = hasChargedFully;
			if (!fireSecondary)
			{
				chargingThrow = false;

				if (hasChargedFully && isLocal)
					BroadcastThrow();
			}
		}

		if (firePrimary)
		{
			if (canStab)
			{
				weaponParent.AddRecoil(Vector3.forward * 3000f);
				stabTimeout = stabCooldown;
				audio.PlayOneShot(throwSound);
				if (isLocal)
				{
					UpdatePlayerList();

					foreach (PlayerInput player in undamagedPlayers)
						if (!player.isLocal)
						{
							Vector3 targetDirection = player.transform.position - transform.position;
							float cos = Vector3.Dot(targetDirection.normalized, transform.forward);
							// A target counts when it lies within stabRange and inside the
							// cosAngle cone around the javelin's forward.
							if (cos > cosAngle && targetDirection.magnitude < stabRange)
							{
								player.Pushback(transform.forward * 10f);
								player.DamagePlayer(weaponParent.player, WeaponType.Javelin, transform.position, baseDamage);
							}
						}
				}
			}
		}

		if (flying)
		{
			// Position is a closed-form function of time since the throw, origin +
			// direction·flightSpeed·t − up·flightGravity·t², so peers agree without syncing it; at
			// t = 1 s with defaults the javelin is 70 units along the throw and 10 units lower.
			float dt = Time.time - flightStartTime;
			oldFlightPosition = transform.position;
			transform.position = throwOrigin + throwDirection * flightSpeed * dt + Vector3.down * flightGravity * Mathf.Pow(dt, 2f);

			Vector3 flightDirection = transform.position - oldFlightPosition;

			transform.rotation = Quaternion.LookRotation(flightDirection, transform.up);
			transform.RotateAround(transform.forward, 180f * Time.deltaTime);

			if (isLocal)
			{
				RaycastHit hitInfo;
				// Casts over exactly the distance moved this frame, starting 1.5 units ahead of
				// the previous position, so the travelled segment is checked without gaps.
				Ray ray = new Ray(oldFlightPosition + transform.forward * 1.5f, flightDirection.normalized);
				if (Physics.Raycast(ray, out hitInfo, flightDirection.magnitude, hitLayers))
				{
					PlayerInput hitPlayer = Hitbox.GetPlayerInstance(hitInfo);
					if (hitPlayer != null)
					{
						if (undamagedPlayers.Contains(hitPlayer) && !hitPlayer.dead)
						{
							hitPlayer.DamagePlayer(weaponParent.player, WeaponType.Javelin, transform.position - throwDirection, throwDamage);
							undamagedPlayers.Remove(hitPlayer);
						}
					}
					else
					{
						// Hitting anything that is not a player ends the flight on every peer.
						BroadcastLand(hitInfo.point);
					}
				}
			}
		}

		// The owner picks the javelin back up by walking within 3 units of it.
		if (isLocal && onGround && Vector3.Distance(weaponParent.player.transform.position, transform.position) < 3f)
			BroadcastPickup();

		if (flying || onGround)
		{
			// respawnTimeout is reset in RemoteThrow and counts both flight and time on the
			// ground, so after respawnTime seconds the javelin returns to hand even if it never
			// lands.
			respawnTimeout += Time.deltaTime;
			if (respawnTimeout > respawnTime && isLocal)
				BroadcastPickup();
		}
	}

	private void UpdatePlayerList()
	{
		undamagedPlayers = new List<PlayerInput>((PlayerInput[])FindObjectsOfType(typeof(PlayerInput)));
	}

	[RPC]
	void RemotePickup()
	{
		weaponParent.PickupAnimation();
		// Blocks stabbing for one second after the javelin returns.
		stabTimeout = 1f;
		transform.parent = weaponParent.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		onGround = false;
		flying = false;
	}

	void BroadcastPickup()
	{
		networkView.RPC("RemotePickup", RPCMode.All);
	}

	[RPC]
	void RemoteLand(Vector3 position)
	{
		Debug.Log("Landed!");
		// Backs off the 1.5 units that the flight ray was offset forward.
		transform.position = position - transform.forward * 1.5f;
		flying = false;
		onGround = true;

		impactParticles.Play();

		audio.Play();

		if (isLocal)
		{
			UpdatePlayerList();

			int count = 0;
			foreach (PlayerInput player in undamagedPlayers)
				if (!player.isLocal && !player.dead)
					if (Vector3.Distance(player.transform.position, transform.position) < slowRange)
					{
						count++;
						Slow.BroadcastInstansiate(player, slowMultiplier, slowDuration);
					}

			if (count > 0)
			{
				// The thrower gets a multiplier above 1 that grows with each player slowed: with
				// slowMultiplier 0.5 and two players in range it is 1 + 2 × 0.5 = 2.
				Slow.BroadcastInstansiate(weaponParent.player, 1f + count * (1f - slowMultiplier), slowDuration);
				weaponParent.player.IndicateHit();
			}
		}
	}

	private void BroadcastLand(Vector3 position)
	{
		networkView.RPC("RemoteLand", RPCMode.All, position);
	}

	[RPC]
	void RemoteThrow(Vector3 origin, Vector3 direction, NetworkMessageInfo info)
	{
		Debug.Log("Throwing!");

		// Backdates the start by the message's age, so receivers place the javelin where the
		// sender's copy already is.
		flightStartTime = Time.time - (float)(Network.time - info.timestamp);

		transform.parent = null;
		flying = true;
		throwDirection = direction;
		throwOrigin = origin;
		transform.position = origin;
		oldFlightPosition = origin - direction * flightSpeed;

		respawnTimeout = 0;

		audio.PlayOneShot(throwSound);
	}

	private void BroadcastThrow()
	{
		// Built once a throw, so that a player hit by it is not hurt again.
		UpdatePlayerList();
		networkView.RPC("RemoteThrow", RPCMode.All, transform.position, transform.forward);
	}
}
