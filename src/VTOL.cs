using UnityEngine;

// Flown by HonourableGentlemen.
public class VTOL : MonoBehaviour {

	public bool landed;
	public float verticalRatio = 1f;
}
