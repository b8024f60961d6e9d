using UnityEngine;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Writes and reads the song bundle as XML in the persistent data folder.
/// </summary>
public class SaveLoadXML {
	
	public static void SaveFile(string name, SongDataBundle bundle) {
		using (StreamWriter writer = new StreamWriter(Path.Combine(Application.persistentDataPath, name))) {
			new XmlSerializer(typeof(SongDataBundle)).Serialize(writer, bundle);
		}
	}
	
	public static SongDataBundle LoadFile(string name) {
		using (StreamReader reader = new StreamReader(Path.Combine(Application.persistentDataPath, name))) {
			return (SongDataBundle) new XmlSerializer(typeof(SongDataBundle)).Deserialize(reader);
		}
	}
}
