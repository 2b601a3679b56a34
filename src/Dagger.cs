/*
 * Drives a melee stab and a cloak ability, both counted down each frame in Update. While the
 * primary input is held, a stab fires each time its cooldown runs out. On the owning copy, the
 * stab scans every PlayerInput and damages only the first non-local one inside a forward cone and
 * range. Secondary input starts the cloak, and the cloak's cooldown only begins counting once the
 * invisibility time has run out. The fire flag and cloak availability are exchanged over the
 * network view so remote copies animate and show the pouch.
 */
using UnityEngine;
using System.Collections.Generic;

public class Dagger : Weapon {

	private float stabTimeout = 0.0f;
	public float stabCooldown = 0.7f;
	public float stabRange = 4.0f;
	public int baseDamage = 40;
	/// <summary>
	/// Minimum dot product between the facing direction and the direction to a target; 0.7 admits
	/// targets within roughly 45 degrees of straight ahead.
	/// </summary>
	public float cosAngle = 0.7f;
	public float backstabDeltaAngle = 30f;
	private bool canCloak = true;
	public float cloakDuration = 10.0f;
	public float cloakCooldown = 20.0f;
	private float cloakTimeout = 0.0f;
	private float cloakActiveTime = 0f;
	public Renderer pouchRenderer;
	public GameObject model;
	public string[] attackAnimations;

	private List<PlayerInput> undamagedPlayers;

	public AudioClip stabSound, swipeSound;

	protected override void Start () {
		base.Start();
		model.animation["swipeRight"].speed = 1.5f;
		model.animation["swipeLeft"].speed = 1.5f;
		model.animation["stab"].speed = 1.5f;
	}

	void Update () {
		bool canStab = stabTimeout <= 0.0f;
		bool isCloaking = cloakActiveTime > 0;
		if (!canStab) {
			stabTimeout -= Time.deltaTime;
		}
		if (isCloaking) {
			cloakActiveTime -= Time.deltaTime;
		}
		// Only the owning copy counts the cloak cooldown down; remote copies receive canCloak from
		// OnSerializeNetworkView instead.
		if (isLocal && !canCloak && !isCloaking) {
			cloakTimeout -= Time.deltaTime;
			canCloak = cloakTimeout <= 0.0f;
		}
		pouchRenderer.enabled = canCloak;

		if (firePrimary) {
			if (canStab) {
				weaponParent.AddRecoil(Vector3.forward * 100.0f);
				stabTimeout = stabCooldown;
				bool didBackstab = false;
				bool hadInvisibility = weaponParent.player.HasBuff(Buff.Type.Invisibility);
				if (isLocal) {
					if (hadInvisibility) {
						// Attacking ends the cloak, but hadInvisibility was read beforehand, so
						// this stab still earns the doubled damage.
						weaponParent.player.BroadcastRemoveBuff(Buff.Type.Invisibility);
						cloakActiveTime = 0;
					}
					UpdatePlayerList();
					foreach (PlayerInput player in undamagedPlayers) {
						if (!player.isLocal) {
							Vector3 deltaPos = player.transform.position - transform.position;
							float cos = Vector3.Dot(deltaPos.normalized, transform.forward);
							if (cos > cosAngle && deltaPos.magnitude < stabRange) {
								// A yaw difference under backstabDeltaAngle means the target faces
								// the same way as the attacker, so it is struck from behind;
								// damage is then 300, otherwise 80 if cloaked or 40 with the
								// defaults.
								float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(weaponParent.player.transform.rotation.eulerAngles.y, player.transform.rotation.eulerAngles.y));
								didBackstab = deltaAngle < backstabDeltaAngle;
								if (didBackstab) {
									player.DamagePlayer(weaponParent.player, Weapon.WeaponType.Dagger, transform.position, 300);
								}
								else if (hadInvisibility) {
									player.DamagePlayer(weaponParent.player, Weapon.WeaponType.Dagger, transform.position, baseDamage * 2);
								}
								else {
									player.DamagePlayer(weaponParent.player, Weapon.WeaponType.Dagger, transform.position, baseDamage);
								}
								break;
							}
						}
					}
				}
				model.animation.Stop();
				// Remote copies never set didBackstab, so they always show a random swipe
				// animation.
				if (didBackstab) {
					model.animation.Play("stab");
					audio.PlayOneShot(stabSound);
				}
				else {
					string animName = attackAnimations[Random.Range(0, attackAnimations.Length)];
					model.animation.Play(animName);
					audio.PlayOneShot(swipeSound);
				}
				model.animation.PlayQueued("idle");
			}
		}
	}

	public override void FireSecondary (bool down) {
		base.FireSecondary (down);
		if (down && canCloak) {
			Cloak();
		}
	}

	void Cloak() {
		Invisibility.BroadcastInstansiate(weaponParent.player, cloakDuration);
		cloakActiveTime = cloakDuration;
		canCloak = false;
		cloakTimeout = cloakCooldown;
	}

	void UpdatePlayerList() {
		undamagedPlayers = new List<PlayerInput>((PlayerInput[])FindObjectsOfType(typeof(PlayerInput)));
	}

	protected override void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info) {
		bool canCloakRead = false, firePrimaryRead = false;
		if (stream.isWriting) {
			firePrimaryRead = firePrimary;
			canCloakRead = canCloak;
			stream.Serialize(ref firePrimaryRead);
			stream.Serialize(ref canCloakRead);
		} else {
			stream.Serialize(ref firePrimaryRead);
			stream.Serialize(ref canCloakRead);
			firePrimary = firePrimaryRead;
			canCloak = canCloakRead;
		}
	}
	
}
