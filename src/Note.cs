using UnityEngine;

/// <summary>
/// One enemy of a song's chart: its beat, its side and, for a big enemy, how many beats it lasts.
/// </summary>
[System.Serializable]
public class Note {
	public float Time;
	public int StringIndex;
	// Beats; 0 = a normal note.
	public float Length;
}
