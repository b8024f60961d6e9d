// The engine stand-in's own loop, for the host: frames, lifecycle calls, coroutines, destruction
// and scene loading. Unity itself does this work; nothing here draws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// A fixed frame of 1/30 s, where Unity's frame time follows the real clock; unscaledTime
		/// and Time.time only move when Frame runs.
		/// </summary>
		public const float FrameTime = 1f / 30f;
		public static Func<string, bool> SceneBuilder;
		public static int frameCount;
		public static float unscaledTime;
		public static Touch[] nextTouches;
		static bool building;
		static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Object> toDestroy = new List<Object>();
		static List<AsyncOperation> loads = new List<AsyncOperation>();
		static string pendingLevel;

		internal static void Register(GameObject go) { objects.Add(go); }

		public static IEnumerable<GameObject> Live() { return objects.Where(g => !g.destroyed && !g.isPrefab).ToList(); }

		/// <summary>Takes an object and its children out of the scene: a prefab is never updated or found.</summary>
		public static void MakePrefab(GameObject go)
		{
			go.isPrefab = true;
			objects.Remove(go);
			foreach (Transform child in go.transform) MakePrefab(child.gameObject);
		}

		/// <summary>Builds a scene: Awake and OnEnable wait until every object is made and wired.</summary>
		public static void Build(Action build)
		{
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.awake) Wake(b);
		}

		internal static void Wake(Behaviour b)
		{
			if (building || b.gameObject.isPrefab || !b.gameObject.active || b.destroyed) return;
			if (!b.awake)
			{
				b.awake = true;
				Call(b, "Awake");
			}
			if (b.enabled) Call(b, "OnEnable");
		}

		internal static void Woken(GameObject go)
		{
			foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray()) Wake(b);
			foreach (Transform child in go.transform) Woken(child.gameObject);
		}

		internal static void Call(Behaviour b, string method)
		{
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null) Invoke(b, m, null);
		}

		/// <summary>Calls a script's method as the engine does: a coroutine it returns is started.</summary>
		internal static void Invoke(Component c, MethodInfo m, object[] args)
		{
			Guard(() =>
			{
				if (m.Invoke(c, args) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
			});
		}

		/// <summary>Runs a callback; what it throws is printed with its stack, as Unity's console does.</summary>
		public static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}

		internal static Type FindType(string name)
		{
			return typeof(Engine).Assembly.GetTypes().First(t => t.Name == name);
		}

		internal static void Step(MonoBehaviour owner, Coroutine co)
		{
			bool more = false;
			Guard(() => more = co.routine.MoveNext());
			co.lastFrame = frameCount;
			if (!more) { co.done = true; return; }
			co.waitingOn = co.routine.Current;
			if (co.waitingOn is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
		}

		static bool Ready(Coroutine co)
		{
			if (co.lastFrame >= frameCount) return false;
			switch (co.waitingOn)
			{
				case WaitForSeconds _: return Time.time >= co.resumeAt;
				case WWW www: return www.isDone;
				case AsyncOperation op: return op.isDone;
				case Coroutine other: return other.done;
				default: return true;
			}
		}

		static bool Runs(Behaviour b)
		{
			return !b.destroyed && !b.gameObject.isPrefab && b.gameObject.active && b.enabled && b.awake;
		}

		/// <summary>One frame of 1/30 s: Start, Update, coroutines, LateUpdate, destruction, loading.</summary>
		public static void Frame()
		{
			frameCount++;
			unscaledTime += FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.touches = nextTouches ?? new Touch[0];
			nextTouches = null;
			foreach (GameObject go in Live())
				foreach (AudioSource source in go.GetComponents<AudioSource>()) source.Advance(FrameTime);

			MonoBehaviour[] all = behaviours.ToArray();
			foreach (MonoBehaviour b in all)
			{
				if (!Runs(b) || b.started) continue;
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in all) if (Runs(b) && b.started) Call(b, "Update");
			foreach (MonoBehaviour b in all)
			{
				foreach (Coroutine co in b.coroutines.ToArray())
					if (!co.done && !b.destroyed && Ready(co)) Step(b, co);
				b.coroutines.RemoveAll(c => c.done);
			}
			foreach (MonoBehaviour b in all) if (Runs(b) && b.started) Call(b, "LateUpdate");
			foreach (GameObject go in Live())
				foreach (AudioSource source in go.GetComponents<AudioSource>()) source.EndFrame();

			foreach (Object o in toDestroy.ToArray()) DestroyNow(o);
			toDestroy.Clear();
			foreach (AsyncOperation op in loads.ToArray())
			{
				// Asynchronous loads take three frames here, whatever the scene: progress goes
				// 0.3, 0.6, 0.9 and the level loads at the end of that third frame, where Unity's
				// progress follows the real load.
				op.progress = Math.Min(0.9f, op.progress + 0.3f);
				if (op.progress >= 0.9f) { loads.Remove(op); pendingLevel = op.level; op.Finish(); }
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				Load(level);
			}
		}

		internal static void MarkForDestroy(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				go.transform.SetParentLocal(null);
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (o is Component c)
			{
				if (c is Behaviour b && b.awake)
				{
					if (b.enabled && b.gameObject.active) Call(b, "OnDisable");
					Call(b, "OnDestroy");
				}
				if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); behaviours.Remove(mb); }
				c.destroyed = true;
				if (!(c is Transform)) c.gameObject.components.Remove(c);
			}
			else o.destroyed = true;
		}

		internal static void LoadLevel(string level) { pendingLevel = level; }

		internal static AsyncOperation LoadLevelAsync(string level)
		{
			var op = new AsyncOperation { level = level };
			loads.Add(op);
			return op;
		}

		/// <summary>Destroys all but the kept objects, then builds the scene through the host.</summary>
		public static void Load(string level)
		{
			foreach (GameObject go in Live())
				if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			Application.loadedLevelName = level;
			Build(() =>
			{
				if (SceneBuilder == null || !SceneBuilder(level))
					Console.WriteLine("Scene \"" + level + "\" has no builder: it loads empty");
			});
		}

		/// <summary>Ends every object and clears the engine's and the game's static state, for a new start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Live()) if (go.transform.parent == null) DestroyNow(go);
			foreach (Type t in typeof(Engine).Assembly.GetTypes())
			{
				if (t.IsGenericTypeDefinition || t.Name.Contains("<")) continue;
				FieldInfo[] fields = t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsInitOnly && !f.IsLiteral && f.Name != "SceneBuilder").ToArray();
				if (fields.Length == 0) continue;
				foreach (FieldInfo f in fields) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				if (t.TypeInitializer == null) continue;
				// The runtime runs a type initializer once; a method that calls it runs it again.
				var rerun = new DynamicMethod("Reset" + t.Name, null, Type.EmptyTypes, t.Module, true);
				ILGenerator il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, t.TypeInitializer);
				il.Emit(OpCodes.Ret);
				rerun.Invoke(null, null);
			}
		}
	}
}
