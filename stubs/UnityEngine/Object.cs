// Stand-in for the Unity engine's Object: names, copies (Instantiate), Destroy and
// DontDestroyOnLoad. A destroyed object equals null and is false in a condition, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class SerializeField : Attribute { }

	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = !a, bn = !b;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object obj)
		{
			if (obj) Engine.MarkForDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go) go.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			// Only a GameObject can be copied here: a component fails this cast, where Unity
			// copies its whole object and returns the copied component.
			GameObject go = (GameObject)original;
			var map = new Dictionary<object, object>();
			GameObject copy = CopyTree(go, null, map);
			foreach (var pair in map)
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			Engine.Woken(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject go, Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(go.name);
			copy.tag = go.tag;
			copy.activeSelf = go.activeSelf;
			map[go] = copy;
			map[go.transform] = copy.transform;
			copy.transform.localPosition = go.transform.localPosition;
			copy.transform.localScale = go.transform.localScale;
			copy.transform.localEulerAngles = go.transform.localEulerAngles;
			if (parent != null) copy.transform.SetParentLocal(parent);
			foreach (Component c in go.components)
			{
				if (c is Transform) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in go.transform)
				CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		// Copies what the inspector would keep: public and [SerializeField] fields, with references
		// to the copied tree pointing inside the copy.
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Any field type is copied, even one Unity does not serialize, such as a
					// dictionary, which the copy then shares.
					if (f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (map.TryGetValue(value, out object mapped)) return mapped;
			if (value is Array array && !(value is string))
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}
	}
}
