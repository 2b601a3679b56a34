using UnityEngine;

/// <summary>
/// Holds the weapon under the player's camera. Recoil, torque and the pickup dip move this
/// transform, not the weapon's, and spring back to rest.
/// </summary>
public class WeaponParent : MonoBehaviour {

	public PlayerInput player;
	public Weapon weapon;

	private Vector3 restPosition, recoil, torque, dip;
	private bool aiming;
	private float aimSpeed = 5f, aimRatio;

	void Start() {
		restPosition = transform.localPosition;
	}

	void Update() {
		float ease = 10f * Time.deltaTime;
		recoil = Vector3.Lerp(recoil, Vector3.zero, ease);
		torque = Vector3.Lerp(torque, Vector3.zero, ease);
		dip = Vector3.Lerp(dip, Vector3.zero, ease);
		transform.localPosition = restPosition + recoil + dip;
		transform.localRotation = Quaternion.Euler(torque);

		// The fov is only set while the ratio moves, so the 80 set on death is left alone.
		float target = aiming ? 1f : 0f;
		if (aimRatio != target) {
			aimRatio = Mathf.MoveTowards(aimRatio, target, aimSpeed * Time.deltaTime);
			player.fpsCamera.camera.fov = Mathf.Lerp(80f, 40f, aimRatio);
		}
	}

	public void Pickup(Weapon newWeapon) {
		weapon = newWeapon;
		weapon.weaponParent = this;
		weapon.transform.parent = transform;
		weapon.transform.localPosition = Vector3.zero;
		weapon.transform.localRotation = Quaternion.identity;
		// A new weapon starts unaimed.
		aiming = false;
		aimRatio = 0f;
		player.fpsCamera.camera.fov = 80f;
		SetSensitivityMultiplier(1f, 1f);
	}

	public void AddRecoil(Vector3 v) {
		recoil += v * 0.0001f;
	}

	public void AddTorque(Vector3 v) {
		torque += v * 0.01f;
	}

	public void SetSensitivityMultiplier(float x, float y) {
		Vector2 sensitivity = NetworkedGame.instance.GetMouseSensitivity();
		player.mouseX.sensitivityX = sensitivity.x * x;
		player.mouseY.sensitivityY = sensitivity.y * y;
	}

	public void StartAim(float speed) {
		aiming = true;
		aimSpeed = speed;
	}

	public void StopAim(float speed) {
		aiming = false;
		aimSpeed = speed;
	}

	public void PickupAnimation() {
		dip = Vector3.down * 0.3f;
	}
}
