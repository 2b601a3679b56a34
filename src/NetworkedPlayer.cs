/*
 * Keeps a player in step over the network. Awake marks the player local when this program owns its
 * view and turns prediction off; otherwise it turns off the camera, the listener, both looks and
 * the motor. OnSerializeNetworkView carries position, velocity, bearing and pitch, and on reading
 * passes them to PlayerPrediction and keeps the velocity for InterpolatedVelocity.
 */
using UnityEngine;

public class NetworkedPlayer : MonoBehaviour {

	private PlayerInput player;
	private PlayerPrediction prediction;
	private Vector3 lastVelocity;

	void Awake() {
		player = GetComponent<PlayerInput>();
		prediction = GetComponent<PlayerPrediction>();
		player.isLocal = networkView.isMine;
		if (player.isLocal) {
			prediction.enabled = false;
		} else {
			// Other programs' players are moved by PlayerPrediction.
			player.fpsCamera.camera.enabled = false;
			player.fpsCamera.GetComponent<AudioListener>().enabled = false;
			player.mouseX.enabled = false;
			player.mouseY.enabled = false;
			player.motor.canControl = false;
			player.motor.enabled = false;
		}
	}

	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info) {
		Vector3 position = transform.position;
		Vector3 velocity = player.character.velocity;
		float bearing = transform.eulerAngles.y;
		float pitch = player.fpsCamera.transform.localEulerAngles.x;
		// Both sides must serialize in this same order. When sending, these locals are written;
		// when reading, they are overwritten with the received values.
		stream.Serialize(ref position);
		stream.Serialize(ref velocity);
		stream.Serialize(ref bearing);
		stream.Serialize(ref pitch);
		if (stream.isReading) {
			lastVelocity = velocity;
			prediction.UpdateParameters(position, velocity, bearing, pitch);
		}
	}

	public Vector3 InterpolatedVelocity() {
		return lastVelocity;
	}
}
