// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: the shortcuts, the
// enabled flag and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool active { get { return gameObject.active; } set { gameObject.active = value; } }
		public Transform transform { get { return gameObject.transform; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Camera camera { get { return gameObject.camera; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Animation animation { get { return gameObject.animation; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		/// <summary>
		/// A name that matches no class throws here, since Engine.FindType uses First, where Unity
		/// returns null.
		/// </summary>
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool isEnabled = true;
		internal bool awake;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (value == isEnabled) return;
				isEnabled = value;
				if (!awake || !gameObject.active || gameObject.isPrefab) return;
				Engine.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal string methodName;
		internal object waitingOn;
		internal float resumeAt;
		internal int lastFrame;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return Run(routine, null); }

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { value };
			return Run((IEnumerator)m.Invoke(this, args), methodName);
		}

		Coroutine Run(IEnumerator routine, string methodName)
		{
			// As in Unity, the routine runs to its first yield before it can be stopped by name.
			var co = new Coroutine { routine = routine, methodName = methodName };
			Engine.Step(this, co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine co in coroutines)
				if (co.methodName == methodName) co.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in coroutines) co.done = true;
		}
	}
}
