// Part of the Unity 4 engine stand-in (own code, not Unity's): objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		[NonSerialized] string objName = "";
		[NonSerialized] internal bool destroyed;

		internal virtual Object Named() { return this; }
		public string name { get { return Named().objName; } set { Named().objName = value; } }

		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) { return Clone(original, null, Quaternion.identity, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation, null); }
		public static void Destroy(Object obj) { if (obj != null) Engine.destroyQueue.Add(obj); }
		public static void DontDestroyOnLoad(Object target) { GameObject g = target as GameObject ?? ((Component)target).gameObject; g.transform.root.gameObject.keep = true; }

		/// <summary>
		/// Only components are searched here, so GameObject or any other non-component type gives
		/// an empty array. Unity returns the matching objects instead.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type) {
			List<Component> found = new List<Component>();
			foreach (GameObject g in Engine.Scene()) {
				foreach (Component c in g.components) {
					if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static Object FindObjectOfType(Type type) {
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// Clones the whole hierarchy: the engine's state and the scripts' public fields are copied, and fields that
		// point into the hierarchy point into the clone; prefabs, clips and textures are shared.
		internal static Object Clone(Object original, Vector3? position, Quaternion rotation, Action<GameObject> beforeAwake) {
			// Only game objects and components can be cloned in this stub: this cast throws for
			// any other Object, such as a material, while Unity's Instantiate copies it.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map) {
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			}
			if (position != null) {
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation;
			}
			if (beforeAwake != null) beforeAwake(copy);
			Engine.Awaken(copy);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map) {
			GameObject g = new GameObject(source.name);
			g.tag = source.tag;
			g.layer = source.layer;
			g.activeSelf = source.activeSelf;
			g.transform.SetParent(parent);
			map[source] = g;
			map[source.transform] = g.transform;
			foreach (Component c in source.components) {
				if (!(c is Transform)) map[c] = g.Attach(c.GetType());
			}
			foreach (Transform child in source.transform.children) CloneTree(child.gameObject, g.transform, map);
			return g;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map) {
			for (Type t = source.GetType(); t != typeof(Object); t = t.BaseType) {
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private script fields are skipped here even when marked with SerializeField,
					// although Unity's Instantiate copies them.
					if (f.IsNotSerialized || !engine && !f.IsPublic) continue;
					f.SetValue(target, CopyValue(f.GetValue(source), map));
				}
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map) {
			object mapped;
			if (value == null || value is string || value.GetType().IsValueType) return value;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			if (value is Array) {
				Array source = (Array)value;
				Array copy = Array.CreateInstance(source.GetType().GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map), i);
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object o in (IList)value) copy.Add(CopyValue(o, map));
				return copy;
			}
			if (value.GetType().IsSerializable) return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			return value;
		}
	}

	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> components = new List<Component>();
		internal bool asset, keep, activeSelf = true;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") {}
		public GameObject(string name) {
			this.name = name;
			transform = (Transform)Attach(typeof(Transform));
			Engine.objects.Add(this);
		}

		internal Component Attach(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.go = this;
			components.Add(c);
			return c;
		}

		internal bool isAsset { get { return transform.root.gameObject.asset; } }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeSelf; } set { SetActive(value); } }
		public void SetActive(bool value) {
			activeSelf = value;
			if (value) Engine.Awaken(this);
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) {
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			}
			return null;
		}
		/// <summary>
		/// Components on inactive children are collected too in this stub. Unity's form without
		/// arguments leaves them out.
		/// </summary>
		public T[] GetComponentsInChildren<T>() where T : Component {
			List<T> found = new List<T>();
			Collect(transform, found);
			return found.ToArray();
		}
		static void Collect<T>(Transform t, List<T> found) where T : Component {
			foreach (Component c in t.gameObject.components) {
				if (c is T && !c.destroyed) found.Add((T)c);
			}
			foreach (Transform child in t.children) Collect(child, found);
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = Attach(type);
			if (c is NetworkView && Engine.building >= 0) ((NetworkView)c).viewID = Network.SceneViewID();
			Engine.Awaken(this);
			return c;
		}

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		/// <summary>
		/// Only whole names are compared here, so a path such as "Parent/Child" does not find the
		/// child, whereas Unity follows the path.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject g in Engine.Scene()) {
				if (g.name == name) return g;
			}
			return null;
		}
	}

	public class Component : Object {
		[NonSerialized] internal GameObject go;
		internal override Object Named() { return go; }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(); }

		public Camera camera { get { return go.camera; } }
		public Animation animation { get { return go.animation; } }
		public Renderer renderer { get { return go.renderer; } }
		public NetworkView networkView { get { return go.networkView; } }
		public AudioSource audio { get { return go.audio; } }
		public Collider collider { get { return go.collider; } }
		public ParticleSystem particleSystem { get { return go.particleSystem; } }
		public Light light { get { return go.light; } }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal bool awoken, started;
	}

	public class Transform : Component {
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		[NonSerialized] Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Transform parent {
			get { return parentTransform; }
			// Keeps the world position and rotation but leaves localScale unchanged, so the world
			// scale changes under a scaled parent. Unity adjusts localScale to keep it.
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				SetParent(value);
				position = p;
				rotation = r;
			}
		}
		internal void SetParent(Transform t) {
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = t;
			if (t != null) t.children.Add(this);
		}
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		/// <summary>
		/// Scales are multiplied axis by axis without the parents' rotations. This agrees with
		/// Unity only when no rotated parent has a non-uniform scale.
		/// </summary>
		public Vector3 lossyScale { get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); } }

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}
		// Unity 4's obsolete forms: the axis runs through the transform's position, the angle is in radians.
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation; }
		public void RotateAroundLocal(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis); }
	}
}
