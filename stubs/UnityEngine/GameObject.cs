// Stand-in for the Unity engine's GameObject: components, tags, the Unity 3 active flag and
// SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class GameObject : Object
	{
		public override string name { get; set; }
		public string tag = "Untagged";
		internal bool activeSelf = true;
		internal bool keepOnLoad;
		internal bool isPrefab;
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			Engine.Register(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public bool active
		{
			get { return activeSelf && !destroyed; }
			set
			{
				if (value == activeSelf) return;
				activeSelf = value;
				foreach (Component c in components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if (b == null || isPrefab) continue;
					if (value) Engine.Wake(b);
					else if (b.enabled && b.awake) Engine.Call(b, "OnDisable");
					if (!value && b is MonoBehaviour mb) mb.StopAllCoroutines();
				}
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform) child.gameObject.SetActiveRecursively(state);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array here, where Unity throws.
			return Engine.Live().Where(g => g.active && g.tag == tag).ToArray();
		}

		public static GameObject Find(string name)
		{
			// Only an exact name matches here; Unity also takes a path such as "Parent/Child".
			return Engine.Live().FirstOrDefault(g => g.active && g.name == name);
		}

		internal void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			Attach(c);
			if (c is Behaviour b && !isPrefab) Engine.Wake(b);
			return c;
		}

		public Component AddComponent(string className)
		{
			// A class name that matches no type throws here, where Unity logs an error and returns
			// null.
			return AddComponent(Engine.FindType(className));
		}

		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c); }
		public Component GetComponent(string type) { return GetComponent(Engine.FindType(type)); }
		public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() where T : class { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() where T : class
		{
			var found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> found) where T : class
		{
			if (!active) return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform) child.gameObject.Collect(found);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null) continue;
				received = true;
				object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { value };
				Engine.Invoke(c, m, args);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.Log("SendMessage " + methodName + " has no receiver!");
		}
	}
}
