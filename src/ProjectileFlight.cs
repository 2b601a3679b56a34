using UnityEngine;

/// <summary>
/// What the projectiles share: a move with a ray cast over it, and the rule that only the shooter's
/// copy hurts, and only another player.
/// </summary>
static class ProjectileFlight {

	// Moves to position; true, with hit, when the ray over the move meets something on layers.
	public static bool MoveTo(Transform transform, Vector3 position, int layers, out RaycastHit hit) {
		Vector3 last = transform.position;
		transform.position = position;
		Vector3 move = position - last;
		return Physics.Raycast(new Ray(last, move), out hit, move.magnitude, layers);
	}

	// The player that a hit from this copy hurts, or null.
	public static PlayerInput Victim(RaycastHit hit, bool isLocal, PlayerInput shooter) {
		PlayerInput player = Hitbox.GetPlayerInstance(hit);
		return isLocal && player != shooter ? player : null;
	}
}
