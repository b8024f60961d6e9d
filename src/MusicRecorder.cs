/*
 * Runs the analysis pass for one song. StartPlaying sets the song on the SongPlayer found on this
 * object and plays it. Update counts elapsed time against the clip length and shows a percentage,
 * and at the end it stops and hands the result to MusicMenu. During playback, AddNoteToLeft,
 * AddNoteToRight and AddNoteToCombo record notes at the player's current beat, merging them with
 * the last one or two notes. SetPlayList must be called before StartPlaying.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MusicRecorder : MonoBehaviour {


	public UILabel statusLabel;
	
	protected float songProgress;
	protected float songDuration;

	protected SongData[] Playlist;

	protected SongPlayer Player;
	private MusicMenu menu;

	private void Start () {
		
		Player = (SongPlayer) GetComponent(typeof(SongPlayer));
		
		menu = (MusicMenu) GetComponent(typeof(MusicMenu));
	}
	
	public void StartPlaying(int playlistIndex) {
		
		Player.SetSong(Playlist[playlistIndex]);
		songDuration = Player.Song.BackgroundTrack.length;
		songProgress = 0;
		Player.Play();
	}
	
	private void Update() {
		if (Player.IsPlaying()) {
			songProgress +=  Time.deltaTime;
			// With 30 seconds elapsed of a 120-second clip, this reads Analyzing (25.0%).
			statusLabel.text = string.Format("Analyzing ({0:0.0%})", songProgress / songDuration);
			if (songProgress >= songDuration) {
				Player.Stop();
				OnSongFinished();
			}
		}
	}
	
	/// <summary>
	/// Stops playing all sounds.
	/// </summary>
	public void StopPlaying() {
		Player.Stop();
		StopAllCoroutines();
   	}

	
	protected IEnumerator StartAudio(float delay) {
		yield return new WaitForSeconds(delay);
		Player.Play();
	}
	
	public SongData[] GetPlaylist() { return Playlist; }
	
	public void SetPlayList(SongData[] songs) { Playlist = songs; }
	
	public void OnSongFinished() {
		Debug.Log("Song Recording Finish");
		// With fewer than 30 notes, or none, the song is rejected; otherwise the final note is
		// given length 3 before saving.
		if(Playlist[0].Notes == null || Playlist[0].Notes.Count < 30){
			menu.DontSaveSong();
		}else{
			List<Note> allnotes = Playlist[0].Notes;
			allnotes[allnotes.Count - 1].Length = 3;
			menu.SaveSongDataToArrary(Playlist[0]);
		}
	}
	
	public void AddNoteToLeft(){
		AddNewNoteAtCurrentTime(0);
	}

	public void AddNoteToRight(){
		AddNewNoteAtCurrentTime(1);
	}

	public void AddNoteToCombo(){
		// Random.Range with integers excludes the upper bound, so the combo lands on string 0 or 1
		// with length 2.
		AddNewNoteAtCurrentTime(Random.Range(0,2), 2);
	}

	private void AddNewNoteAtCurrentTime(int stringIndex, float length = 0){
	
		// Input before 4 on the player's audio clock is ignored.
		if(Player.GetAudioTime(false) < 4) return;

		// Snaps to one beat ahead of now, rounded to the nearest quarter: beat 10.3 gives
		// round(45.2)/4 = 11.25.
		float Beat = Mathf.Round((Player.GetCurrentBeat(false) + 1) * 4) / 4;
		Note lastNote = null;
		if(Player.Song.Notes.Count >= 1){
				lastNote = Player.Song.Notes[Player.Song.Notes.Count - 1];
		}
		Note secondLastNote = null;
		if(Player.Song.Notes.Count >= 2){
				secondLastNote = Player.Song.Notes[Player.Song.Notes.Count - 2];
		}
		
		if(length > 0){//adding a bean bone
			if(lastNote != null && (lastNote.Length > 0) && Beat <= lastNote.Time + lastNote.Length + 1){
				if(lastNote.Length <= 4){
					lastNote.Length = length + Beat - lastNote.Time;
					Debug.Log("Expand note at " + lastNote.Time + " on string " + stringIndex + " with length " + lastNote.Length);					
				}else{
					Debug.Log("Note covered by last combo");
				}
			}else if(lastNote != null && lastNote.Length == 0 && Beat <= lastNote.Time + 1){
				lastNote.Length = length + Beat - lastNote.Time;
				Debug.Log("Expand note at " + lastNote.Time + " on string " + lastNote.StringIndex + " with length " + length);
			}else if(secondLastNote != null && Beat <= secondLastNote.Time + 1){
				secondLastNote.Length = length + Beat - secondLastNote.Time;
				Debug.Log("Expand note at " + secondLastNote.Time + " on string " + secondLastNote.StringIndex + " with length " + length);
			}else{
				Player.Song.AddNote(Beat, stringIndex, length);
				Debug.Log("Add note at " + Beat + " on string  with length " + length);
			}		
		}else{//adding a normal bean
			// Taps inside the last long note's span plus one beat, or repeats of a note on the
			// same beat and string, are dropped.
			if(lastNote != null && (lastNote.Length > 0) && Beat <= lastNote.Time + lastNote.Length + 1){
					Debug.Log("Note covered by last combo");
			}else if(lastNote != null && lastNote.Length ==0 && Beat == lastNote.Time && stringIndex == lastNote.StringIndex){
				Debug.Log("There is already a note at " + Beat + " on string " + stringIndex);
			}else if(secondLastNote != null && Beat == secondLastNote.Time && stringIndex == secondLastNote.StringIndex){
				Debug.Log("There is already a note at " + Beat + " on string " + stringIndex);
			}else{
				Player.Song.AddNote(Beat, stringIndex, 0);
				Debug.Log("Add note at " + Beat + " on string " + stringIndex);
			}
		}
	}

}
