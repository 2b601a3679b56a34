/*
 * Links a hitbox collider to its player. GetPlayerInstance gives null for any collider without a
 * Hitbox on it.
 */
using UnityEngine;

public class Hitbox : MonoBehaviour {

	public PlayerInput player;
	public float damageMultiplier = 1f;

	public static PlayerInput GetPlayerInstance(RaycastHit hit) {
		Hitbox hitbox = hit.collider.GetComponent<Hitbox>();
		return hitbox != null ? hitbox.player : null;
	}
}
