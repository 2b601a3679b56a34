/*
 * A single-shot hitscan rifle: each fresh press of primary, once the fireDuration cooldown has run
 * out, fires one ray, plays the reload animation and sound, kicks the weapon and leaves aim.
 */
using UnityEngine;

public class Railgun : AimableWeapon
{
	public int baseDamage = 20;
	public Transform muzzle;
	public ParticleSystem muzzleFlash;
	public GameObject bulletImpactPrefab;
	public GameObject rayPrefab;

	public float fireDuration = 1f;

	private bool lastFirePrimary;

	private float firingTimer;

	public Animation animation;
	public AudioSource reloadAudio;

	protected override void Start()
	{
		base.Start();
		animation["Reload"].speed = 2f;
	}

	protected override void Update()
	{
		base.Update();

		if (firingTimer <= 0)
		{
			// Fires only on the frame primary goes from up to down, so holding the trigger fires
			// once.
			if (firePrimary && !lastFirePrimary)
			{
				Fire();
			}
		}

		lastFirePrimary = firePrimary;

		if (firingTimer > 0)
			firingTimer -= Time.deltaTime;
	}

	public void Fire()
	{
		animation.Stop();
		animation.Play("Reload", PlayMode.StopAll);

		firingTimer = fireDuration;

		audio.Play();
		reloadAudio.PlayDelayed(0.5f);
		muzzleFlash.Emit(20);

		weaponParent.AddRecoil(new Vector3(Random.Range(-10f, 10f), Random.Range(50f, 100f), -Random.Range(500f, 600f)));
		weaponParent.AddTorque(new Vector3(-Random.Range(800f, 1000f), Random.Range(-50f, 50f), Random.Range(-30f, 30f)));
		weaponParent.StopAim(aimSpeed);
		weaponParent.SetSensitivityMultiplier(1f, 1f);

		// The ray starts 1.2 units behind the muzzle, so surfaces right at the muzzle are still
		// caught by the cast.
		Ray ray = new Ray(muzzle.position - muzzle.forward * 1.2f, muzzle.forward);
		RaycastHit hitInfo;

		RayBeam beam = ((GameObject)Instantiate(rayPrefab,  muzzle.position, Quaternion.identity)).GetComponent<RayBeam>();
		// The beam runs the full 500-unit range unless the raycast shortens it to the hit point.
		beam.end = muzzle.position + muzzle.transform.forward * 500;

		if (Physics.Raycast(ray, out hitInfo, 500f, hitLayers))
		{
			Instantiate(bulletImpactPrefab, hitInfo.point, Quaternion.LookRotation(hitInfo.normal));
			beam.end = hitInfo.point;

			// Colliders on layer 9 are read as Hitboxes; only the shooter's copy applies damage,
			// rounded from baseDamage times the hitbox multiplier, e.g. 20 × 1.5 = 30.
			if (hitInfo.collider.gameObject.layer == 9 && isLocal)
			{
				Hitbox hitbox = hitInfo.collider.gameObject.GetComponent<Hitbox>();
				PlayerInput player = hitbox.player;
				player.DamagePlayer(weaponParent.player, WeaponType.Railgun, hitInfo.point - ray.direction * 5, Mathf.RoundToInt(baseDamage * hitbox.damageMultiplier));
			}
		}
	}
}
