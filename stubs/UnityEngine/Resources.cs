// Stand-in for the Unity engine's Resources and ScriptableObject: assets are the files in the
// Resources folder beside the game: NAME.wav loads as an AudioClip, NAME.xml as the
// ScriptableObject type its root element names.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			return (ScriptableObject)Activator.CreateInstance(Engine.FindType(className));
		}

		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string wav = Path.Combine(folder, path + ".wav"), xml = Path.Combine(folder, path + ".xml");
			if (File.Exists(wav)) return AudioClip.FromWav(path, File.ReadAllBytes(wav));
			if (!File.Exists(xml)) return null;
			using (XmlReader reader = XmlReader.Create(xml))
			{
				reader.MoveToContent();
				var asset = (Object)new XmlSerializer(Engine.FindType(reader.Name)).Deserialize(reader);
				asset.name = path;
				return asset;
			}
		}
	}
}
