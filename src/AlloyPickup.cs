/*
 * Keeps a carryable pickup bobbing and spinning. A local, living player touching its trigger sends
 * Pickup to every peer, which records the owner and hides the glow and renderers. When that
 * owner's local copy dies, Drop moves the pickup to the body and shows it again.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlloyPickup : MonoBehaviour {
	public Transform model;
	public Light glowLight;

	

	PlayerInput owner = null;
	List<Renderer> renderers;

	// Use this for initialization
	void Start () {
		renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
	}
	
	// Update is called once per frame
	void Update () {
		model.localPosition = new Vector3(0, 0.1f*Mathf.Sin(1.5f*Time.time), 0);
		model.RotateAround(Vector3.up, Time.deltaTime);
		if (owner != null && owner.isLocal && owner.dead) {
			networkView.RPC ("Drop", RPCMode.All, owner.transform.position);
		}
	}

	void OnTriggerStay(Collider collider){
		if(owner == null){
			PlayerInput input = collider.GetComponent<PlayerInput> ();
			if (input != null && input.isLocal && !input.dead) {
				networkView.RPC ("Pickup", RPCMode.All, input.networkView.viewID);
			}
		}
	}

	[RPC]
	void Pickup(NetworkViewID viewID, NetworkMessageInfo info){
		// Only the first Pickup to arrive while unowned takes effect, so two players touching in
		// the same moment cannot both claim it.
		if(owner == null){
			owner = NetworkView.Find(viewID).GetComponent<PlayerInput>();
			glowLight.enabled = false;
			foreach(Renderer r in renderers){
				r.enabled = false;
			}
		}
	}

	[RPC]
	void Drop(Vector3 position){
		owner = null;
		transform.position = position;
		glowLight.enabled = true;
		foreach(Renderer r in renderers){
			r.enabled = true;
		}
	}
}
