using System;
using UnityEngine;
using System.Collections.Generic;

public class GameMode : MonoBehaviour {
	
	public enum WeaponPicking{ none, full, tree };
	public WeaponPicking picking = WeaponPicking.full;

	protected List<PlayerInput> players;
	private bool isServer;
	protected NetworkedGame game;
	public List<Level> levels;

	/*
	 * Awake is called when script is initialized or instantiated.
	 * Sets its game to our NetworkedGame object.
	 */
	protected virtual void Awake(){
		// Registers this mode on the shared game object, and the server flag is read once here
		// rather than on each frame.
		game = NetworkedGame.instance;
		game.gameMode = this;
		isServer = game.isServer;
	}

	/*
	 * Start is called only if the script is enabled.
	 * Updates the list of players.
	 */
	protected virtual void Start () {
		UpdatePlayerList ();
	}
	
	/*
	 * Level has been started.
	 */
	public virtual void LevelStart(String name){}

	/*
	 * Player has died.
	 */
	public virtual void PlayerDies(PlayerInput player, PlayerInput killer){}

	/*
	 * Player has joined.
	 */
	public virtual void PlayerJoined(PlayerInput player){
		UpdatePlayerList ();
	}

	/*
	 * Player has left.
	 */
	public virtual void PlayerLeft(PlayerInput player){
		UpdatePlayerList ();
	}

	/*
	 * Constant Screen update.
	 */
	protected virtual void OnGUI(){
		if (Input.GetKey (KeyCode.Tab)) {
			// The 500x400 panel is centred by offsetting half its size, e.g. on a 1920x1080 screen
			// it starts at (710, 340).
			GUILayout.BeginArea (new Rect (Screen.width/2-250, Screen.height / 2-200, 500, 400), string.Empty);
			GUI.Box (new Rect (0, 0, 500, 400), string.Empty);
			ScoreBoard();
			GUILayout.EndArea ();
		}
	}

	/*
	 * Draws ScoreBoard in OnGUI loop.
	 */
	public virtual void ScoreBoard(){}

	/*
	 * Updates list of players, and removes players that have disconnect.
	 */
	protected virtual void UpdatePlayerList(){
		// Rebuilt from scratch on each call, so a player who is gone or marked disconnected drops
		// out of the list instead of going stale.
		players = new List<PlayerInput>(FindObjectsOfType (typeof(PlayerInput)) as PlayerInput[]);
		players.RemoveAll (obj => obj.disconnected == true);
	}


	/* 
	 * Retreive a weapon with which to spawn.
	 */
	public virtual GameObject GetSpawnWeapon(){
		// The base only logs an error and returns null, so callers must cope with no weapon unless
		// a subclass overrides this.
		Debug.LogError ("Gamemode "+gameObject.name+" does not ovveride GetSpawnWeapon() while picking is set to none!");
		return null;
	}
}
