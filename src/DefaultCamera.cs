/*
 * An empty marker component. The menu and map scenes put it on their fallback camera.
 */
using UnityEngine;

public class DefaultCamera : MonoBehaviour {
}
