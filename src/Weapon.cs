/*
 * The base for all weapons. Subclasses override the fire and reload hooks, which here only record
 * whether each button is held. Those two flags are what the network view sends and receives, so
 * remote copies see the same buttons held. Only the local copy draws the 32-pixel crosshair
 * centred on the screen.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {

	// Also the order of NetworkedGame.weaponPrefabs.
	public enum WeaponType { Dagger, DiscGun, Disintegrator, Hammerhead, ImpactRammer, Javelin, NadeLauncher, Railgun, Revolver, Shuriken, Sten }

	public bool isLocal;
	public WeaponParent weaponParent;
	public bool firePrimary, fireSecondary;
	public int hitLayers;
	public bool visibleCrosshair = true;

	public static string Name(int index) {
		// The name comes from the enum, so 3 gives "Hammerhead" and 7 gives "Railgun". Any index
		// outside 0 to 10, such as -1 or 11, gives "Unknown".
		return System.Enum.IsDefined(typeof(WeaponType), index) ? ((WeaponType)index).ToString() : "Unknown";
	}

	protected virtual void Start() {
	}

	protected virtual void Update() {
	}

	public virtual void FirePrimary(bool down) {
		firePrimary = down;
	}

	public virtual void FireSecondary(bool down) {
		fireSecondary = down;
	}

	public virtual void Reload() {
	}

	protected virtual void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		bool primary = firePrimary, secondary = fireSecondary;
		stream.Serialize(ref primary);
		stream.Serialize(ref secondary);
		if (stream.isReading) {
			firePrimary = primary;
			fireSecondary = secondary;
		}
	}

	void OnGUI() {
		if (isLocal && visibleCrosshair && weaponParent != null) {
			GUI.color = NetworkedGame.instance.crosshairColor;
			GUI.DrawTexture(new Rect(Screen.width / 2 - 16, Screen.height / 2 - 16, 32, 32), NetworkedGame.instance.crosshairTexture);
			GUI.color = Color.white;
		}
	}
}
