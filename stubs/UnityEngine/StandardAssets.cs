// Stand-ins for the Unity Standard Assets' CharacterMotor and MouseLook scripts and the community Popup list
// (own code written from the game's calls, not the originals).
using System;
using UnityEngine;

[Serializable]
public class CharacterMotorMovement {
	public float maxForwardSpeed = 10f, maxSidewaysSpeed = 10f, maxBackwardsSpeed = 10f;
	public float maxGroundAcceleration = 30f, maxAirAcceleration = 20f, gravity = 20f, maxFallSpeed = 40f, jumpHeight = 1.5f;
}

// Walks by the Horizontal/Vertical axes and jumps on Jump while it can control; falls under gravity; moves
// through the CharacterController.
public class CharacterMotor : MonoBehaviour {
	public bool canControl = true;
	public CharacterMotorMovement movement = new CharacterMotorMovement();
	public bool grounded;
	Vector3 velocity;
	bool jumping;

	void Update() {
		Vector3 wanted = Vector3.zero;
		if (canControl) {
			float forward = Input.GetAxis("Vertical");
			wanted = transform.rotation * new Vector3(Input.GetAxis("Horizontal") * movement.maxSidewaysSpeed, 0, forward * (forward > 0 ? movement.maxForwardSpeed : movement.maxBackwardsSpeed));
		}
		Vector3 flat = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), wanted, (grounded ? movement.maxGroundAcceleration : movement.maxAirAcceleration) * Time.deltaTime);
		velocity = new Vector3(flat.x, Mathf.Max(velocity.y - movement.gravity * Time.deltaTime, -movement.maxFallSpeed), flat.z);
		if (canControl && grounded && Input.GetButton("Jump")) {
			velocity.y = Mathf.Sqrt(2f * movement.jumpHeight * movement.gravity);
			jumping = true;
		}
		grounded = GetComponent<CharacterController>().Move(velocity * Time.deltaTime) == CollisionFlags.Below;
		if (grounded) {
			velocity.y = Mathf.Max(velocity.y, 0f);
			jumping = false;
		}
	}

	public bool IsJumping() { return jumping; }
	public void SetVelocity(Vector3 v) {
		velocity = v;
		grounded = false;
	}
}

// Turns its transform by Mouse X (the body) or Mouse Y (the camera, clamped).
public class MouseLook : MonoBehaviour {
	public enum RotationAxes { MouseX, MouseY }
	public RotationAxes axes;
	public float sensitivityX = 15f, sensitivityY = 15f, minimumY = -60f, maximumY = 60f;
	float rotationY;

	void Update() {
		if (axes == RotationAxes.MouseX) {
			transform.localRotation = transform.localRotation * Quaternion.Euler(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
		} else {
			rotationY = Mathf.Clamp(rotationY + Input.GetAxis("Mouse Y") * sensitivityY, minimumY, maximumY);
			transform.localRotation = Quaternion.Euler(-rotationY, 0, 0);
		}
	}
}

// A button with the content that opens the list; each entry is a button: a click sets the entry, closes the list
// and then calls the callback with the index.
public class Popup {
	public delegate void ListCallBack(int index);

	public static bool List(Rect position, ref bool showList, ref int listEntry, GUIContent buttonContent, string[] list, GUIStyle listStyle, ListCallBack callback) {
		if (GUI.Button(position, buttonContent)) showList = !showList;
		for (int i = 0; showList && i < list.Length; i++) {
			if (GUI.Button(new Rect(position.x, position.y + position.height * (i + 1), position.width, position.height), list[i])) {
				listEntry = i;
				showList = false;
				callback(i);
				return true;
			}
		}
		return false;
	}
}
