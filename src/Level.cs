using UnityEngine;

public class Level : MonoBehaviour {

	/// <summary>
	/// Shown name, separate from internalName which points to the level's file.
	/// </summary>
	public string name; // Name of level.
	public string internalName; // File path to the level.
	public Texture2D thumbnail; // Texture to image representing level.

}
