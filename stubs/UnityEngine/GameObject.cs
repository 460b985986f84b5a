// Stand-in for UnityEngine.GameObject: name, tag, layer, active state, its components and messages
// sent by name (SendMessage/BroadcastMessage); draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		Transform tr;

		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null, true) { }
		public GameObject(string name, params Type[] components) : this(name, null, true)
		{
			foreach (var t in components) AddComponent(t);
		}

		// Used by Instantiate: copies the transform's local values, does not wake the object.
		internal GameObject(string name, Transform copyFrom, bool active)
		{
			this.name = name;
			activeFlag = active;
			tr = new Transform();
			if (copyFrom != null)
			{
				tr.localPositionRaw = copyFrom.localPositionRaw;
				tr.localRotationRaw = copyFrom.localRotationRaw;
				tr.localScaleRaw = copyFrom.localScaleRaw;
			}
			tr.go = this;
			components.Add(tr);
			Engine.gameObjects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return tr; } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = tr; t != null; t = t.parentRaw)
					if (!t.go.activeFlag) return false;
				return !destroyed;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			bool before = activeInHierarchy;
			activeFlag = value;
			bool after = activeInHierarchy;
			if (before != after) Engine.ActiveChanged(this, after);
		}

		/// <summary>
		/// A tag that is not defined simply gives false here, unlike Unity, which reports an error
		/// for it.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		// Components ------------------------------------------------------------------------

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		public Component AddComponent(Type componentType)
		{
			// Only m_Type0 of each RequireComponent is added here. Unity also adds the second and
			// third required types of the attribute.
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
			var c = (Component)Activator.CreateInstance(componentType, true);
			InitializeSerialized(c);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// Unity's serializer gives a new component's public lists, arrays and [Serializable] class fields empty values.
		static void InitializeSerialized(Component c)
		{
			for (var k = c.GetType(); k != null && k != typeof(Component); k = k.BaseType)
				foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.GetValue(c) != null) continue;
					var t = f.FieldType;
					if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
					else if (t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
						f.SetValue(c, Activator.CreateInstance(t));
				}
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (var c in components)
				if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			var l = new List<Component>();
			foreach (var c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
			return l.ToArray();
		}
		public T[] GetComponents<T>() { return Collect<T>(false, false); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var a = Collect<T>(true, includeInactive);
			return a.Length > 0 ? a[0] : default(T);
		}
		public Component GetComponentInChildren(Type type)
		{
			var l = new List<Component>();
			Collect(this, type, true, false, l);
			return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return Collect<T>(true, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var l = new List<Component>();
			Collect(this, type, true, includeInactive, l);
			return l.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (var t = tr; t != null; t = t.parentRaw)
			{
				if (!t.go.activeInHierarchy) continue;
				var c = t.go.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		T[] Collect<T>(bool children, bool includeInactive)
		{
			var l = new List<Component>();
			Collect(this, typeof(T), children, includeInactive, l);
			var a = new T[l.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)l[i];
			return a;
		}

		static void Collect(GameObject go, Type type, bool children, bool includeInactive, List<Component> into)
		{
			if (children && !includeInactive && !go.activeInHierarchy) return;
			foreach (var c in go.components)
				if (!c.destroyed && type.IsInstanceOfType(c)) into.Add(c);
			if (!children) return;
			foreach (var ch in go.tr.children.ToArray())
				Collect(ch.go, type, true, includeInactive, into);
		}

		// Unity 4 shortcuts.
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		// Messages --------------------------------------------------------------------------

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && Engine.Invoke(b, methodName, value, value != null)) found = true;
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
		}
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy) return;
			// Every level sends with DontRequireReceiver, so this stub never logs a missing
			// receiver. Unity, under RequireReceiver, logs an error when no object in the
			// hierarchy receives the message.
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			foreach (var ch in tr.children.ToArray()) ch.go.BroadcastMessage(methodName, parameter, options);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		// Finding ---------------------------------------------------------------------------

		// Finds an active object by name, or by path ("A/B/C"; a leading '/' means from the root).
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.IndexOf('/') < 0)
			{
				foreach (var go in Engine.gameObjects.ToArray())
					if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
				return null;
			}
			bool rooted = name[0] == '/';
			var path = rooted ? name.Substring(1) : name;
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (var go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || go.name != first || (rooted && go.tr.parentRaw != null)) continue;
				var t = slash < 0 ? go.tr : go.tr.Find(path.Substring(slash + 1));
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			var a = FindGameObjectsWithTag(tag);
			return a.Length > 0 ? a[0] : null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var l = new List<GameObject>();
			foreach (var go in Engine.gameObjects.ToArray())
				if (!go.destroyed && go.tag == tag && go.activeInHierarchy) l.Add(go);
			return l.ToArray();
		}
	}
}
