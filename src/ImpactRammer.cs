/*
 * Combines a short punch with a charged dash, all driven from Update, which compares against the
 * previous frame's fire flags to spot presses and releases. Holding secondary opens the boosters
 * and fills charge; releasing it launches the owner forward and marks it as flying. While flying,
 * the first player in the forward cone takes charge-scaled damage. After the charge drains, the
 * boosters close and a cooldown runs before charging is allowed again.
 */
using UnityEngine;
using System.Collections.Generic;

public class ImpactRammer : Weapon {
	private bool oldFirePrimary, oldFireSecondary;

	private float punchTimeout;
	public float chargeCooldownTimeout;

	public float punchDuration = 0.3f;

	private bool canCharge = true, onCooldown = false;

	public float chargeSpeed = 0.5f, particleSlowSpeed = 0.3f, particleFastSpeed = 0.8f, pushbackMultiplier = 40, chargeCooldown = 1, baseDamage = 35, chargeDamage = 70, punchChargePenalty = 0.33f, cosAngle = 0.7f, range = 2.5f;

	private float charge = 0;

	private bool chargeInitiated = false, isFlying = false;

	private List<PlayerInput> players = new List<PlayerInput>();

	protected override void Start () {
		base.Start();
		animation["Boosters_vent"].speed = 0.4f;
	}

	void UpdatePlayerList() {
		players = new List<PlayerInput>((PlayerInput[])FindObjectsOfType(typeof(PlayerInput)));
	}

	public Animation animation;

	public ParticleSystem[] particleSystems;
	public ParticleSystem steamParticles;

	public AudioSource secondarySource;
	public AudioClip steamVent;

	void Update () {
		audio.volume = Mathf.Pow(charge, 2);
		audio.pitch = 0.5f + charge * 0.5f;

		if (weaponParent != null)
			isFlying = isFlying && weaponParent.player.GetVelocity().magnitude > 20;
		bool canPunch = punchTimeout <= 0 && !isFlying;
		if (!canPunch)
			punchTimeout -= Time.deltaTime;

		if (!oldFirePrimary && firePrimary) {
			if (canPunch) {
				// This branch is a full punch when not charging; while charging, the weaker branch
				// deals baseDamage times punchChargePenalty, 35 × 0.33 floored to 11, with smaller
				// pushback.
				if (!fireSecondary || !canCharge) {
					UpdatePlayerList();
					weaponParent.AddRecoil(Vector3.forward * 700);
					weaponParent.AddTorque(Vector3.right * 200 + Vector3.forward * Random.Range(300f, 700));
					if (isLocal) {
						foreach (PlayerInput player in players) {
							if (!player.isLocal) {
								Vector3 deltaPos = player.transform.position - transform.position;
								float cos = Vector3.Dot(deltaPos.normalized, transform.forward);
								if (cos > cosAngle && deltaPos.magnitude < range) {
									player.Pushback(transform.forward * 40f);
									player.DamagePlayer(weaponParent.player, Weapon.WeaponType.ImpactRammer, transform.position, Mathf.FloorToInt(baseDamage));
								}
							}
						}
					}
					punchTimeout = punchDuration;
				}
				else {
					UpdatePlayerList();
					weaponParent.AddRecoil(Vector3.forward * 300);
					weaponParent.AddTorque(Vector3.right * 50 + Vector3.forward * Random.Range(50f, 200f));
					// Only the owner's copy deals the damage, as in the full punch.
					foreach (PlayerInput player in players) {
						if (isLocal && !player.isLocal) {
							Vector3 deltaPos = player.transform.position - transform.position;
							float cos = Vector3.Dot(deltaPos.normalized, transform.forward);
							if (cos > cosAngle && deltaPos.magnitude < range) {
								player.Pushback(transform.forward * 15f);
								player.DamagePlayer(weaponParent.player, Weapon.WeaponType.ImpactRammer, transform.position, Mathf.FloorToInt(baseDamage * punchChargePenalty));
							}
						}
					}
					punchTimeout = punchDuration;
				}
				secondarySource.Play();
			}
		}

		if (charge == 1) {
			weaponParent.AddRecoil(Random.insideUnitSphere * 10);
		}

		if (!oldFireSecondary && fireSecondary && canCharge) {
			animation.Play("Boosters_open");
			chargeInitiated = true;
		}

		// Releasing secondary after any charge locks further charging until the charge has drained
		// and the cooldown has passed.
		if (oldFireSecondary && !fireSecondary && charge > 0) {
			canCharge = false;
		}

		if (charge == 0 && !canCharge && !onCooldown) {
			animation.Play("Boosters_close");
			chargeCooldownTimeout = chargeCooldown;
			onCooldown = true;
		}
		if (onCooldown) {
			chargeCooldownTimeout -= Time.deltaTime;
			// With chargeCooldown at 1, charging returns about one second after the charge reaches
			// zero, together with the vent sound and animation.
			onCooldown = chargeCooldownTimeout >= 0;
			if (!onCooldown) {
				canCharge = true;
				secondarySource.PlayOneShot(steamVent);
				steamParticles.Play();
				animation.Play("Boosters_vent");
			}
		}

		foreach (ParticleSystem system in particleSystems) {
			system.emissionRate = charge * 30;
			if (charge == 1)
				system.startSpeed = particleFastSpeed;
			else
				system.startSpeed = particleSlowSpeed;
		}

		if (fireSecondary && canCharge && chargeInitiated) {
			// At a chargeSpeed of 0.5, a full charge takes two seconds of holding.
			charge = Mathf.MoveTowards(charge, 1, chargeSpeed * Time.deltaTime);
		}
		else {
			if (chargeInitiated) {
				weaponParent.AddRecoil(Vector3.forward * 1000 * charge);
				if (isLocal) {
					UpdatePlayerList();
					// Self pushback is 10 plus pushbackMultiplier times charge, which gives 50 at
					// full charge with the defaults.
					weaponParent.player.Pushback(transform.forward * (10f + pushbackMultiplier * charge));
					weaponParent.player.TemporaryReduceAirControl(true);
					
				}
				chargeInitiated = false;
				isFlying = true;
			}
			// Charge keeps draining during the flight, so ram damage falls the longer the flight
			// lasts.
			charge = Mathf.MoveTowards(charge, 0, chargeSpeed * Time.deltaTime);
		}

		if (isLocal && isFlying) {
			foreach (PlayerInput player in players) {
				if (!player.isLocal) {
					Vector3 deltaPos = player.transform.position - transform.position;
					float cos = Vector3.Dot(deltaPos.normalized, transform.forward);
					if (cos > cosAngle && deltaPos.magnitude < range) {
						player.Pushback(transform.forward * weaponParent.player.GetVelocity().magnitude * 0.5f);
						// Damage is baseDamage plus chargeDamage times the current charge, so a
						// charge of 0.5 gives 35 + 35 = 70.
						player.DamagePlayer(weaponParent.player, Weapon.WeaponType.ImpactRammer, transform.position, Mathf.FloorToInt(baseDamage + chargeDamage * charge));
						// Removing the hit player keeps it from being rammed again during this
						// flight; the break is required because the list cannot change while it is
						// being enumerated.
						players.Remove(player);
						break;
					}
				}
			}
		}
		// Stored last so the next frame can detect press and release edges.
		oldFirePrimary = firePrimary;
		oldFireSecondary = fireSecondary;
	}
}
