using UnityEngine;

/// <summary>
/// A line from where it is made to end, fading out over fadeTime.
/// </summary>
public class RayBeam : MonoBehaviour {

	public Vector3 end;

	private const float fadeTime = 0.5f;
	private LineRenderer lineRenderer;
	private float age;

	void Start() {
		lineRenderer = GetComponent<LineRenderer>();
		lineRenderer.SetPosition(0, transform.position);
		lineRenderer.SetPosition(1, end);
	}

	void Update() {
		age += Time.deltaTime;
		Color c = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - age / fadeTime));
		lineRenderer.SetColors(c, c);
		if (age >= fadeTime) {
			Destroy(gameObject);
		}
	}
}
