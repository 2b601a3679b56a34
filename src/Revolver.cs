/*
 * A six-shot revolver: each fresh press of primary fires one hitscan ray, or starts a timed reload
 * when the local copy is empty. Reload timing and the ammo count are kept only on the owner's
 * copy. Other peers get the trigger and reloading flags through OnSerializeNetworkView and replay
 * shots and reload effects from them.
 */
using UnityEngine;

public class Revolver : AimableWeapon
{
	private const int MAX_AMMO = 6;

	private int ammo = MAX_AMMO;

	public int baseDamage = 52;
	public float reloadingTime = 3;
	public Transform muzzle;
	public ParticleSystem tracer;
	public ParticleSystem muzzleFlash;
	public GameObject bulletImpactPrefab;
	private bool lastFirePrimary;
	private bool wasReloading;

	private bool reloading;
	private float reloadingTimeout;

	public Animation animation;
	public AudioClip reload;

	protected override void Start()
	{
		base.Start();
		animation["Reload"].speed = 1.6f;
	}

	protected override void Update()
	{
		base.Update();

		// Effects play on the rising edge of reloading, so remote copies show the reload as soon
		// as the synced flag turns on.
		if (reloading && !wasReloading)
		{
			animation.Stop();
			animation.Play("Reload");
			audio.PlayOneShot(reload);
		}
		// Only the owner counts the reload down; remote copies wait for the serialized flag to
		// clear.
		if (isLocal && reloading) {
			reloadingTimeout -= Time.deltaTime;
			reloading = reloadingTimeout > 0;
		}

		// Refills on the falling edge, which on the owner comes reloadingTime (3 s by default)
		// after Reload.
		if (!reloading && wasReloading)
		{
			ammo = MAX_AMMO;
		}

		wasReloading = reloading;

		if (!reloading)
		{
			if (firePrimary && !lastFirePrimary)
			{
				// Remote copies fire on every synced press whatever their own ammo, since the
				// count is kept on the owner.
				if (!isLocal || ammo > 0)
				{
					Fire();
				}
				else
				{
					Reload();
				}
			}
		}

		lastFirePrimary = firePrimary;
	}

	public override void Reload()
	{
		reloading = true;
		reloadingTimeout = reloadingTime;
	}

	public void Fire()
	{
		ammo--;

		animation.Stop();
		animation.Play("Fire");

		audio.Play();
		tracer.Emit(1);
		muzzleFlash.Emit(20);

		weaponParent.AddRecoil(new Vector3(Random.Range(-10f, 10f), Random.Range(50f, 100f), Random.Range(-300f, -100f)));
		weaponParent.AddTorque(new Vector3(Random.Range(-800f, -500f), Random.Range(-50f, 50f), Random.Range(-30f, 30f)));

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
					hitbox.player.DamagePlayer(weaponParent.player, WeaponType.Revolver, hitInfo.point - ray.direction * 5, Mathf.RoundToInt(baseDamage * hitbox.damageMultiplier));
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

			// Written and read in the same order on both sides: primary, secondary, reloading.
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
