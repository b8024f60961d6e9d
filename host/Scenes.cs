// The scene builders: the engine's scene files are not written, so each scene's objects are made
// here as the editor's inspector would set them. A reference field left null gets a new child
// object named after the field holding that component (or a plain placeholder asset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Scenes
{
	// Fields of these types point at the scene's one object of that type, as dragged in the editor.
	static readonly Type[] Shared = { typeof(Menu), typeof(MusicMenu), typeof(GameCenter), typeof(CameraController) };

	public static bool Build(string scene)
	{
		switch (scene)
		{
			case "Intro": Intro(); return true;
			case "MainMenu": MainMenu(); return true;
			case "GameScene": GameScene(); return true;
			default: return false;
		}
	}

	public static IEnumerable<GameObject> ActiveObjects() { return Engine.Live().Where(g => g.active); }

	/// <summary>The host's `add`: a new object holding that behaviour, filled as the builders fill them.</summary>
	public static void Add(string component)
	{
		Engine.Build(() => Fill(new GameObject(component).AddComponent(component)));
	}

	static void Intro()
	{
		Object("AASetting", typeof(AASetting));
		PlayMovie movie = Object<PlayMovie>("PlayMovie");
		Fill(movie);
		movie.cam.enabled = false;
	}

	static GameObject Object(string name, params Type[] components)
	{
		var go = new GameObject(name);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static T Object<T>(string name, params Type[] others) where T : Component
	{
		return Object(name, others.Prepend(typeof(T)).ToArray()).GetComponent<T>();
	}

	static GameObject Child(Component parent, string name, params Type[] components)
	{
		GameObject go = Object(name, components);
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Prefab(GameObject go)
	{
		Engine.MakePrefab(go);
		return go;
	}

	/// <summary>Fills each null reference field, and each null element of the arrays and lists it has.</summary>
	static void Fill(Component c)
	{
		for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
			{
				Type type = f.FieldType;
				object value = f.GetValue(c);
				if (type.IsArray)
				{
					Array array = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
					for (int i = 0; i < array.Length; i++)
						if (array.GetValue(i) == null) array.SetValue(Make(c, f.Name + i, type.GetElementType()), i);
					f.SetValue(c, array);
				}
				else if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
				{
					IList list = (IList)value ?? (IList)Activator.CreateInstance(type);
					for (int i = 0; i < list.Count; i++)
						if (list[i] == null) list[i] = Make(c, f.Name + i, type.GetGenericArguments()[0]);
					f.SetValue(c, list);
				}
				else if (value == null || (value is Object o && !o)) f.SetValue(c, Make(c, f.Name, type));
			}
		}
	}

	static object Make(Component owner, string name, Type type)
	{
		if (!typeof(Object).IsAssignableFrom(type)) return null;
		if (Shared.Contains(type))
			return Engine.Live().Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
		if (type == typeof(GameObject)) return Child(owner, name);
		if (type == typeof(Transform)) return Child(owner, name).transform;
		if (type == typeof(Shader)) return Shader.Find(name);
		if (typeof(Component).IsAssignableFrom(type))
		{
			if (type.IsAbstract) type = type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);
			return Child(owner, name, type).GetComponent(type);
		}
		var asset = (Object)Activator.CreateInstance(type);
		asset.name = name;
		return asset;
	}
}
