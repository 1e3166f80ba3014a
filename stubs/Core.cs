// Stands in for the Unity engine: objects, game objects, components, behaviours and transforms.
// Lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are sent by
// name, as the engine does; StandIn.Player runs the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine {

	/// <summary> Base of everything the engine owns. A destroyed object compares equal to null. </summary>
	public class Object {
		internal bool destroyed;
		public string name { get; set; } = string.Empty;

		public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
		public override int GetHashCode() => GetInstanceID();
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T copy = Instantiate(original);
			Transform t = copy is GameObject g ? g.transform : copy is Component c ? c.transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static Object Instantiate(Object original) => Instantiate<Object>(original);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate<Object>(original, position, rotation);

		/// <summary> Destroys the object at the end of the frame, or after t seconds. </summary>
		public static void Destroy(Object obj, float t = 0f) {
			if (!IsNull(obj))
				Player.Destroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) {
			if (!IsNull(obj))
				Player.DestroyNow(obj);
		}
		/// <summary> Keeps the object's root alive through scene loads. </summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject g = target as GameObject ?? (target as Component)?.gameObject;
			if (g != null)
				g.transform.root.gameObject.persistent = true;
		}
		public static T FindObjectOfType<T>() where T : Object {
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			var found = new List<T>();
			foreach (GameObject g in Player.Objects)
				if (g.activeInHierarchy) {
					if (g is T go) found.Add(go);
					foreach (Component c in g.components)
						if (c is T tc && !(c is Behaviour b && !b.enabled)) found.Add(tc);
				}
			return found.ToArray();
		}
	}

	/// <summary> An object in the world: a name, a transform, components, and whether it is active. </summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent, asset;
		bool activeSelf_ = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			AddComponent(typeof(Transform));
			Player.Objects.Add(this);
			foreach (Type type in components)
				AddComponent(type);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public SceneManagement.Scene scene => SceneManagement.SceneManager.SceneOf(this);
		public bool CompareTag(string tag) => this.tag == tag;

		public bool activeSelf => activeSelf_;
		/// <summary> Active, and so are all its parents; prefab assets are never in the world. </summary>
		public bool activeInHierarchy => !destroyed && !asset && activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		/// <summary> Calls the named method on every MonoBehaviour of this object. </summary>
		public void SendMessage(string methodName) {
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour b)
					Messages.Send(b, methodName);
		}

		public void SetActive(bool value) {
			if (activeSelf_ == value)
				return;
			bool was = activeInHierarchy;
			activeSelf_ = value;
			if (was != activeInHierarchy)
				Player.ActivationChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (type.IsAbstract)
				type = Placeholders.Concrete(type);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type needed in new[] { require.m_Type0, require.m_Type1 })
					if (needed != null && GetComponent(needed) == null)
						AddComponent(needed);
			Placeholders.Fill(c);
			if (activeInHierarchy)
				Player.Awaken(c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>() {
			var found = new List<T>();
			foreach (Component c in components)
				if (c is T t && !c.destroyed) found.Add(t);
			return found.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}
		static void CollectInChildren<T>(GameObject g, bool includeInactive, List<T> found) {
			if (!includeInactive && !g.activeInHierarchy && !g.asset)
				return;
			found.AddRange(g.GetComponents<T>());
			foreach (Transform child in g.transform.children)
				CollectInChildren(child.gameObject, includeInactive, found);
		}

		/// <summary> The first active object in the world with this name. </summary>
		public static GameObject Find(string name) {
			foreach (GameObject g in Player.Objects)
				if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}
	}

	/// <summary> A part attached to a GameObject. </summary>
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		public bool CompareTag(string tag) => gameObject.CompareTag(tag);
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	/// <summary> A component that can be switched on and off. </summary>
	public class Behaviour : Component {
		bool enabled_ = true;
		public bool enabled {
			get => enabled_;
			set {
				if (enabled_ == value) return;
				enabled_ = value;
				Player.EnabledChanged(this, value);
			}
		}
		public bool isActiveAndEnabled => enabled_ && gameObject != null && gameObject.activeInHierarchy;
	}

	/// <summary> Base of the game's scripts: coroutines and the lifecycle messages. </summary>
	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary> Starts the routine now; it runs until its first yield before this returns. </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			Player.Coroutines.Add(c);
			c.Step(Coroutine.Phase.Start);
			return c;
		}
		public Coroutine StartCoroutine(string methodName) =>
			StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null));

		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in coroutines.ToArray())
				if (c.routine == routine) c.Stop();
		}
		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines.ToArray())
				c.Stop();
		}

		/// <summary> Calls the named method after time seconds. </summary>
		public void Invoke(string methodName, float time) { StartCoroutine(Invoked(methodName, time)); }
		IEnumerator Invoked(string methodName, float time) {
			yield return new WaitForSeconds(time);
			Messages.Find(GetType(), methodName)?.Invoke(this, null);
		}
	}

	/// <summary> Position, rotation and scale, and the parent/child hierarchy. </summary>
	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent_;
		Vector3 localPosition_, localScale_ = Vector3.one;
		Quaternion localRotation_ = Quaternion.identity;

		public Transform parent { get => parent_; set => SetParent(value, true); }
		public Transform root => parent_ == null ? this : parent_.root;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		public void SetParent(Transform p) { SetParent(p, true); }
		/// <summary> Moves this under p; with worldPositionStays the world position, rotation and scale are kept. </summary>
		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			parent_?.children.Remove(this);
			parent_ = p;
			p?.children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != gameObject.activeInHierarchy)
				Player.ActivationChanged(gameObject, !wasActive);
		}
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		/// <summary> The child with this name, or a path of names separated by '/'. </summary>
		public Transform Find(string n) {
			Transform t = this;
			foreach (string part in n.Split('/')) {
				t = t.children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
		public Vector3 localScale { get => localScale_; set => localScale_ = value; }
		public Quaternion localRotation { get => localRotation_; set => localRotation_ = value; }
		public Vector3 localEulerAngles { get => localRotation_.eulerAngles; set => localRotation_ = Quaternion.Euler(value); }

		public Vector3 lossyScale => parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_);
		public Quaternion rotation {
			get => parent_ == null ? localRotation_ : parent_.rotation * localRotation_;
			set => localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 position {
			get => TransformPoint(Vector3.zero);
			set => localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value);
		}
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		/// <summary> A point in this transform's space, in world space. </summary>
		public Vector3 TransformPoint(Vector3 p) {
			Vector3 local = localPosition_ + localRotation_ * Vector3.Scale(localScale_, p);
			return parent_ == null ? local : parent_.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 local = parent_ == null ? p : parent_.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRotation_) * (local - localPosition_);
			return new Vector3(Div(v.x, localScale_.x), Div(v.y, localScale_.y), Div(v.z, localScale_.z));
		}

		public void Translate(Vector3 translation) { position += rotation * translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 eulers) { localRotation_ = localRotation_ * Quaternion.Euler(eulers); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 axis, float angle) { localRotation_ = localRotation_ * Quaternion.AngleAxis(angle, axis); }
	}

	/// <summary> A transform laid out in a UI rectangle. </summary>
	public class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
	}

	/// <summary> Marks a private field as set in the editor. </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	/// <summary> Adding the component also adds the components it needs. </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type m_Type0, m_Type1;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}

	/// <summary> Only one of the component per GameObject. </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisallowMultipleComponent : Attribute { }

	/// <summary> Finds lifecycle message methods by name, as the engine does. </summary>
	static class Messages {
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		public static MethodInfo Find(Type type, string name) {
			if (cache.TryGetValue((type, name), out MethodInfo m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
			return cache[(type, name)] = m;
		}

		/// <summary> Sends the message; a Start or other message that returns IEnumerator runs as a coroutine. </summary>
		public static void Send(MonoBehaviour b, string name, object argument = null) {
			MethodInfo m = Find(b.GetType(), name);
			if (m == null)
				return;
			object result;
			try {
				result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { argument });
			} catch (TargetInvocationException e) {
				Player.Fail(e.InnerException, b, name);
				return;
			}
			if (result is IEnumerator routine && b.gameObject.activeInHierarchy)
				b.StartCoroutine(routine);
		}
	}
}
