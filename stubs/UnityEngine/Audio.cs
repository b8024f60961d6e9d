// Stand-in for the Unity engine's audio: AudioClip (a name and a length; WAV data gives the
// length) and AudioSource, whose time runs with unscaled frame time while it plays. Nothing is
// heard.
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN, WAV, MPEG, OGGVORBIS }

	public class AudioClip : Object
	{
		public float length;

		public AudioClip() { }
		public AudioClip(string name, float length) { this.name = name; this.length = length; }

		/// <summary>A clip from WAV bytes; its length is the sound's duration.</summary>
		public static AudioClip FromWav(string name, byte[] wav)
		{
			using (var reader = new WaveFileReader(new MemoryStream(wav)))
				return new AudioClip(name, (float)reader.TotalTime.TotalSeconds);
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float time;
		bool playing, reachedEnd;

		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			if (!playing && reachedEnd) time = 0;
			playing = clip != null;
			reachedEnd = false;
		}

		public void Pause() { playing = false; }

		public void Stop()
		{
			playing = false;
			reachedEnd = false;
			time = 0;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

		internal void Advance(float seconds)
		{
			if (!playing || clip == null) return;
			time += seconds;
			if (time >= clip.length)
			{
				time = clip.length;
				reachedEnd = true;
			}
		}

		// A source that reached the clip's end still reports playing on that frame.
		internal void EndFrame()
		{
			if (playing && reachedEnd) Stop();
		}
	}
}
