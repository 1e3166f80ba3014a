// Stands in for the Unity engine's player loop: time, the frame loop, coroutines, destruction, and
// the copying of objects by Instantiate. The host (the start program or a test) drives it through
// UnityEngine.StandIn.Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine {

	/// <summary> The clock, advanced once per frame. </summary>
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup => unscaledTime;
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		/// <summary> When above 0, every frame advances the clock by 1/captureFramerate. </summary>
		public static int captureFramerate { get; set; }
	}

	/// <summary> Something a coroutine yields to wait on. </summary>
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary> Waits until the predicate is true, checked once a frame. </summary>
	public sealed class WaitUntil : YieldInstruction {
		internal readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}

	/// <summary> A running coroutine; yielding it waits until it finishes, and forever if it is stopped. </summary>
	public sealed class Coroutine : YieldInstruction {
		internal enum Phase { Start, Update, EndOfFrame }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done, stopped;
		object waiting;
		float resumeAt;
		int steppedFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

		/// <summary> Ends the coroutine; unless it finished, what waits on it never resumes. </summary>
		internal void Stop(bool finished = false) { stopped |= !done && !finished; done = true; owner.coroutines.Remove(this); }

		bool Ready(Phase phase) {
			if (phase == Phase.Start)
				return true;
			if (waiting is WaitForEndOfFrame)
				return phase == Phase.EndOfFrame;
			if (phase != Phase.Update || Time.frameCount <= steppedFrame)
				return false;
			switch (waiting) {
				case WaitForSeconds _: return Time.time >= resumeAt;
				case Coroutine c:      return c.done && !c.stopped;
				case AsyncOperation o: return o.isDone;
				case WaitUntil u:      return u.predicate();
				default:               return true;
			}
		}

		/// <summary> Runs the routine to its next yield if what it waits on is over. </summary>
		internal void Step(Phase phase) {
			if (done || !Ready(phase))
				return;
			steppedFrame = Time.frameCount;
			try {
				if (!routine.MoveNext()) {
					Stop(true);
					return;
				}
			} catch (Exception e) {
				Stop();
				Player.Fail(e, owner, "coroutine");
				return;
			}
			waiting = routine.Current;
			if (waiting is IEnumerator nested)
				waiting = owner.StartCoroutine(nested);
			else if (waiting is WaitForSeconds w)
				resumeAt = Time.time + w.seconds;
		}
	}
}

namespace UnityEngine.StandIn {

	/// <summary>
	/// The host's handle on the stand-in engine: it runs frames, feeds input and collects the log.
	/// </summary>
	public static class Player {
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		static readonly List<(Object target, float at)> destroyQueue = new List<(Object, float)>();

		/// <summary> Receives every Debug.Log line and every error. </summary>
		public static Action<string> Output = line => { };
		/// <summary> Exceptions thrown by the game's code; the frame loop logs them and goes on, as the engine does. </summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		/// <summary> The host's part of the scene data: called on each placeholder object once it holds its type, to add what a scene would (a touch listener, a camera, a tag). </summary>
		public static Action<GameObject> Dressing = g => { };
		/// <summary> The host's part of the scene data: how many placeholders fill an array field of an object's component. </summary>
		public static Func<Component, string, int> ArrayLength = (owner, field) => 3;
		/// <summary> The host's part of the animation data: the event message each Animator trigger's clip sends. </summary>
		public static readonly Dictionary<string, string> AnimationEvents = new Dictionary<string, string>();

		public static void Log(string line) { Output(line); }

		internal static void Fail(Exception e, Object source, string message) {
			Errors.Add(e);
			Log("Exception in " + source?.GetType().Name + " (" + message + "): " + e);
		}

		/// <summary> Destroys everything and starts the clock again. </summary>
		public static void Reset() {
			foreach (GameObject g in Objects.ToArray())
				if (!g.destroyed && g.transform.parent == null)
					DestroyNow(g);
			Objects.Clear(); Behaviours.Clear(); Coroutines.Clear(); destroyQueue.Clear(); Errors.Clear();
			Placeholders.Reset();
			Input.Reset();
			SceneManagement.SceneManager.Reset();
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.captureFramerate = 0;
		}

		/// <summary> Runs one frame of dt seconds: scene loads, Start, Update, coroutines, LateUpdate, end of frame, destruction. </summary>
		public static void Frame(float dt = 1f / 30f) {
			if (Time.captureFramerate > 0)
				dt = 1f / Time.captureFramerate;
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.BeginFrame();
			SceneManagement.SceneManager.Process();
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (!b.started && b.isActiveAndEnabled && !b.destroyed) {
					b.started = true;
					Messages.Send(b, "Start");
				}
			Send("Update");
			foreach (Coroutine c in Coroutines.ToArray())
				if (c.owner.gameObject.activeInHierarchy) c.Step(Coroutine.Phase.Update);
			Physics2D.Step();
			Send("LateUpdate");
			foreach (Coroutine c in Coroutines.ToArray())
				if (c.owner.gameObject.activeInHierarchy) c.Step(Coroutine.Phase.EndOfFrame);
			foreach (var entry in destroyQueue.ToArray())
				if (entry.at <= Time.time) {
					destroyQueue.Remove(entry);
					if (!entry.target.destroyed) DestroyNow(entry.target);
				}
			Coroutines.RemoveAll(c => c.done);
			Behaviours.RemoveAll(b => b.destroyed);
		}

		static void Send(string message) {
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					Messages.Send(b, message);
		}

		/// <summary> Runs frames for the given time. </summary>
		public static void RunFor(float seconds, float dt = 1f / 30f) {
			for (float t = 0f; t < seconds; t += dt)
				Frame(dt);
		}

		/// <summary> Runs frames until the condition holds or the time is up; tells whether it held. </summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f, float dt = 1f / 30f) {
			for (float t = 0f; t < maxSeconds; t += dt) {
				if (condition()) return true;
				Frame(dt);
			}
			return condition();
		}

		/// <summary> A tap at a screen point: the finger goes down on the next frame and up on the one after. </summary>
		public static void Tap(Vector2 screenPosition) {
			Input.Queue(new Touch { fingerId = 0, position = screenPosition, phase = TouchPhase.Began });
			Input.Queue(new Touch { fingerId = 0, position = screenPosition, phase = TouchPhase.Ended });
		}

		/// <summary>
		/// A finger put down at from, moved to to over the given number of frames, held there for holdFrames, and lifted. A
		/// resting finger still reports moves, each under a pixel, so the hold comes as moves that stay at the point.
		/// </summary>
		public static void Drag(Vector2 from, Vector2 to, int steps = 10, int holdFrames = 0) {
			Input.Queue(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
			Vector2 last = from;
			for (int i = 1; i <= steps; i++) {
				Vector2 p = Vector2.Lerp(from, to, i / (float)steps);
				Input.Queue(new Touch { fingerId = 0, position = p, deltaPosition = p - last, phase = TouchPhase.Moved });
				last = p;
			}
			for (int i = 0; i < holdFrames; i++)
				Input.Queue(new Touch { fingerId = 0, position = to, phase = TouchPhase.Moved });
			Input.Queue(new Touch { fingerId = 0, position = to, phase = TouchPhase.Ended });
		}

		/// <summary> The key goes down on the next frame and up on the one after. </summary>
		public static void PressKey(KeyCode key) { Input.QueueKey(key); }

		/// <summary> The active object with this name, or null. </summary>
		public static GameObject Find(string name) => GameObject.Find(name);

		/// <summary> The screen point over the middle of the object's collider (or its position) as Camera.main sees it. </summary>
		public static Vector2 ScreenPointOf(GameObject target) {
			Collider2D collider = target.GetComponent<Collider2D>();
			Vector3 world = collider != null ? collider.bounds.center : target.transform.position;
			return Camera.main.WorldToScreenPoint(world);
		}

		internal static void Destroy(Object target, float t) { destroyQueue.Add((target, Time.time + t)); }

		/// <summary> Sends OnDisable and OnDestroy, stops coroutines and removes the object. </summary>
		internal static void DestroyNow(Object target) {
			if (target is GameObject g) {
				foreach (Transform child in g.transform.children.ToArray())
					DestroyNow(child.gameObject);
				for (int i = g.components.Count - 1; i >= 0; i--)
					DestroyComponent(g.components[i]);
				g.transform.parent?.children.Remove(g.transform);
				g.destroyed = true;
				Objects.Remove(g);
			} else if (target is Transform t) {
				DestroyNow(t.gameObject);
			} else if (target is Component c) {
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			} else {
				target.destroyed = true;
			}
		}

		static void DestroyComponent(Component c) {
			if (c.destroyed) return;
			if (c is MonoBehaviour b) {
				if (b.awoken && b.isActiveAndEnabled) Messages.Send(b, "OnDisable");
				if (b.awoken) Messages.Send(b, "OnDestroy");
				b.StopAllCoroutines();
			}
			c.destroyed = true;
		}

		/// <summary> Sends Awake (once) and OnEnable, as when a component comes into the active world. </summary>
		internal static void Awaken(Component c) {
			if (!(c is MonoBehaviour b) || b.destroyed)
				return;
			if (!b.awoken) {
				b.awoken = true;
				Behaviours.Add(b);
				Messages.Send(b, "Awake");
			}
			if (b.isActiveAndEnabled)
				Messages.Send(b, "OnEnable");
		}

		/// <summary> The object and those children that follow it went in or out of the active world. </summary>
		internal static void ActivationChanged(GameObject g, bool active) {
			foreach (Component c in g.components.ToArray()) {
				if (active) {
					Awaken(c);
				} else if (c is MonoBehaviour b && b.awoken) {
					if (b.enabled) Messages.Send(b, "OnDisable");
					b.StopAllCoroutines();
				}
			}
			foreach (Transform child in g.transform.children.ToArray())
				if (child.gameObject.activeSelf)
					ActivationChanged(child.gameObject, active);
		}

		internal static void EnabledChanged(Behaviour b, bool enabled) {
			if (b is MonoBehaviour m && m.awoken && m.gameObject.activeInHierarchy)
				Messages.Send(m, enabled ? "OnEnable" : "OnDisable");
		}
	}

	/// <summary> Copies objects for Instantiate: the whole GameObject tree, with the serialized fields of each component. </summary>
	static class Cloner {
		public static Object Clone(Object original, Transform parent) {
			if (original is GameObject g)
				return CloneTree(g, parent);
			if (original is Component c) {
				GameObject copy = CloneTree(c.gameObject, parent);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			Object asset = (Object)Activator.CreateInstance(original.GetType());
			asset.name = original.name + "(Clone)";
			return asset;
		}

		static GameObject CloneTree(GameObject original, Transform parent) {
			var map = new Dictionary<Object, Object>();
			GameObject copy = Build(original, map);
			copy.name = original.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component from && !(from is Transform))
					CopyValues(from, (Component)pair.Value, map);
			if (parent != null)
				copy.transform.SetParent(parent, false);
			if (copy.activeInHierarchy)
				Player.ActivationChanged(copy, true);
			return copy;
		}

		static GameObject Build(GameObject original, Dictionary<Object, Object> map) {
			var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			if (!original.activeSelf) copy.SetActive(false);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			map[original] = copy;
			map[original.transform] = copy.transform;
			foreach (Component c in original.components.Skip(1)) {
				var made = (Component)Activator.CreateInstance(c.GetType(), true);
				made.gameObject = copy;
				made.name = copy.name;
				copy.components.Add(made);
				map[c] = made;
			}
			foreach (Transform child in original.transform.children) {
				GameObject childCopy = Build(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly || t.Namespace == "TMPro" || t.Namespace == "SVGImporter";

		/// <summary> The engine's own components copy their settings; the game's copy their serialized fields. </summary>
		static void CopyValues(Component from, Component to, Dictionary<Object, Object> map) {
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) {
				if (IsEngineType(t)) {
					foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
						if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null)
							p.SetValue(to, Copy(p.GetValue(from), map));
				} else {
					foreach (FieldInfo f in Placeholders.SerializedFields(t))
						f.SetValue(to, Copy(f.GetValue(from), map));
				}
			}
		}

		/// <summary> A serialized value's copy: references into the copied tree point at the copies. </summary>
		internal static object Copy(object value, Dictionary<Object, Object> map) {
			switch (value) {
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case Array a:
					var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map), i);
					return array;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Copy(item, map));
				return list;
			}
			if (type.IsClass && type != typeof(string) && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !IsEngineType(type)) {
				object copy = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in Placeholders.SerializedFields(type))
					f.SetValue(copy, Copy(f.GetValue(value), map));
				return copy;
			}
			return value;
		}
	}

	/// <summary>
	/// Stands in for the scene files: fills the serialized references of the objects a scene holds with
	/// blank placeholders of their declared types. A reference to a type with a static Manager, or a
	/// field named as a prefab, gets a prefab asset that Instantiate copies into the world.
	/// </summary>
	static class Placeholders {
		const int MaxDepth = 4;
		static readonly Dictionary<Type, Component> prefabs = new Dictionary<Type, Component>();
		static int depth, building, count;

		/// <summary> Assets by type and name: every scene that names an asset gets the same one, as from the project. </summary>
		static readonly Dictionary<(Type, string), Object> assets = new Dictionary<(Type, string), Object>();
		internal static void Reset() { prefabs.Clear(); assets.Clear(); count = 0; }

		/// <summary> Public and [SerializeField] fields declared on this type. </summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type t) =>
			t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
			 .Where(f => !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
			             && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)));

		internal static Type Concrete(Type type) =>
			type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);

		/// <summary> Makes the object of a scene: a GameObject holding the type, filled with placeholders. </summary>
		internal static GameObject Make(string name, Type type) {
			building++;
			try {
				var g = new GameObject(name);
				g.SetActive(false);
				Dress(g, type);
				g.SetActive(true);
				return g;
			} finally {
				building--;
			}
		}

		static void Dress(GameObject g, Type type) {
			if (type != null && typeof(Component).IsAssignableFrom(type) && g.GetComponent(type) == null)
				g.AddComponent(type);
			if (g.GetComponent<Renderer>() == null) g.AddComponent<SpriteRenderer>();
			if (g.GetComponent<Collider2D>() == null) g.AddComponent<BoxCollider2D>();
			Player.Dressing(g);
		}

		internal static void Fill(Component c) {
			if (building == 0 || depth >= MaxDepth || IsEngine(c.GetType()))
				return;
			depth++;
			try {
				for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
					foreach (FieldInfo f in SerializedFields(t)) {
						object value = f.GetValue(c);
						if (value == null || (value is Array a && a.Length == 0 && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType())))
							f.SetValue(c, Blank(f.FieldType, f.Name, c));
					}
			} finally {
				depth--;
			}
		}

		static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

		static object Blank(Type type, string name, Component owner) {
			if (type == typeof(string))
				return string.Empty;
			if (type.IsArray) {
				Type element = type.GetElementType();
				if (!typeof(Object).IsAssignableFrom(element))
					return Array.CreateInstance(element, 0);
				int length = Player.ArrayLength(owner, name);
				Array array = Array.CreateInstance(element, length);
				for (int i = 0; i < length; i++) array.SetValue(Blank(element, name + "_" + i, owner), i);
				return array;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				bool prefab = name.EndsWith("Prefab") || type.GetProperty("Manager", BindingFlags.Static | BindingFlags.Public) != null;
				if (prefab)
					return Prefab(type);
				var g = new GameObject(name);
				g.SetActive(false);
				g.transform.SetParent(owner.transform, false);
				// What a scene's room holds stands apart, so a touch finds each; the parts of any other object stand at its place.
				if (owner.transform.parent == null && !owner.gameObject.asset)
					g.transform.position = new Vector3(3f * ++count, 0f, 0f);
				Dress(g, type == typeof(GameObject) ? null : type);
				g.SetActive(true);
				return type == typeof(GameObject) ? (object)g : g.GetComponent(type);
			}
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract) {
				if (!assets.TryGetValue((type, name), out Object asset)) {
					asset = (Object)Activator.CreateInstance(type);
					asset.name = name;
					assets[(type, name)] = asset;
				}
				return asset;
			}
			if (type.IsClass && type.IsSerializable && type != typeof(string) && !type.IsAbstract && !type.IsGenericType) {
				object value = Activator.CreateInstance(type, true);
				foreach (FieldInfo f in SerializedFields(type))
					if (f.GetValue(value) == null && typeof(Object).IsAssignableFrom(f.FieldType))
						f.SetValue(value, Blank(f.FieldType, f.Name, owner));
				return value;
			}
			return null;
		}

		/// <summary> The prefab asset of a type: outside the world, so it runs nothing until copied. </summary>
		static object Prefab(Type type) {
			Type key = type == typeof(GameObject) ? typeof(Transform) : type;
			if (!prefabs.TryGetValue(key, out Component c) || c == null) {
				var g = new GameObject(type.Name);
				g.asset = true;
				Player.Objects.Remove(g);
				building++;
				try { Dress(g, type == typeof(GameObject) ? null : type); } finally { building--; }
				prefabs[key] = c = g.GetComponent(key);
			}
			return type == typeof(GameObject) ? (object)c.gameObject : c;
		}
	}
}
