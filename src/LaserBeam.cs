/*
 * Every frame, redraws the line renderer from this object to the end transform.
 */
using UnityEngine;

public class LaserBeam : MonoBehaviour {

	public LineRenderer lineRenderer;
	public Transform end;

	void Update() {
		lineRenderer.SetPosition(0, transform.position);
		lineRenderer.SetPosition(1, end.position);
	}
}
