/*
 * Spawns weapons on every peer. SpawnAndPickup sends the prefab's index in
 * NetworkedGame.weaponPrefabs, together with a new view ID, in a buffered RPC. Each peer then
 * instantiates that prefab, gives it the ID and hands it to player.
 */
using UnityEngine;

public class WeaponManager : MonoBehaviour {

	public PlayerInput player;

	public void SpawnAndPickup(GameObject prefab) {
		int index = System.Array.IndexOf(NetworkedGame.instance.weaponPrefabs, prefab);
		networkView.RPC("RemoteSpawnAndPickup", RPCMode.AllBuffered, index, Network.AllocateViewID());
	}

	[RPC]
	void RemoteSpawnAndPickup(int index, NetworkViewID viewID) {
		Weapon weapon = ((GameObject)Instantiate(NetworkedGame.instance.weaponPrefabs[index])).GetComponent<Weapon>();
		weapon.networkView.viewID = viewID;
		player.Pickup(weapon);
	}

	// Joiners then get no dead weapon.
	public void ClearBufferedWeapons() {
		Network.RemoveRPCs(networkView.viewID);
	}

	public void DestroyWeapon(Weapon weapon) {
		Network.Destroy(weapon.gameObject);
	}
}
