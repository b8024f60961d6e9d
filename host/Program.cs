// The start: plays the engine's part for the game's scripts. It builds each scene's objects, runs
// the frames and turns typed commands into the touches and button presses a player makes.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		using (TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
			Run(input);
	}

	/// <summary>Loads "Intro", then carries out each command line, echoing it.</summary>
	public static void Run(TextReader input)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Engine.SceneBuilder = Scenes.Build;
		Engine.Load("Intro");
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			Engine.Guard(() => Commands.Execute(line));
		}
	}
}
