// A stand-in for the Unity engine's UnityEngine assembly, not Unity itself: a plain scene of
// GameObjects, Components and Transforms under Unity's names and signatures, with only the members
// that the SDK in src/ calls and the few that a host (example/, tests/) needs to build a scene and
// play frames. Nothing is drawn; messages such as Start and Update are sent by the host.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine {
	[Flags]
	public enum HideFlags {
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object {
		bool destroyed;

		public virtual string name { get; set; }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj.destroyed; }

		/// <summary>
		/// As in Unity, a destroyed object compares equal to null.
		/// </summary>
		public static bool operator ==(Object lhs, Object rhs) {
			if (IsNull(lhs) || IsNull(rhs)) { return IsNull(lhs) && IsNull(rhs); }
			return ReferenceEquals(lhs, rhs);
		}
		public static bool operator !=(Object lhs, Object rhs) { return !(lhs == rhs); }
		public static implicit operator bool(Object obj) { return !IsNull(obj); }
		public override bool Equals(object other) { return other is Object obj ? this == obj : other == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Destroys at once; Unity would wait for the end of the frame.
		/// </summary>
		public static void Destroy(Object obj) { DestroyImmediate(obj); }

		public static void DestroyImmediate(Object obj) {
			if (IsNull(obj)) { return; }
			obj.destroyed = true;
			obj.OnDestroyed();
		}

		internal virtual void OnDestroyed() { }

		/// <summary>
		/// Copies a GameObject with its components and children.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			var source = (GameObject)(Object)original;
			var copy = source.Copy();
			if (worldPositionStays) {
				copy.transform.position = source.transform.position;
				copy.transform.rotation = source.transform.rotation;
			}
			copy.transform.SetParent(parent, worldPositionStays);
			return (T)(Object)copy;
		}

		/// <summary>
		/// Calls a message such as Awake or Update by name, public or not; as in Unity, an
		/// exception thrown there is written to standard error and the caller goes on.
		/// </summary>
		internal static void Send(object target, string message) {
			for (var type = target.GetType(); type != null; type = type.BaseType) {
				var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method == null) { continue; }
				try {
					method.Invoke(target, null);
				} catch (TargetInvocationException e) {
					Console.Error.WriteLine(e.InnerException);
				}
				return;
			}
		}
	}

	public sealed class GameObject : Object {
		readonly List<Component> components = new List<Component>();
		bool activeSelf = true;

		public Transform transform { get; }

		public GameObject(string name, params Type[] components) {
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			foreach (var type in components) { AddComponent(type); }
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// A MonoBehaviour gets Awake, then OnEnable.
		/// </summary>
		public Component AddComponent(Type componentType) {
			var component = (Component)Activator.CreateInstance(componentType, true);
			Attach(component);
			return component;
		}

		void Attach(Component component) {
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour) {
				Send(component, "Awake");
				Send(component, "OnEnable");
			}
		}

		public T GetComponent<T>() {
			foreach (var component in components) {
				if (component is T found) { return found; }
			}
			return default(T);
		}

		/// <summary>
		/// Calls the method on each MonoBehaviour of the object, in the order they were added.
		/// </summary>
		public void SendMessage(string methodName) {
			foreach (var component in components.ToArray()) {
				if (component is MonoBehaviour) { Send(component, methodName); }
			}
		}

		internal GameObject Copy() {
			var copy = new GameObject(name + "(Clone)") { hideFlags = hideFlags, activeSelf = activeSelf };
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (var component in components) {
				if (component is Transform) { continue; }
				copy.Attach(component.Clone());
			}
			for (int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).gameObject.Copy().transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		/// <summary>
		/// OnDisable, then OnDestroy on each MonoBehaviour; then the children go, and the object
		/// leaves its parent.
		/// </summary>
		internal override void OnDestroyed() {
			foreach (var component in components) {
				if (component is MonoBehaviour) {
					Send(component, "OnDisable");
					Send(component, "OnDestroy");
				}
			}
			for (int i = transform.childCount - 1; i >= 0; i--) {
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			transform.SetParent(null, false);
			foreach (var component in components) { DestroyImmediate(component); }
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		internal Component Clone() { return (Component)MemberwiseClone(); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		/// <summary>
		/// The object itself first, then its children depth-first; active objects only.
		/// </summary>
		public T GetComponentInChildren<T>() { return Find<T>(transform); }

		static T Find<T>(Transform transform) {
			if (!transform.gameObject.activeInHierarchy) { return default(T); }
			var found = transform.GetComponent<T>();
			for (int i = 0; found == null && i < transform.childCount; i++) {
				found = Find<T>(transform.GetChild(i));
			}
			return found;
		}
	}

	public class MonoBehaviour : Component { }

	public class ScriptableObject : Object {
		/// <summary>
		/// Calls OnEnable on the new instance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject {
			var obj = (T)Activator.CreateInstance(typeof(T), true);
			Send(obj, "OnEnable");
			return obj;
		}

		internal override void OnDestroyed() {
			Send(this, "OnDisable");
			Send(this, "OnDestroy");
		}
	}

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; }

		public string text { get; }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
	}

	/// <summary>
	/// World poses are worked out from the parents' position, rotation and scale, so a parent with
	/// non-uniform scale under a rotation is not sheared as in Unity.
	/// </summary>
	public class Transform : Component {
		readonly List<Transform> children = new List<Transform>();
		Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		/// <summary>
		/// Keeps the world pose, as SetParent(value, true).
		/// </summary>
		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays) {
			var position = this.position;
			var rotation = this.rotation;
			var scale = lossyScale;
			if (_parent != null) { _parent.children.Remove(this); }
			_parent = parent;
			if (parent != null) { parent.children.Add(this); }
			if (worldPositionStays) {
				this.position = position;
				this.rotation = rotation;
				localScale = parent == null ? scale : Divide(scale, parent.lossyScale);
			}
		}

		static Vector3 Divide(Vector3 lhs, Vector3 rhs) { return new Vector3(lhs.x / rhs.x, lhs.y / rhs.y, lhs.z / rhs.z); }

		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = _parent == null ? value : Divide(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), _parent.lossyScale); }
		}

		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale {
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return _parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public int childCount { get { return children.Count; } }

		/// <summary>
		/// Children are in the order they came.
		/// </summary>
		public Transform GetChild(int index) { return children[index]; }
	}
}
