using UnityEngine;

public class GotoMenu : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Loads the scene at build index 1 as soon as this object starts.
		Application.LoadLevel (1);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
