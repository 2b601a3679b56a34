/*
 * Survives scene changes and, once per level load, destroys every Weapon whose weaponParent is
 * null.
 */
using UnityEngine;

public class WeaponCleanupHack : MonoBehaviour {
	bool cleanup = false;
	float nextCleanup = 0;

	void Awake(){
		DontDestroyOnLoad(gameObject);
	}
	
	void OnLevelWasLoaded(){
		nextCleanup = Time.time + 1;
		cleanup = true;
	}


	// Use this for initialization
	void Start () {
		Debug.LogWarning("WeaponCleanupHack: GAAH FIX THIS PLZ!");
	}
	
	// Update is called once per frame
	void Update () {
		// The sweep runs once, on the first frame more than one second after the load.
		if(cleanup && nextCleanup < Time.time){
			Weapon[] weapons = (Weapon[])FindObjectsOfType(typeof(Weapon));
			foreach(Weapon weapon in weapons){
				if(weapon.weaponParent == null){
					Debug.LogWarning("Floating weapon detected, cleaning it up");
					Destroy(weapon.gameObject);
				}
			}
			cleanup = false;
		}
	}
}
