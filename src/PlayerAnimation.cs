using UnityEngine;

public class PlayerAnimation : MonoBehaviour {

	public GameObject ragdollPrefab;

	// Looked up on each call: it can come before Start.
	public void SetVisible(bool visible) {
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			r.enabled = visible;
		}
	}

	public Transform SpawnRagdoll() {
		return ((GameObject)Instantiate(ragdollPrefab, transform.position, transform.rotation)).transform;
	}
}
