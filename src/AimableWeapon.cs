/*
 * A weapon that aims down its sights on the secondary button. Holding it starts aiming at aimSpeed
 * and halves both look sensitivities; releasing it stops aiming at the same speed and restores
 * them to 1.
 */
using UnityEngine;

public class AimableWeapon : Weapon {

	public float aimSpeed = 5f;

	public override void FireSecondary(bool down) {
		base.FireSecondary(down);
		if (down) {
			weaponParent.StartAim(aimSpeed);
			weaponParent.SetSensitivityMultiplier(0.5f, 0.5f);
		} else {
			weaponParent.StopAim(aimSpeed);
			weaponParent.SetSensitivityMultiplier(1f, 1f);
		}
	}
}
