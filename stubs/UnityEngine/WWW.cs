// Stand-in for the Unity engine's WWW, used here only for local files ("file://PATH"): the file
// is read at once, so it is done as soon as it is made.
using System.IO;

namespace UnityEngine
{
	public class WWW
	{
		string path;
		byte[] bytes;
		public bool isDone;
		public ThreadPriority threadPriority;

		public WWW(string url)
		{
			path = url.Substring("file://".Length);
			bytes = File.ReadAllBytes(path);
			isDone = true;
		}

		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			return AudioClip.FromWav(Path.GetFileName(path), bytes);
		}

		/// <summary>Sizes tex from the PNG header (IHDR width and height, big-endian).</summary>
		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
			tex.height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
		}
	}
}
