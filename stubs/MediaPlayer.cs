// Stand-in for the media-library plug-in (the phone's music library, its picker and its
// export): the library is the MEDIA_LIBRARY folder (default "Music") of WAV files, "Artist -
// Title.wav" or "Title.wav". The picker prints the library's tracks and waits for the user's
// choice, which the host hands to Pick.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using UnityEngine;

public class MediaPlayerTrack
{
	public string id;
	public string assetURL;
	public string title;
	public string artist;
	public float duration;
	public bool isPlayable;

	public override string ToString()
	{
		return string.Format("{0}{1} ({2:0.0} s, id {3}, {4})", artist == "" ? "" : artist + " - ", title, duration, id, isPlayable ? "playable" : "not playable");
	}
}

public static class MediaPlayerBinding
{
	static List<MediaPlayerTrack> shown;

	public static void doNotAutoPlayWhenPickerFinishes(bool value)
	{
	}

	public static void showMediaPicker()
	{
		string folder = Path.GetFullPath(Environment.GetEnvironmentVariable("MEDIA_LIBRARY") ?? "Music");
		List<MediaPlayerTrack> tracks = new List<MediaPlayerTrack>();
		string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.wav") : new string[0];
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			MediaPlayerTrack track = new MediaPlayerTrack();
			track.id = Path.GetFileNameWithoutExtension(file);
			track.assetURL = file;
			int dash = track.id.IndexOf(" - ");
			track.artist = dash < 0 ? "" : track.id.Substring(0, dash);
			track.title = dash < 0 ? track.id : track.id.Substring(dash + 3);
			try
			{
				using (WaveFileReader reader = new WaveFileReader(file))
					track.duration = (float)reader.TotalTime.TotalSeconds;
				track.isPlayable = true;
			}
			catch (Exception) { }
			tracks.Add(track);
		}
		if (tracks.Count == 0)
		{
			MediaPlayerManager.Cancelled();
			return;
		}
		Console.WriteLine("Media picker:");
		foreach (MediaPlayerTrack track in tracks) Console.WriteLine("  " + track);
		shown = tracks;
	}

	/// <summary>The user's choice on the picker's screen: a track's file name without ".wav", or null to cancel.</summary>
	public static void Pick(string id)
	{
		MediaPlayerTrack track = shown?.Find(t => t.id == id);
		if (shown == null || (id != null && track == null))
		{
			Console.WriteLine(shown == null ? "The media picker is not open" : "The media picker has no track " + id);
			return;
		}
		shown = null;
		if (track == null)
			MediaPlayerManager.Cancelled();
		else
			MediaPlayerManager.ChoseSongs(new List<MediaPlayerTrack> { track });
	}

	/// <summary>Writes the track resampled to sampleRate as 16-bit WAV to persistentDataPath/fileName.
	/// The fourth flag is passed by the callers and means nothing here.</summary>
	public static void exportSongFromLibraryAsWav(string assetURL, string fileName, bool measureTempo, bool unused, float sampleRate)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		try
		{
			using (WaveFileReader reader = new WaveFileReader(assetURL))
				WaveFileWriter.CreateWaveFile16(path, new WdlResamplingSampleProvider(reader.ToSampleProvider(), (int)sampleRate));
		}
		catch (Exception e)
		{
			MediaPlayerManager.ExportFailed(e.Message);
			return;
		}
		if (measureTempo)
			MediaPlayerManager.Exported(MeasureTempo(path));
		else
			MediaPlayerManager.Exported2("Exported " + assetURL + " to " + path);
	}

	// The tempo (60..180 BPM) whose beat period best matches the autocorrelation of the
	// loudness in 10 ms frames.
	static float MeasureTempo(string path)
	{
		List<double> energy = new List<double>();
		float framesPerSecond;
		using (WaveFileReader reader = new WaveFileReader(path))
		{
			int frameLength = reader.WaveFormat.SampleRate / 100;
			framesPerSecond = reader.WaveFormat.SampleRate / (float)frameLength;
			ISampleProvider samples = reader.ToSampleProvider();
			float[] frame = new float[frameLength * reader.WaveFormat.Channels];
			int n;
			while ((n = samples.Read(frame, 0, frame.Length)) > 0)
			{
				double sum = 0;
				for (int i = 0; i < n; i++) sum += frame[i] * frame[i];
				energy.Add(sum);
			}
		}
		double mean = 0;
		foreach (double e in energy) mean += e / energy.Count;
		int bestLag = 0;
		double bestScore = double.MinValue;
		for (int lag = (int)Math.Ceiling(framesPerSecond / 3); lag <= (int)framesPerSecond; lag++)
		{
			double score = 0;
			for (int i = lag; i < energy.Count; i++) score += (energy[i] - mean) * (energy[i - lag] - mean);
			if (score > bestScore) { bestScore = score; bestLag = lag; }
		}
		return 60f * framesPerSecond / bestLag;
	}
}

// The plug-in's native side answers through UnitySendMessage to this object, so each answer
// (picker choice, export result) arrives on a later frame, never inside the call that asked.
public class MediaPlayerManager : MonoBehaviour
{
	public static event Action<float> exportedFileFromLibraryEvent;
	public static event Action<string> exportedFileFromLibraryEvent2;
	public static event Action<string> exportedFileFromLibraryFailedEvent;
	public static event Action<List<MediaPlayerTrack>> mediaPickerChoseSongsEvent;
	public static event Action mediaPlayerCancelled;

	static MediaPlayerManager instance;
	static List<Action> messages = new List<Action>();

	static void Send(Action message)
	{
		if (!instance)
		{
			GameObject go = new GameObject("MediaPlayerManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MediaPlayerManager>();
		}
		messages.Add(message);
	}

	void Update()
	{
		Action[] now = messages.ToArray();
		messages.Clear();
		foreach (Action message in now) message();
	}

	internal static void Exported(float bpm) { Send(() => exportedFileFromLibraryEvent?.Invoke(bpm)); }
	internal static void Exported2(string message) { Send(() => exportedFileFromLibraryEvent2?.Invoke(message)); }
	internal static void ExportFailed(string message) { Send(() => exportedFileFromLibraryFailedEvent?.Invoke(message)); }
	internal static void ChoseSongs(List<MediaPlayerTrack> tracks) { Send(() => mediaPickerChoseSongsEvent?.Invoke(tracks)); }
	internal static void Cancelled() { Send(() => mediaPlayerCancelled?.Invoke()); }
}
