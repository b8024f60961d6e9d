using UnityEngine;

/// <summary>
/// All saved songs, the content of data.xml.
/// </summary>
public class SongDataBundle {
	public SongDataInfo[] Songs;
}
