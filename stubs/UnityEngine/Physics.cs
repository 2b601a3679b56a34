// Part of the Unity 4 engine stand-in (own code, not Unity's): plain physics on axis-aligned colliders.
// Layers: 0 the level, 8 the players' bodies, 9 hitboxes.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 center;
		internal virtual Vector3 Extents() { return Vector3.zero; }
		internal Vector3 Min() { return transform.TransformPoint(center) - Extents(); }
		internal Vector3 Max() { return transform.TransformPoint(center) + Extents(); }
		internal bool Overlaps(Collider other) {
			Vector3 a = Min(), b = Max(), c = other.Min(), d = other.Max();
			return a.x <= d.x && c.x <= b.x && a.y <= d.y && c.y <= b.y && a.z <= d.z && c.z <= b.z;
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;
		internal override Vector3 Extents() { return Vector3.Scale(size, transform.lossyScale) * 0.5f; }
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;
		/// <summary>
		/// The radius ignores the transform's scale here, whereas Unity scales it by the largest
		/// axis of the lossy scale.
		/// </summary>
		internal override Vector3 Extents() { return Vector3.one * radius; }
	}

	public class CharacterController : Collider {
		public float height = 2f, radius = 0.5f;
		public bool isGrounded;
		public Vector3 velocity;
		/// <summary>
		/// Height and radius ignore the transform's scale in this stub, unlike Unity's
		/// CharacterController.
		/// </summary>
		internal override Vector3 Extents() { return new Vector3(radius, height * 0.5f, radius); }

		// Moves, and stands on the top of a box collider below that the move would pass.
		public CollisionFlags Move(Vector3 motion) {
			Vector3 from = transform.position;
			Vector3 to = from + motion;
			float feet = Min().y;
			isGrounded = false;
			if (motion.y <= 0) {
				foreach (Collider c in Physics.Colliders()) {
					Vector3 min = c.Min(), max = c.Max();
					if (!(c is BoxCollider) || c.transform.root == transform.root || to.x < min.x || to.x > max.x || to.z < min.z || to.z > max.z) continue;
					if (max.y <= feet + 0.01f && feet + motion.y <= max.y && (!isGrounded || max.y > to.y - (from.y - feet))) {
						to.y = max.y + (from.y - feet);
						isGrounded = true;
					}
				}
			}
			transform.position = to;
			velocity = Time.deltaTime > 0 ? (to - from) / Time.deltaTime : Vector3.zero;
			return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		internal static List<Collider> Colliders() {
			List<Collider> found = new List<Collider>();
			foreach (GameObject g in Engine.Scene()) {
				foreach (Component c in g.components) {
					Collider collider = c as Collider;
					if (collider != null && collider.enabled && !collider.isTrigger && !c.destroyed) found.Add(collider);
				}
			}
			return found;
		}

		// The nearest enabled non-trigger collider on a layer in the mask; none from inside a collider.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) {
			return Cast(ray, 0f, out hitInfo, distance, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, float distance, int layerMask) {
			RaycastHit hit;
			return Cast(ray, radius, out hit, distance, layerMask);
		}

		static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float distance, int layerMask) {
			hitInfo = new RaycastHit();
			float nearest = distance;
			foreach (Collider c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 min = c.Min() - Vector3.one * radius, max = c.Max() + Vector3.one * radius;
				float enter = 0f, exit = float.MaxValue;
				int axis = -1;
				for (int i = 0; i < 3; i++) {
					if (Mathf.Abs(ray.direction[i]) < 1e-8f) {
						if (ray.origin[i] < min[i] || ray.origin[i] > max[i]) exit = -1f;
						continue;
					}
					float t1 = (min[i] - ray.origin[i]) / ray.direction[i], t2 = (max[i] - ray.origin[i]) / ray.direction[i];
					if (Mathf.Min(t1, t2) > enter) {
						enter = Mathf.Min(t1, t2);
						axis = i;
					}
					exit = Mathf.Min(exit, Mathf.Max(t1, t2));
				}
				if (axis < 0 || enter > exit || enter > nearest) continue;
				nearest = enter;
				Vector3 normal = Vector3.zero;
				normal[axis] = ray.direction[axis] > 0 ? -1f : 1f;
				hitInfo = new RaycastHit { point = ray.GetPoint(enter), normal = normal, distance = enter, collider = c };
			}
			return hitInfo.collider != null;
		}

		// OnTriggerStay for each trigger and the colliders in it.
		internal static void Triggers() {
			List<Collider> colliders = Colliders();
			foreach (GameObject g in Engine.Scene()) {
				foreach (Component c in g.components.ToArray()) {
					Collider trigger = c as Collider;
					if (trigger == null || !trigger.isTrigger || !trigger.enabled) continue;
					foreach (Collider other in colliders) {
						if (other.gameObject == g || !trigger.Overlaps(other)) continue;
						foreach (Component b in g.components.ToArray()) {
							// Only behaviours on the trigger's own object get the message here.
							// Unity sends OnTriggerStay to the other collider's object as well.
							if (b is MonoBehaviour && ((MonoBehaviour)b).enabled) Engine.Send(b, "OnTriggerStay", other);
						}
					}
				}
			}
		}
	}
}
