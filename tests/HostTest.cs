using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game through the host in this process, with its own GAME_DATA and MEDIA_LIBRARY.</summary>
public abstract class HostTest : IDisposable
{
	protected readonly string data, music;

	protected HostTest()
	{
		string root = Directory.CreateTempSubdirectory("game").FullName;
		data = Path.Combine(root, "Data");
		music = Path.Combine(root, "Music");
		Directory.CreateDirectory(music);
		Environment.SetEnvironmentVariable("GAME_DATA", data);
		Environment.SetEnvironmentVariable("MEDIA_LIBRARY", music);
	}

	/// <summary>Starts the game anew, as a player opening the app, and runs the commands.</summary>
	protected string Start(params string[] commands)
	{
		Engine.Reset();
		return Capture(() => Program.Run(new StringReader(string.Join("\n", commands))));
	}

	/// <summary>Goes on in the running game.</summary>
	protected string Do(params string[] commands)
	{
		return Capture(() => { foreach (string c in commands) Commands.Execute(c); });
	}

	static string Capture(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	protected static T Find<T>(string name) where T : Component
	{
		return GameObject.Find(name).GetComponent<T>();
	}

	/// <summary>From the main menu, after the menu commands, into a round whose music has started (tutorial on the first launch).</summary>
	protected string EnterRound(params string[] menu)
	{
		string output = Do(menu) + Do("send Menu PlayGame", "wait 1");
		if (GameObject.Find("Game") == null) output += Do("set tutorialScroll UIScrollBar scrollValue 0.8", "send Menu TutorialToGame");
		return output + Do("wait 14");
	}

	/// <summary>Plays the running round to its end, tapping each enemy in its perfect window when hit is true.</summary>
	protected string PlayRound(bool hit = true)
	{
		var output = new StringWriter();
		SongPlayer player = Find<SongPlayer>("Game");
		int next = 0;
		for (int frame = 0; frame < 30 * 200 && !output.ToString().Contains("OnSongFinished"); frame++)
		{
			var notes = player.Song?.Notes;
			float beat = notes == null ? 0 : player.GetCurrentBeat(false);
			if (hit && player.IsPlaying() && next < notes.Count && notes[next].Time - beat <= 1.35f)
			{
				Note note = notes[next];
				next++;
				if (note.Time - beat < 1.2f) continue;
				output.Write(Do("tap " + (note.StringIndex == 0 ? "right" : "left")));
				for (float end = note.Time + note.Length - 1f; note.Length > 0 && player.GetCurrentBeat(false) < end; )
				{
					output.Write(Do("wait 0.2", "tap " + (note.StringIndex == 0 ? "right" : "left")));
				}
				while (next < notes.Count && notes[next].Time < note.Time + note.Length) next++;
			}
			else output.Write(Do("wait 0.034"));
		}
		return output.ToString();
	}

	public void Dispose() { Engine.Reset(); }
}
