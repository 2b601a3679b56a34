/*
 * A full-auto submachine gun: while primary is held and no reload runs, Update fires one shot per
 * fireDuration, and an empty magazine on the owner's copy starts a timed reload. Trigger, aim and
 * reloading flags are synced through OnSerializeNetworkView, and remote copies replay shots from
 * them without counting ammo.
 */
using UnityEngine;

public class Sten : AimableWeapon
{
	public int baseDamage = 30;
	public float fireDuration = 0.07f;
	public int fullAmmo = 25;
	private int ammo;
	public float reloadingTime = 4;
	public Transform muzzle;
	public ParticleSystem tracer;
	public ParticleSystem muzzleFlash;
	public GameObject bulletImpactPrefab;

	private float firingTimer;

	private bool wasReloading;

	private bool reloading;
	private float reloadingTimeout;
	public Animation animation;
	public AudioClip reload;

	protected override void Start()
	{
		base.Start();

		ammo = fullAmmo;
	}

	protected override void Update()
	{
		base.Update();

		if (reloading)
		{
			if (!wasReloading)
			{
				animation.Stop();
				animation.Play("Reload");
				audio.PlayOneShot(reload);
			}

			if (isLocal)
			{
				reloadingTimeout -= Time.deltaTime;
				// Only the owner counts down and refills; remote copies follow the serialized
				// flag.
				reloading = reloadingTimeout >= 0;
				if (!reloading)
				{
					ammo = fullAmmo;
				}
			}
		}

		wasReloading = reloading;

		if (!reloading && firePrimary)
		{
			// firingTimer carries leftover time between frames: with fireDuration 0.07, a 0.2 s
			// frame starting at 0 goes −0.2, −0.13, −0.06, 0.01 and fires three shots.
			firingTimer -= Time.deltaTime;

			while (firingTimer < 0)
			{
				firingTimer += fireDuration;

				if (!isLocal || ammo > 0)
				{
					Fire();
					ammo--;
				}
				else if (ammo <= 0)
				{
					Reload();
				}
			}
		}
		else
		{
			// Reset while not firing, so the first frame of a new press fires at once.
			firingTimer = 0f;
		}
	}

	public override void Reload()
	{
		reloading = true;
		reloadingTimeout = reloadingTime;
	}

	public void Fire()
	{
		animation.Stop();
		animation.Play("Fire", PlayMode.StopAll);

		audio.Play();
		tracer.Emit(1);
		muzzleFlash.Emit(20);

		// Aiming with secondary narrows the random torque, keeping sustained fire steadier.
		if (fireSecondary)
		{
			weaponParent.AddRecoil(new Vector3(Random.Range(-2f, 2f), Random.Range(45f, 55f), Random.Range(-100f, -50f)));
			weaponParent.AddTorque(new Vector3(-Random.Range(130f, 140f), Random.Range(-10f, 10f), Random.Range(-10f, 10f)));
		}
		else
		{
			weaponParent.AddRecoil(new Vector3(Random.Range(-2f, 2f), Random.Range(45f, 55f), Random.Range(-100f, -50f)));
			weaponParent.AddTorque(new Vector3(-Random.Range(80f, 200f), Random.Range(-100f, 100f), Random.Range(-30f, 30f)));
		}

		Ray ray = new Ray(muzzle.position, muzzle.forward);
		RaycastHit hitInfo;

		if (Physics.Raycast(ray, out hitInfo, 500f, hitLayers))
		{
			if (hitInfo.collider.gameObject.layer != 9)
				Instantiate(bulletImpactPrefab, hitInfo.point, Quaternion.LookRotation(hitInfo.normal));
			else
			{
				if (isLocal)
				{
					Hitbox hitbox = hitInfo.collider.gameObject.GetComponent<Hitbox>();
					// Damage is rounded from baseDamage times the hitbox multiplier and applied
					// only by the shooter's copy.
					hitbox.player.DamagePlayer(weaponParent.player, WeaponType.Sten, hitInfo.point - ray.direction * 5, Mathf.RoundToInt(baseDamage * hitbox.damageMultiplier));
				}
			}
		}
	}

	protected override void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		bool fire1 = false;
		bool fire2 = false;
		bool reload = false;

		if (stream.isWriting)
		{
			fire1 = firePrimary;
			fire2 = fireSecondary;
			reload = reloading;

			stream.Serialize(ref fire1);
			stream.Serialize(ref fire2);
			stream.Serialize(ref reload);
		}
		else
		{
			stream.Serialize(ref fire1);
			stream.Serialize(ref fire2);
			stream.Serialize(ref reload);

			firePrimary = fire1;
			fireSecondary = fire2;
			reloading = reload;
		}
	}
}
