/*
 * Fires a one-shot beam sequence whose whole timeline is derived from fireTime, which an RPC sets
 * on every copy. For fireDuration seconds, two side beams sweep from the muzzle's sides toward its
 * forward direction and slow any players they cross. Then a center beam appears that damages
 * players and heats the weapon. Each player is slowed and damaged at most once per shot, through
 * lists cleared in FirePrimary. The owning copy decides overheating and sends it in
 * OnSerializeNetworkView.
 */
using UnityEngine;
using System.Collections.Generic;

public class HammerHead : Weapon {
	public Transform muzzle;
	public LaserBeam leftLaser, rightLaser, centerLaser;
	public Renderer head;
	public Color defaultColor, overheatColor;

	private bool canFire = true;
	
	/// <summary>
	/// Starting far in the past keeps every beam off until the first shot.
	/// </summary>
	public float fireTime = -999f;
	public float fireDuration = 1f;

	public int baseDamage = 30;

	private List<PlayerInput> hitPlayers = new List<PlayerInput>();
	private List<PlayerInput> slowedPlayers = new List<PlayerInput>();

	public float overheatRate = 1, overheatDissipationRate = 0.3f, slowMultiplier = 0.5f, slowDuration = 2f;

	private float overheat = 0;
	private bool overheating = false;

	public AudioClip sideBeamAudio, mainBeamAudio;

	public ParticleSystem smoke;

	bool centerLaserWasEnabled = false;

	protected override void Start () {
		base.Start();
		smoke.enableEmission = false;
		smoke.Play();
	}

	protected override void Update () {
		head.material.SetColor("_Color", Color.Lerp(defaultColor, overheatColor, overheat));

		float time = Time.time - fireTime;
		bool wasFiring = canFire;

		// The extra tenth of fireDuration keeps the next shot blocked briefly after the beams end;
		// with the default of 1 s that is 1.1 s.
		canFire = time > fireDuration * 1.1f;

		//handle overheating
		overheat -= Time.deltaTime * overheatDissipationRate;
		overheat = Mathf.Clamp01(overheat);

		if (isLocal)
			if (overheating)
				if (overheat == 0)
					overheating = false;

		smoke.enableEmission = overheating;

		// Restores aim sensitivity on the frame that firing becomes possible again, undoing the
		// reduction applied when the center beam starts.
		if (!wasFiring && canFire) {
			weaponParent.SetSensitivityMultiplier(1, 1);
		}

		if (time < fireDuration) {
			float prog = time / fireDuration;
			// With the 1.8 and 1.5 factors, the side beams reach forward and switch off at about
			// 0.56 of the duration, and the center beam runs from about 0.67 to the end.
			float sideEndProg = Mathf.Clamp01(prog * 1.8f);
			float centerEndProg = Mathf.Clamp01(prog * 1.5f);

			bool enableCenterLaser = centerEndProg == 1;
		
			// Comparing with the previous frame means the recoil, sensitivity cut and sound run
			// only once per shot, when the center beam first turns on.
			if (!centerLaserWasEnabled) {
				if (enableCenterLaser) {
					weaponParent.AddRecoil(-Vector3.forward * 300f);
					weaponParent.AddTorque(Vector3.left * 100f);
					weaponParent.SetSensitivityMultiplier(0.2f, 0.2f);
					audio.PlayOneShot(mainBeamAudio);
				}
			}
			
			centerLaserWasEnabled = enableCenterLaser;

			// Graphics.
			leftLaser.lineRenderer.enabled = sideEndProg < 1;
			rightLaser.lineRenderer.enabled = sideEndProg < 1;
			centerLaser.lineRenderer.enabled = enableCenterLaser;
			
			// Fire.
			Vector3 leftDir = Vector3.Lerp(-muzzle.right,  muzzle.forward, sideEndProg).normalized;
			Vector3 rightDir = Vector3.Lerp( muzzle.right,  muzzle.forward, sideEndProg).normalized;
			
			RaycastHit hitInfo;
			if (Physics.Raycast(new Ray(muzzle.transform.position, rightDir), out hitInfo, 500, hitLayers)) {
				rightLaser.end.position = hitInfo.point;
				PlayerInput playerHit = Hitbox.GetPlayerInstance(hitInfo);
				if (isLocal)
					if (playerHit != null)
						if (!slowedPlayers.Contains(playerHit)) {
							Slow.BroadcastInstansiate(playerHit, slowMultiplier, slowDuration);
							slowedPlayers.Add(playerHit);
						}
			}
			else {
				// A miss still draws the beam out to the 500 unit raycast limit.
				rightLaser.end.position = muzzle.transform.position + rightDir * 500;
			}
			
			if (Physics.Raycast(new Ray(muzzle.transform.position, leftDir), out hitInfo, 500, hitLayers)) {
				leftLaser.end.position = hitInfo.point;
				PlayerInput playerHit = Hitbox.GetPlayerInstance(hitInfo);
				if (isLocal)
					if (playerHit != null)
						if (!slowedPlayers.Contains(playerHit)) {
							Slow.BroadcastInstansiate(playerHit, slowMultiplier, slowDuration);
							slowedPlayers.Add(playerHit);
						}
			}

			else {
				leftLaser.end.position = muzzle.transform.position + leftDir * 500;
			}

			if (enableCenterLaser) {
				// Heat rises at overheatRate per second while the center beam is on and falls at
				// overheatDissipationRate all the time; once it reaches 1, firing stays blocked
				// until it decays back to exactly 0.
				overheat += overheatRate * Time.deltaTime;

				if (isLocal)
					if (overheat >= 1)
						overheating = true;

				if (Physics.Raycast(new Ray(muzzle.transform.position, muzzle.transform.forward), out hitInfo, 500, hitLayers)) {
					centerLaser.end.position = hitInfo.point;
					centerLaser.end.rotation = Quaternion.LookRotation(hitInfo.normal);
					centerLaser.end.particleSystem.enableEmission = true;

					PlayerInput playerHit = Hitbox.GetPlayerInstance(hitInfo);
					if (isLocal)
						if (playerHit != null)
							if (!hitPlayers.Contains(playerHit)) {
								// The damage position is moved 2 units back from the hit point
								// toward the muzzle.
								playerHit.DamagePlayer(weaponParent.player, Weapon.WeaponType.Hammerhead, hitInfo.point - muzzle.transform.forward * 2, baseDamage);
								hitPlayers.Add(playerHit);
							}
				}
				else {
					centerLaser.end.position = muzzle.transform.position + muzzle.transform.forward * 500;
					centerLaser.end.rotation = Quaternion.identity;
					centerLaser.end.particleSystem.enableEmission = false;
				}
			}

		}
		else {
			leftLaser.lineRenderer.enabled = false;
			rightLaser.lineRenderer.enabled = false;
			centerLaser.lineRenderer.enabled = false;
			centerLaser.end.particleSystem.enableEmission = false;
		}
	}

	public override void FirePrimary (bool down) {
		if (!overheating) {
			if (canFire) {
				if (down) {
					hitPlayers.Clear();
					slowedPlayers.Clear();
					weaponParent.AddRecoil(Vector3.back * 100);
					weaponParent.AddTorque(Vector3.left * 100);
					BroadcastFire();
				}
			}
		}
	}
	
	protected override void OnSerializeNetworkView (BitStream stream, NetworkMessageInfo info) {
		bool overheating = false;
		if (stream.isWriting) {
			overheating = this.overheating;
			stream.Serialize(ref overheating);
		} 
		else {
			stream.Serialize(ref overheating);
			this.overheating = overheating;
		}
	}

	[RPC]
	void RemoteFire(NetworkMessageInfo info) {
		fireTime = Time.time - (float)(Network.time - info.timestamp);
		audio.PlayOneShot(sideBeamAudio);
	}

	void BroadcastFire() {
		networkView.RPC("RemoteFire", RPCMode.All);
	}
}
