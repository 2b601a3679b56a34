// Part of the Unity 4 engine stand-in (own code, not Unity's): the frame loop, messages, scenes and the
// small engine services (Application, Time, Input, Screen, Debug, PlayerPrefs, Random).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine {
	// What the host program (the example) calls: scenes, prefabs, the frame and the typed input.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static int building = -1;
		static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static int levelToLoad = -1;
		static Stopwatch clock = Stopwatch.StartNew();
		static double nextFrame;

		public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		// A prefab is an asset: never in the scene, never found, no messages; Network.Instantiate finds it by name.
		public static GameObject Prefab(string name) {
			GameObject g = new GameObject(name);
			g.asset = true;
			prefabs[name] = g;
			return g;
		}
		internal static GameObject FindPrefab(string name) { GameObject g; prefabs.TryGetValue(name, out g); return g; }

		internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }
		internal static string SceneName(int index) { return scenes[index].Key; }
		internal static void RequestLoad(int index) { levelToLoad = index; }

		public static void LoadScene(int index) {
			foreach (GameObject g in objects.ToArray()) {
				if (g.transform.parent == null && !g.asset && !g.keep) DestroyNow(g);
			}
			Application.loadedLevel = index;
			building = index;
			Network.sceneViews = 0;
			scenes[index].Value();
			building = -1;
			foreach (GameObject g in objects.ToArray()) Awaken(g);
			Broadcast("OnLevelWasLoaded", index);
		}

		internal static void Awaken(GameObject g) {
			if (building >= 0 || g.isAsset || !g.activeInHierarchy) return;
			foreach (Component c in g.components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.awoken) {
					b.awoken = true;
					Send(b, "Awake");
				}
			}
			foreach (Transform child in g.transform.children.ToArray()) Awaken(child.gameObject);
		}

		internal static GameObject[] Scene() {
			return objects.FindAll(g => !g.destroyed && !g.isAsset && g.activeInHierarchy).ToArray();
		}

		internal static List<MonoBehaviour> Live() {
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject g in Scene()) {
				foreach (Component c in g.components) {
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.enabled && !b.destroyed) live.Add(b);
				}
			}
			return live;
		}

		// A message is found by name on the most derived class, any visibility, with or without its parameters.
		internal static MethodInfo Method(Type type, string name) {
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (candidate.Name == name) m = candidate;
				}
			}
			methods[(type, name)] = m;
			return m;
		}

		internal static bool Send(Component target, string message, params object[] args) {
			MethodInfo m = Method(target.GetType(), message);
			if (m == null) return false;
			ParameterInfo[] parameters = m.GetParameters();
			object[] values = new object[parameters.Length];
			Array.Copy(args, values, Math.Min(args.Length, values.Length));
			try {
				m.Invoke(target, values);
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
				Console.WriteLine("Exception: " + e.InnerException.GetType().Name + " in " + target.GetType().Name + "." + message + ": " + e.InnerException.Message);
			}
			return true;
		}

		internal static void Broadcast(string message, params object[] args) {
			foreach (MonoBehaviour b in Live()) Send(b, message, args);
		}

		public static void Frame() {
			double now = clock.Elapsed.TotalSeconds;
			if (nextFrame > now) Thread.Sleep(TimeSpan.FromSeconds(nextFrame - now));
			nextFrame = Math.Max(nextFrame, now) + 1 / 60.0;
			Time.frameCount++;
			// Every frame is exactly 1/60 s times timeScale in this stub, whatever time really
			// passed, unlike Unity, which measures each frame.
			Time.deltaTime = Time.timeScale / 60f;
			Time.time += Time.deltaTime;
			Network.Receive();
			foreach (Event e in Input.BeginFrame()) Gui(e);
			List<MonoBehaviour> live = Live();
			foreach (MonoBehaviour b in live) {
				if (!b.started && !b.destroyed && b.enabled) {
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in live) {
				if (b.started && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
			}
			Physics.Triggers();
			Network.SendState();
			Gui(new Event(EventType.Repaint));
			foreach (Object o in destroyQueue.ToArray()) {
				if (o is GameObject) DestroyNow((GameObject)o);
				else if (o is Component) {
					o.destroyed = true;
					((Component)o).gameObject.components.Remove((Component)o);
				}
			}
			destroyQueue.Clear();
			if (levelToLoad >= 0) {
				int index = levelToLoad;
				levelToLoad = -1;
				LoadScene(index);
			}
		}

		static void Gui(Event e) {
			Event.current = e;
			GUI.BeginPass(e);
			foreach (MonoBehaviour b in Live()) {
				if (b.started) {
					GUILayout.Reset();
					GUI.color = Color.white;
					Send(b, "OnGUI");
				}
			}
			GUI.EndPass();
		}

		static void DestroyNow(GameObject g) {
			g.destroyed = true;
			objects.Remove(g);
			foreach (Component c in g.components) c.destroyed = true;
			foreach (Transform child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
			if (g.transform.parent != null && !g.transform.parent.gameObject.destroyed) g.transform.SetParent(null);
		}

		// The typed input, applied at the next frame.
		public static void Press(string key) { Input.Queue(key, 0); }
		public static void Hold(string key) { Input.Queue(key, 1); }
		public static void Release(string key) { Input.Queue(key, 2); }
		public static void Axis(string name, float value) { Input.axes[name] = value; }
		public static void Click(string text) { Input.events.Add(new Event(EventType.MouseDown) { click = text }); }
		public static void Set(int control, string value) { Input.events.Add(new Event(EventType.MouseDown) { control = control, value = value }); }

		public static string ScreenText() {
			return "screen " + Screen.width + "x" + Screen.height + " fullscreen " + Screen.fullScreen + "\n" + string.Join("\n", GUI.lines) + "\n";
		}

		// Stands in for the 3D view: each active object with its place and whether its renderers show.
		public static string SceneText() {
			StringBuilder text = new StringBuilder("scene " + Application.loadedLevelName + "\n");
			foreach (GameObject g in Scene()) {
				if (g.transform.parent == null) Describe(g.transform, "", text);
			}
			return text.ToString();
		}

		static void Describe(Transform t, string path, StringBuilder text) {
			if (!t.gameObject.activeSelf) return;
			path += t.gameObject.name;
			Vector3 p = t.position;
			text.Append(string.Format(CultureInfo.InvariantCulture, "{0} ({1:F2}, {2:F2}, {3:F2})", path, p.x, p.y, p.z));
			Renderer r = t.gameObject.GetComponent<Renderer>();
			if (r != null) text.Append(r.enabled ? " shown" : " hidden");
			text.Append('\n');
			foreach (Transform child in t.children) Describe(child, path + "/", text);
		}
	}

	public static class Application {
		public static int loadedLevel = -1;
		public static string loadedLevelName { get { return Engine.SceneName(loadedLevel); } }
		public static void LoadLevel(int index) { Engine.RequestLoad(index); }
		/// <summary>
		/// An unregistered name gives index -1, which in this stub loads nothing and logs nothing,
		/// unlike Unity, which logs an error.
		/// </summary>
		public static void LoadLevel(string name) { Engine.RequestLoad(Engine.SceneIndex(name)); }
	}

	public static class Time {
		public static float time, deltaTime, timeScale = 1f;
		public static int frameCount;
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Screen {
		public static int width = 1280, height = 720;
		public static bool fullScreen, lockCursor;
		/// <summary>
		/// Always reports 1920x1080 at 60 Hz in this stub, unlike Unity, which reports the
		/// display's actual mode.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; } }
		public static void SetResolution(int w, int h, bool full) {
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public static class Input {
		static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>(), tapped = new HashSet<string>();
		static List<KeyValuePair<string, int>> queued = new List<KeyValuePair<string, int>>();
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static List<Event> events = new List<Event>();

		internal static void Queue(string key, int kind) { queued.Add(new KeyValuePair<string, int>(key, kind)); }

		// Keys tapped last frame come up; the queued keys go down, each a KeyDown event for OnGUI.
		internal static List<Event> BeginFrame() {
			down.Clear();
			up = tapped;
			tapped = new HashSet<string>();
			List<Event> frameEvents = new List<Event>();
			foreach (KeyValuePair<string, int> k in queued) {
				if (k.Value == 2) {
					held.Remove(k.Key);
					up.Add(k.Key);
					continue;
				}
				down.Add(k.Key);
				(k.Value == 1 ? held : tapped).Add(k.Key);
				KeyCode code;
				if (Enum.TryParse(k.Key, out code)) frameEvents.Add(new Event(EventType.KeyDown) { keyCode = code });
			}
			queued.Clear();
			frameEvents.AddRange(events);
			events = new List<Event>();
			return frameEvents;
		}

		public static bool GetKey(KeyCode key) { return GetButton(key.ToString()); }
		public static bool GetKeyDown(KeyCode key) { return GetButtonDown(key.ToString()); }
		public static bool GetKeyUp(KeyCode key) { return GetButtonUp(key.ToString()); }
		public static bool GetButton(string name) { return held.Contains(name) || down.Contains(name); }
		public static bool GetButtonDown(string name) { return down.Contains(name); }
		public static bool GetButtonUp(string name) { return up.Contains(name); }
		/// <summary>
		/// Returns the last value set until it is set again, with no smoothing and no return to
		/// zero. In Unity, mouse axes give each frame's movement and key axes ease in and out.
		/// </summary>
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0f; }
	}

	// Kept in a file (STANDIN_PLAYERPREFS), written on each change, so that settings outlive the program.
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string path = Environment.GetEnvironmentVariable("STANDIN_PLAYERPREFS") ?? Path.Combine(Path.GetTempPath(), "standin-playerprefs.txt");

		static Dictionary<string, string> Values() {
			if (values == null) {
				values = new Dictionary<string, string>();
				if (File.Exists(path)) {
					foreach (string line in File.ReadAllLines(path)) {
						int tab = line.IndexOf('\t');
						if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
					}
				}
			}
			return values;
		}

		static void Put(string key, string value) {
			Values()[key] = value;
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values) lines.Add(pair.Key + "\t" + pair.Value);
			File.WriteAllLines(path, lines);
		}

		static string Get(string key) { string v; return Values().TryGetValue(key, out v) ? v : null; }

		/// <summary>
		/// Newlines become spaces in this stub so that each entry fits on one line of the file,
		/// unlike Unity, which stores the string as given.
		/// </summary>
		public static void SetString(string key, string value) { Put(key, value.Replace("\n", " ")); }
		public static void SetFloat(string key, float value) { Put(key, value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetInt(string key, int value) { Put(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static string GetString(string key, string defaultValue) { return Get(key) ?? defaultValue; }
		public static float GetFloat(string key, float defaultValue) { float v; return float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return int.TryParse(Get(key), out v) ? v : defaultValue; }
	}

	// Seeded from STANDIN_SEED where it is set.
	public static class Random {
		static System.Random random = Environment.GetEnvironmentVariable("STANDIN_SEED") == null ? new System.Random() : new System.Random(int.Parse(Environment.GetEnvironmentVariable("STANDIN_SEED")));
		public static int seed { set { random = new System.Random(value); } }
		public static float value { get { return (float)random.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do {
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				} while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
