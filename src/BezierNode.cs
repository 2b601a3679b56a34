/*
 * Holds a point as a float array of x, y and z. FromPosition and ToPosition convert it to and from
 * a Vector3, and ToPosition reads only the first three entries, so the array needs at least three.
 */
using UnityEngine;

public class BezierNode {

	public float[] components;

	public BezierNode(float[] components) {
		this.components = components;
	}

	public static BezierNode FromPosition(Vector3 position) {
		return new BezierNode(new float[] { position.x, position.y, position.z });
	}

	public Vector3 ToPosition() {
		return new Vector3(components[0], components[1], components[2]);
	}
}
