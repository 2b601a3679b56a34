/*
 * Charges a spinning disc over time and, once full, launches a disc projectile on every copy
 * through an RPC. Charge grows by chargeRate per second, so with the default of 1 it fills in one
 * second. Visuals scale with charge squared, so charge 0.5 gives a disc at a quarter of its size.
 * Holding secondary turns horizontal mouse motion into roll torque.
 */
using UnityEngine;

public class DiscGun : Weapon {

	public float chargeRate = 1, vortexEmissionRate = 50, vortexSpinSpeed = 10, projectileSpinMultiplier = 0.5f, projectileVelocity = 10, projectileLifeTime = 5;
	private float charge = 0;
	private bool isCharged = false;
	public float mouseTurnSensetivity = 50; 
	public int baseDamage = 50;

	public ParticleSystem vortex;
	public GameObject disc, discProjectilePrefab;
	public Transform muzzle;

	protected override void Update () {
		base.Update();
		if (!isCharged) {
			charge = Mathf.Clamp01(charge + Time.deltaTime * chargeRate);
			isCharged = Mathf.Approximately(charge, 1);
			if (isCharged) {
				charge = 1;
				vortex.Emit(100);
				vortex.Play();
			}
			float c = Mathf.Pow(charge, 2);
			vortex.emissionRate = charge * vortexEmissionRate;
			disc.transform.localScale = Vector3.one * c;
			vortex.transform.RotateAroundLocal(Vector3.up, vortexSpinSpeed * Time.deltaTime * c);
			disc.transform.RotateAroundLocal(Vector3.up, vortexSpinSpeed * Time.deltaTime * c);
		}
		else {
			vortex.transform.RotateAroundLocal(Vector3.up, vortexSpinSpeed * Time.deltaTime);
			disc.transform.RotateAroundLocal(Vector3.up, vortexSpinSpeed * Time.deltaTime);
		}

		if (isLocal) {
			if (firePrimary && isCharged) {
				// This call repeats every frame while the button is held, but RemoteFire also
				// resets charge on the sender, which stops further shots until the disc recharges.
				BroadcastFire();
			}
		}
		if (fireSecondary) {
			weaponParent.AddTorque(-Vector3.forward * Input.GetAxis("Mouse X") * mouseTurnSensetivity);
		}
	}

	public override void FireSecondary (bool down) {
		base.FireSecondary (down);
		if (down)
			weaponParent.SetSensitivityMultiplier(0, 1);
		else
			weaponParent.SetSensitivityMultiplier(1, 1);
	}

	[RPC]
	void RemoteFire(Vector3 position, Vector3 forward, float roll, NetworkViewID viewID, NetworkMessageInfo info) {
		audio.Play();
		weaponParent.AddRecoil(-Vector3.forward * 100f);
		// Maps roll from the 0 to 360 euler range into -180 to 180, so 350 becomes -10, before
		// clamping to plus or minus 60 and using it as the projectile's sideways acceleration.
		if (roll > 180f)
			roll -= 360f;

		roll = Mathf.Clamp(roll, -60f, 60);

		charge = 0;
		isCharged = false;
		Vector3 angle = Quaternion.LookRotation(forward, Vector3.up).eulerAngles;
		angle.z += roll;

		DiscProjectile proj = ((GameObject)Instantiate(discProjectilePrefab, position - forward * 1, Quaternion.Euler(angle))).GetComponent<DiscProjectile>();
		proj.networkView.viewID = viewID;
		// Backdates the start time by the message's network delay so every copy places the disc
		// along the same path.
		proj.startTime = Time.time - (float)(Network.time - info.timestamp);
		proj.origin = position;
		proj.forward = forward;
		proj.velocity = projectileVelocity;
		proj.sideAcceleration = roll;
		proj.lifeTime = projectileLifeTime;

		proj.damage = baseDamage;

		proj.isLocal = networkView.isMine;

		proj.parent = this;
		proj.parentPlayer = weaponParent.player;
	}

	void BroadcastFire() {
		// The sender allocates one view ID so that each copy's projectile shares the same network
		// identity.
		NetworkViewID viewID = Network.AllocateViewID(); 
		networkView.RPC ("RemoteFire", RPCMode.All, muzzle.position, transform.forward, transform.eulerAngles.z, viewID);
	}
}
