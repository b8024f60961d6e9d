using UnityEngine;

/// <summary>
/// A saved song as stored in data.xml: the song's data with its chart, best score and whether it
/// was completed.
/// </summary>
public class SongDataInfo {
	public string ID;
	public string AssetURL;
	public string Name;
	public string Band;
	public float Duration;
	public float BeatsPerMinute;
	public float AudioStartBeatOffset;
	public Note[] Notes;
	public int BestScore;
	public bool Challenged;
	
	public SongDataInfo() { }
	
	public SongDataInfo(string id, string assetURL, string name, string band, float duration, float beatsPerMinute, float audioStartBeatOffset) {
		ID = id;
		AssetURL = assetURL;
		Name = name;
		Band = band;
		Duration = duration;
		BeatsPerMinute = beatsPerMinute;
		AudioStartBeatOffset = audioStartBeatOffset;
	}
}
