// Part of the Unity 4 engine stand-in (own code, not Unity's): plain components and assets that keep the state
// they are given. Nothing is rendered and no sound is played.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class AudioClip : Object {}

	public class Texture : Object {
		public int width, height;
	}

	// A blank placeholder image with a name.
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Material : Object {
		public Color color = Color.white;
		public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
	}

	public class Renderer : Component {
		public bool enabled = true;
		[NonSerialized] Material instance;
		public Material material { get { return instance ?? (instance = new Material()); } set { instance = value; } }
	}

	public class LineRenderer : Renderer {
		[NonSerialized] internal Vector3[] positions = new Vector3[2];
		internal Color startColor = Color.white, endColor = Color.white;
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Light : Behaviour {
		public Color color = Color.white;
	}

	public class Camera : Behaviour {
		public float fov = 60f;
		// The first enabled camera tagged MainCamera.
		public static Camera main {
			get {
				foreach (Camera c in (Camera[])FindObjectsOfType(typeof(Camera))) {
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}
	}

	public class Skybox : Behaviour {
		public Material material;
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool isPlaying;
		internal AudioClip lastPlayed;
		public void Play() { isPlaying = true; lastPlayed = clip; }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip oneShot) { lastPlayed = oneShot; }
		public void PlayOneShot(AudioClip oneShot, float volumeScale) { lastPlayed = oneShot; }
		public void Stop() { isPlaying = false; }
	}

	public enum PlayMode { StopSameLayer, StopAll }

	public class AnimationState {
		public string name;
		public float speed = 1f;
		public bool enabled;
	}

	// Keeps a state for each clip name asked for and which one plays.
	public class Animation : Behaviour {
		[NonSerialized] Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		[NonSerialized] internal Queue<string> queued = new Queue<string>();
		internal string playing;

		public AnimationState this[string name] {
			get {
				AnimationState state;
				if (!states.TryGetValue(name, out state)) states[name] = state = new AnimationState { name = name };
				return state;
			}
		}
		public bool isPlaying { get { return playing != null; } }
		public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
		public bool Play(string name, PlayMode mode) {
			queued.Clear();
			playing = this[name].name;
			return true;
		}
		public void PlayQueued(string name) { queued.Enqueue(this[name].name); }
		public void Stop() { playing = null; queued.Clear(); }
	}

	public class ParticleSystem : Component {
		public float emissionRate = 10f, startSpeed = 5f;
		public bool enableEmission = true, isPlaying;
		internal int emitted;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Emit(int count) { emitted += count; }
	}

	// The stand-in for the stats web server: the request's URL goes to the log and it is done at once.
	public class WWW {
		public string url, text = "", error;
		public bool isDone = true;
		public WWW(string url) {
			this.url = url;
			Debug.Log("WWW " + url);
		}
	}
}
