/*
 * Smooths a remote player's transform between network updates. UpdateParameters records the
 * current position and the newest state, and Update blends toward a position extrapolated along
 * the received velocity and toward the received body yaw and camera pitch. interpolationRatio
 * reaches 1 after one send interval, about 0.067 s at a sendRate of 15.
 */
using UnityEngine;

public class PlayerPrediction : MonoBehaviour {
	
	private float interpolationRatio;
	private Vector3 lastPosition;
	private Vector3 velocity = Vector3.zero;
	
	public Quaternion lastBodyRotation = Quaternion.identity;
	public Quaternion targetBodyRotation = Quaternion.identity;
	
	public Quaternion lastLocalCameraRotation = Quaternion.identity;
	public Quaternion targetLocalCameraRotation = Quaternion.identity;
	
	private Vector3 extrapolatedPosition = Vector3.zero;
	
	public Transform fpsCamera;
	
	void Start () {
		
	}
	
	void Update () {
		interpolationRatio += Network.sendRate * Time.deltaTime;
		extrapolatedPosition += velocity * Time.deltaTime;
		// Lerp clamps the ratio at 1, so after one interval the object follows the extrapolated
		// position directly until the next update.
		transform.position = Vector3.Lerp(lastPosition, extrapolatedPosition, interpolationRatio);
		transform.rotation = Quaternion.Lerp(lastBodyRotation, targetBodyRotation, interpolationRatio);
		fpsCamera.localRotation = Quaternion.Lerp(lastLocalCameraRotation, targetLocalCameraRotation, interpolationRatio);
	}
	
	
	public void UpdateParameters(Vector3 newPosition, Vector3 newVelocity, float newBearing, float newPitch) {
		lastPosition = transform.position;
		extrapolatedPosition = newPosition;
		velocity = newVelocity;
		
		lastBodyRotation = targetBodyRotation;
		lastLocalCameraRotation = targetLocalCameraRotation;
		
		targetBodyRotation = Quaternion.Euler(new Vector3(0, newBearing, 0));
		targetLocalCameraRotation = Quaternion.Euler(new Vector3(newPitch, 0, 0));
		
		interpolationRatio = 0;
	}
}
