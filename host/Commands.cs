// The host's commands: wait, send, set, tap, pick, load, add and show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Commands
{
	public static void Execute(string line)
	{
		// A blank line, or a command given too few words, throws IndexOutOfRangeException from the
		// words array.
		string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "wait":
				// The 0.001 s slack keeps float error from adding a frame: "wait 0.1" from time 0
				// ends at 0.099 and runs three frames, and "wait 0" runs none.
				float end = Engine.unscaledTime + float.Parse(words[1], CultureInfo.InvariantCulture) - 0.001f;
				while (Engine.unscaledTime < end) Engine.Frame();
				break;
			case "send": Send(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null); break;
			case "set": Set(Find(words[1]).GetComponent(words[2]), words[3], string.Join(" ", words.Skip(4))); break;
			case "tap": Tap(words[1]); break;
			case "pick": MediaPlayerBinding.Pick(words.Length > 1 ? string.Join(" ", words.Skip(1)) : null); break;
			// LoadLevel only records the level; this frame ends by destroying the old scene and
			// building the new one.
			case "load": Application.LoadLevel(words[1]); Engine.Frame(); break;
			case "add": Scenes.Add(words[1]); break;
			case "show": Show(); break;
			default: Console.WriteLine("Unknown command: " + words[0]); break;
		}
	}

	/// <summary>
	/// Only live, active objects match, by exact name, so a hidden object throws here.
	/// </summary>
	static GameObject Find(string name)
	{
		GameObject go = GameObject.Find(name);
		if (go == null) throw new ArgumentException("No active object named " + name);
		return go;
	}

	// As an NGUI button does. The gem store's purchase callbacks are the store's alone: no button sends them.
	static void Send(GameObject go, string method, string arg)
	{
		if (method == "AddGems" || method == "GetMusicPro")
		{
			Console.WriteLine("The gem store is not rebuilt: nothing is bought");
			return;
		}
		// Parameter types come from the first component declaring the method; SendMessage still
		// reaches every component that has it.
		MethodInfo m = go.GetComponents<Component>().Select(c => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			.FirstOrDefault(found => found != null);
		ParameterInfo[] parameters = m?.GetParameters() ?? new ParameterInfo[0];
		// The text takes the first parameter's type, so "0.5" reaches a float as 0.5; without a
		// found method or parameters, null is sent.
		go.SendMessage(method, arg == null || parameters.Length == 0 ? null : Value(arg, parameters[0].ParameterType));
	}

	// As a touch moves a slider or scroll bar or flips a checkbox: through the property's setter.
	static void Set(Component c, string member, string text)
	{
		// A name that is neither a public field nor a property throws NullReferenceException.
		FieldInfo f = c.GetType().GetField(member);
		if (f != null) f.SetValue(c, Value(text, f.FieldType));
		else c.GetType().GetProperty(member).SetValue(c, Value(text, c.GetType().GetProperty(member).PropertyType));
	}

	/// <summary>
	/// A component type reads the text as an active object's name; an enum reads a member name; the
	/// rest converts with the invariant culture.
	/// </summary>
	static object Value(string text, Type type)
	{
		if (typeof(Component).IsAssignableFrom(type)) return Find(text).GetComponent(type);
		if (type.IsEnum) return Enum.Parse(type, text);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static void Tap(string side)
	{
		var left = new Touch { position = new Vector2(Screen.width / 4f, Screen.height / 2f), phase = TouchPhase.Began };
		var right = new Touch { position = new Vector2(Screen.width * 3 / 4f, Screen.height / 2f), phase = TouchPhase.Began };
		// Taps land at 256,384 and 768,384 on the 1024x768 Screen; any other side taps both, and
		// the touches last one frame.
		Engine.nextTouches = side == "left" ? new[] { left } : side == "right" ? new[] { right } : new[] { left, right };
		Engine.Frame();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
	}

	/// <summary>What the screen shows now: labels, sliders, checkboxes, textures and tweens played forward.</summary>
	static void Show()
	{
		foreach (GameObject go in Scenes.ActiveObjects())
		{
			string path = PathOf(go.transform);
			foreach (UILabel label in go.GetComponents<UILabel>()) Console.WriteLine("label " + path + ": " + label.text);
			// Up to three decimals: 0.5 prints "0.5", one third "0.333".
			foreach (UISlider slider in go.GetComponents<UISlider>()) Console.WriteLine("slider " + path + ": " + slider.sliderValue.ToString("0.###"));
			foreach (UICheckbox box in go.GetComponents<UICheckbox>()) Console.WriteLine("checkbox " + path + ": " + (box.isChecked ? "on" : "off"));
			foreach (Texture t in go.GetComponents<UITexture>().Select(ui => ui.mainTexture))
				Console.WriteLine("texture " + path + ": " + (t == null ? "none" : t.name != "" && t.name != null ? t.name : t.width + "x" + t.height));
			foreach (UITweener tween in go.GetComponents<UITweener>())
				if (tween.playedForward) Console.WriteLine("tween " + path + ": " + tween.GetType().Name);
		}
	}
}
