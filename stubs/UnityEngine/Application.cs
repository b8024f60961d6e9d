// Stand-in for the Unity engine's application, device and settings classes: Application,
// SystemInfo, QualitySettings, Screen, Input, Handheld (the phone's video player), AsyncOperation
// and WaitForSeconds.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority { Low, BelowNormal, Normal, High }
	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Application
	{
		static string dataPath;
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate;
		public static string loadedLevelName = "";

		/// <summary>The GAME_DATA folder, by default PersistentData under the current folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA") ?? "PersistentData");
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}

		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevelAsync(name); }
	}

	public class AsyncOperation
	{
		internal string level;
		public float progress;
		public bool isDone;
		internal void Finish() { progress = 1f; isDone = true; }
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class SystemInfo
	{
		public static int processorCount { get { return Environment.ProcessorCount; } }
	}

	public static class QualitySettings
	{
		public static int antiAliasing;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024x768 here, where Unity reports the real screen size.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
	}

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		public static Touch[] touches = new Touch[0];
	}

	public static class Handheld
	{
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			// Only logs the path here; Unity plays the movie full screen on the device.
			Debug.Log("Playing movie " + path);
		}
	}
}
