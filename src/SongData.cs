using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A playable song: its track, tempo and chart. The built-in ones are read from Resources as XML.
/// </summary>
public class SongData : ScriptableObject {
	public string ID;
	public string AssetURL;
	public string Name;
	public string Band;
	public float Duration;
	public float BeatsPerMinute;
	public float AudioStartBeatOffset;
	[System.Xml.Serialization.XmlIgnore]
	public AudioClip BackgroundTrack;
	public List<Note> Notes = new List<Note>();
	
	public void AddNote(float time, int stringIndex, float length) {
		Note note = new Note();
		note.Time = time;
		note.StringIndex = stringIndex;
		note.Length = length;
		Notes.Add(note);
	}
}
