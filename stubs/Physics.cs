// Stands in for the Unity engine's cameras, 2D colliders, raycasts and trigger messages, and input.
// Colliders are boxes; a camera is orthographic and looks down +z. Touches and keys come from the
// host through StandIn.Player.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine {

	/// <summary> An orthographic camera: converts between world, viewport and screen points. </summary>
	public class Camera : Behaviour {
		float? aspect_;

		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; } = true;
		/// <summary> The part of the screen it draws to, from 0 to 1. </summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float aspect { get => aspect_ ?? pixelWidth / (float)pixelHeight; set => aspect_ = value; }
		public Color backgroundColor { get; set; } = Color.black;
		public RenderTexture targetTexture { get; set; }
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public int pixelWidth => Mathf.Max(1, (int)(rect.width * Screen.width));
		public int pixelHeight => Mathf.Max(1, (int)(rect.height * Screen.height));

		/// <summary> The enabled camera tagged MainCamera. </summary>
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

		public void Render() { }

		public Vector3 WorldToViewportPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(rect.x * Screen.width + v.x * pixelWidth, rect.y * Screen.height + v.y * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) =>
			ViewportToWorldPoint(new Vector3((s.x - rect.x * Screen.width) / pixelWidth, (s.y - rect.y * Screen.height) / pixelHeight, s.z));
		public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), Vector3.forward);
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	/// <summary> A set of layers as bits. </summary>
	public struct LayerMask {
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		/// <summary> The layer's number; a name not seen before gets the next free one. </summary>
		public static int NameToLayer(string layerName) {
			if (!names.Contains(layerName)) names.Add(layerName);
			return names.IndexOf(layerName);
		}
		public static string LayerToName(int layer) => layer >= 0 && layer < names.Count ? names[layer] : "";
		public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
	}

	/// <summary> Base of the 2D colliders; an object is given one of its kinds, a box here. </summary>
	public abstract class Collider2D : Behaviour {
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public virtual Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);
		public bool OverlapPoint(Vector2 point) => bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
	}

	/// <summary> A box collider, size by offset, scaled by the transform. </summary>
	public class BoxCollider2D : Collider2D {
		public Vector2 size { get; set; } = Vector2.one;
		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 centre = transform.TransformPoint(offset);
				return new Bounds(centre, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
			}
		}
	}

	public struct RaycastHit2D {
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	/// <summary> Raycasts against the enabled colliders of active objects, and trigger messages. </summary>
	public static class Physics2D {
		const int IgnoreRaycastLayer = 2;
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

		static IEnumerable<Collider2D> Colliders() =>
			Player.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled);

		/// <summary> The first collider the ray meets; a ray with no 2D direction hits the colliders over its origin, nearest the camera first. </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = ~(1 << IgnoreRaycastLayer)) {
			RaycastHit2D best = default;
			float bestZ = float.MaxValue;
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				float t = Enter(b, origin, dir);
				if (t < 0f || t > distance) continue;
				if (best.collider == null || t < best.distance || (t == best.distance && b.center.z < bestZ)) {
					best = new RaycastHit2D { collider = c, point = origin + dir * t, distance = t };
					bestZ = b.center.z;
				}
			}
			return best;
		}

		/// <summary> How far along the ray it enters the box, or -1. </summary>
		static float Enter(Bounds b, Vector2 o, Vector2 d) {
			float tMin = 0f, tMax = float.MaxValue;
			for (int i = 0; i < 2; i++) {
				float min = b.min[i], max = b.max[i];
				if (Mathf.Abs(d[i]) < 1e-8f) {
					if (o[i] < min || o[i] > max) return -1f;
				} else {
					float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
					tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
					tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
					if (tMin > tMax) return -1f;
				}
			}
			return tMin;
		}

		/// <summary> Sends OnTriggerEnter2D to behaviours whose collider began to overlap a trigger, or a collider when theirs is one. </summary>
		internal static void Step() {
			Collider2D[] all = Colliders().ToArray();
			var now = new HashSet<(Collider2D, Collider2D)>();
			foreach (Collider2D a in all)
				foreach (Collider2D b in all)
					if (a != b && a.gameObject != b.gameObject && (a.isTrigger || b.isTrigger) && Overlap(a.bounds, b.bounds)) {
						now.Add((a, b));
						if (!touching.Contains((a, b)))
							foreach (MonoBehaviour m in a.GetComponents<MonoBehaviour>())
								Messages.Send(m, "OnTriggerEnter2D", b);
					}
			touching.Clear();
			touching.UnionWith(now);
		}

		static bool Overlap(Bounds a, Bounds b) =>
			a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Escape = 27, Space = 32, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

	public struct Touch {
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	/// <summary> This frame's touches and keys, as the host queued them; the mouse follows the first touch. </summary>
	public static class Input {
		static readonly Queue<Touch> queued = new Queue<Touch>();
		static readonly Queue<KeyCode> keys = new Queue<KeyCode>();
		static Touch[] current = new Touch[0];
		static KeyCode down, up;
		static Vector3 mouse;

		internal static void Reset() { queued.Clear(); keys.Clear(); current = new Touch[0]; down = up = KeyCode.None; }
		internal static void Queue(Touch touch) { queued.Enqueue(touch); }
		internal static void QueueKey(KeyCode key) { keys.Enqueue(key); }

		internal static void BeginFrame() {
			current = queued.Count > 0 ? new[] { queued.Dequeue() } : new Touch[0];
			if (current.Length > 0) mouse = current[0].position;
			if (up != KeyCode.None) up = KeyCode.None;
			else if (down != KeyCode.None) { up = down; down = KeyCode.None; }
			else if (keys.Count > 0) down = keys.Dequeue();
		}

		public static int touchCount => current.Length;
		public static Touch[] touches => current;
		public static Touch GetTouch(int index) => current[index];
		public static bool touchSupported => true;
		public static bool multiTouchEnabled { get; set; }

		public static Vector3 mousePosition => mouse;
		public static bool GetMouseButtonDown(int button) => button == 0 && current.Any(t => t.phase == TouchPhase.Began);
		public static bool GetMouseButtonUp(int button) => button == 0 && current.Any(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
		public static bool GetMouseButton(int button) => button == 0 && current.Any(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);

		public static bool GetKeyDown(KeyCode key) => down == key;
		public static bool GetKeyUp(KeyCode key) => up == key;
		public static bool GetKey(KeyCode key) => down == key;
	}
}
