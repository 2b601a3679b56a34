/*
 * While its owner is dead, keeps the camera 3 units above the target and 5 units behind it on the
 * world axes, looking at the target.
 */
using UnityEngine;

public class SpectatorCamera : MonoBehaviour {

	public Transform target;
	public PlayerInput owner;

	void Update() {
		if (owner != null && owner.dead && target != null) {
			transform.position = target.position + new Vector3(0, 3, -5);
			transform.rotation = Quaternion.LookRotation(target.position - transform.position);
		}
	}
}
