// Stand-in for Unity's UnityEngine engine (not the real engine): Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in EngineHost.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (go is T g) return g;
				foreach (Component c in go.components)
					if (c is T t && !c.destroyed) return t;
			}
			return null;
		}
		/// <summary>
		/// Passes the same argument as DestroyImmediate, so both are handled alike here, while
		/// Unity's Destroy waits until after the current Update loop.
		/// </summary>
		public static void Destroy(Object o) { EngineHost.Destroy(o, true); }
		public static void DestroyImmediate(Object o) { EngineHost.Destroy(o, true); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;

		/// <summary>
		/// Any string is accepted as a tag, unlike Unity, where assigning a tag that is not defined
		/// in the project raises an error.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		// Stand-in: pass typeof(RectTransform) to give the object a RectTransform as its transform.
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool register)
		{
			this.name = name;
			Attach(new Transform());
			if (register) EngineHost.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentT)
					if (!t.gameObject.activeSelfField) return false;
				return !destroyed;
			}
		}
		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			bool was = activeInHierarchy;
			activeSelfField = value;
			if (was != activeInHierarchy) EngineHost.ActivationChanged(this, !was);
		}

		void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(transform is RectTransform))
				{
					RectTransform rt = new RectTransform();
					rt.go = this;
					transform.CopyTo(rt);
					components[0].destroyed = true;
					components[0] = rt;
				}
				return transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineHost.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(Transform t, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			list.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform c in t.children) Collect(c, includeInactive, list);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		// Engine hook: the owning object became active (true) or inactive (false) in the hierarchy.
		internal virtual void OnActivation(bool active) { }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				EngineHost.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && go != null && go.activeInHierarchy; } }
	}

	// Stand-in MonoBehaviour: the message methods (Awake, Start, Update, ...) are found on the script by reflection.
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineHost.Start(this, routine);
		}
		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(this, routine, null); }
		public void StopCoroutine(Coroutine routine) { EngineHost.StopCoroutines(this, null, routine); }
		public static void print(object message) { Debug.Log(message); }
	}
}
