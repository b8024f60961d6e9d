using UnityEngine;

/// <summary>
/// Plays a song's track on this object's AudioSource and tells where in the song it is.
/// </summary>
public class SongPlayer : MonoBehaviour {
	
	public SongData Song;
	
	public void SetSong(SongData song) {
		Song = song;
	}
	
	public void Play() {
		if (audio.clip != Song.BackgroundTrack) {
			audio.clip = Song.BackgroundTrack;
		}
		audio.Play();
	}
	
	public void Pause() {
		audio.Pause();
	}
	
	public void Stop() {
		audio.Stop();
	}
	
	public bool IsPlaying() {
		return audio.isPlaying;
	}
	
	// wholeUnits: round down to whole seconds (GetAudioTime) or whole beats (GetCurrentBeat).
	public float GetAudioTime(bool wholeUnits) {
		float time = audio.time;
		return wholeUnits ? Mathf.Floor(time) : time;
	}
	
	public float GetCurrentBeat(bool wholeUnits) {
		float beat = GetAudioTime(false) * Song.BeatsPerMinute / 60f - Song.AudioStartBeatOffset;
		return wholeUnits ? Mathf.Floor(beat) : beat;
	}
}
