/*
 * Reloads scene 0 whenever a scene starts before any NetworkedGame instance exists.
 */
using UnityEngine;

public class RestartGame : MonoBehaviour {
	// Use this for initialization
	void Start () {
		if(NetworkedGame.instance == null){
			Debug.Log("No networked game found, restarting game...");
			Application.LoadLevel(0);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
