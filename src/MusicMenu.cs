/*
 * Drives adding a song from the device media library. ShowPicker opens the picker. songWasPicked
 * checks the first chosen track and shows it for confirmation. StartExportSong exports it as WAV,
 * and the export event loads that file as an audio clip. A one-song playlist then goes to the
 * MusicRecorder on the same object, which calls back DontSaveSong or SaveSongDataToArrary when
 * analysis ends. The shared song object carries data through every step. ShowPicker must run
 * before a pick arrives, because the duplicate check and the save both read the songBundle it
 * captures.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicMenu : MonoBehaviour {

	/// <summary>
	/// A single working record reused across the whole flow; it is created once in Start and filled
	/// in as the pick, export and analysis progress.
	/// </summary>
	protected SongData song;
	protected SongDataBundle songBundle;
	protected MusicRecorder recorder;
	
	public UILabel statusLabel;
	public UITweener confirmTween;
	public UITweener songInfoTween;
	public Menu mainMenu;
	
	public UILabel titleLabel;
	public UILabel artistLabel;
	public UILabel durationLabel;

	public UILabel progressLabel;
		
	public GameObject[] songInfoObjects;
	
	private void Start () { 
		recorder = (MusicRecorder) GetComponent(typeof(MusicRecorder));
		song = ScriptableObject.CreateInstance("SongData") as SongData;		
	}

	public void ShowPicker() {	
		MediaPlayerBinding.doNotAutoPlayWhenPickerFinishes( true );
		MediaPlayerBinding.showMediaPicker();
		// Captures the loaded song list here so that SongExists and SaveSongDataToArrary can work
		// against it later.
		songBundle = AllData.songBundle;
	}

	/// <summary>
	/// Handlers are attached only while the menu is enabled, so picker and export results that
	/// arrive while it is disabled are not seen.
	/// </summary>
	private void OnEnable() {
		// Listen to all impoartant media player events
		MediaPlayerManager.exportedFileFromLibraryEvent += fileWasExportedFromLibrary;
		MediaPlayerManager.mediaPickerChoseSongsEvent += songWasPicked;
		MediaPlayerManager.mediaPlayerCancelled += pickerCancelled;
    }

	 private void OnDisable() {
		// Remove all event handlers
		MediaPlayerManager.exportedFileFromLibraryEvent -= fileWasExportedFromLibrary;
		MediaPlayerManager.mediaPickerChoseSongsEvent -= songWasPicked;
		MediaPlayerManager.mediaPlayerCancelled -= pickerCancelled;
	}

	private void pickerCancelled() {
		Application.LoadLevel("MainMenu");
	}

	/// <summary>
	/// When we get tracks from the media picker the first track is checked and
	/// its information is shown for confirmation
	/// </summary>
	/// <param name="tracks">Tracks.</param>
	private void songWasPicked( List<MediaPlayerTrack> tracks )
	{
		Debug.Log( "MediaPlayer Tracks was picked " );
		
		// An empty selection is handled like a cancel and returns to the main menu.
		if( tracks.Count > 0 )
		{
			if( tracks[0].isPlayable ){
				
				if(SongExists(tracks[0].id)){
					mainMenu.ShowWarning("DUPLICATED SONG", "The song you have selected is already in your list.");
					return;
				}
			
				
				// Accepted durations run from 60 to 480 seconds inclusive: a 500-second track is
				// rejected here, a 45-second one below, and a 300-second one passes to the fields
				// that follow.
				if(tracks[0].duration > 480.0f){
					mainMenu.ShowWarning("WARNING", "The song you have selected is too long.\n\nThe game will accept songs longer than 1 minute and less than 8 minutes. Please choose another song instead.");
					return;
				}
				
				if(tracks[0].duration < 60.0f){
					mainMenu.ShowWarning("WARNING", "The song you have selected is too short.\n\nThe game will accept songs longer than 1 minute and less than 8 minutes. Please choose another song instead.");
					return;
				}


				// Pick the first song track
				Debug.Log( tracks[0] );
				
				song.ID = tracks[0].id;
				song.AssetURL  = tracks[0].assetURL;
				song.Name = tracks[0].title;
				song.Band = tracks[0].artist;
				song.Duration = tracks[0].duration;
				song.AudioStartBeatOffset = 0;
				
				titleLabel.text = song.Name;
				artistLabel.gameObject.active = true;
				artistLabel.text = "By " + song.Band;
				
				
				durationLabel.gameObject.active = true;

				string str = Tools.FormatTime(song.Duration);
				durationLabel.text = "(" + str + ")";

				progressLabel.text = "This step takes " + str + " to complete.";

				foreach(GameObject go in songInfoObjects)
					go.SetActiveRecursively(false);
				
				mainMenu.StartCoroutine("LoadArtwork" , song.ID + ".png");
				
				confirmTween.Play(true);
				songInfoTween.Play(true);
			} 
			else {
				Debug.Log("The song is not playable.");
				mainMenu.ShowWarning("WARNING", "The song you have selected may have protected content and it's not playable. Please choose another song instead.");
			}
		}else{
			Application.LoadLevel("MainMenu");
		}
	}
	
	/// <summary>
	/// Exports the song to the Application.persitentDataPath/Documents folder. It will return an event letting us
	/// know if the export completed successfully.
	/// </summary>
	public void StartExportSong() {
		// Audio holds "NULL" until the export event replaces it with the song ID.
		PlayerPrefs.SetString("Audio", "NULL");
		// The file name audio here must match the name that fileWasExportedFromLibrary passes to
		// LoadResourceAndPlay.
		MediaPlayerBinding.exportSongFromLibraryAsWav(song.AssetURL, "audio", true, true, 22050f);
		statusLabel.text = "Decompressing Track...";
	}
	
	private bool SongExists(string id) {
		
		// A bundle with no songs yet holds a null array, so nothing can be a duplicate.
		if (songBundle.Songs == null)
			return false;
		for ( int i = 0; i < songBundle.Songs.Length; ++i){
			if (songBundle.Songs[i].ID == id)
				return true;
		}
		return false;
	}
	
	 /// <summary>
	/// When exporting a file from the iPod library this event will be fired.
	/// </summary>
	/// <param name="bpm">Beats per minute of the exported song</param>
	private void fileWasExportedFromLibrary( float bpm )
	{
		PlayerPrefs.SetString("Audio", song.ID);

		Debug.Log( "file was exported. going to load and play it now" );
		// The export event supplies the tempo, which is stored on the song so that it is saved
		// along with it.
		song.BeatsPerMinute = bpm;
		StartCoroutine(LoadResourceAndPlay("audio"));
	}
	
    protected IEnumerator LoadResourceAndPlay(string fileName) {    
		fileName = Application.persistentDataPath + "/" + fileName;
	
        // If the exported file is missing, the coroutine ends quietly and analysis never starts.
        if (System.IO.File.Exists(fileName)) {
			
			WWW www = new WWW("file://"+fileName);
			www.threadPriority = ThreadPriority.High;
			
			yield return www;
            if (www.isDone)
            {
                song.BackgroundTrack = www.GetAudioClip(true, true, AudioType.WAV);
				Debug.Log("Song Loaded as Unity audio clip");
				
				ProcessSongDataForAnalysis();
            }
		}
    }
	
	private void ProcessSongDataForAnalysis() {
	
		// The recorder advances its progress by Time.deltaTime, which is scaled, so a time scale
		// of 1 keeps analysis in step with real playback.
		Time.timeScale = 1;
		
		SongData[] AllPlaylist = new SongData[1];
		AllPlaylist[0] = song;
		recorder.SetPlayList(AllPlaylist);
		recorder.StartPlaying(0);
	}
	
	
	public void DontSaveSong(){
		mainMenu.ShowWarning("WARNING", "According to the analysis, this song doesn't have enough music notes to generate a playable game. This song will NOT be SAVED and you will NOT be CHARGED for gems. Please select another song instead.");
	}

	public void SaveSongDataToArrary(SongData newSongData) {
		statusLabel.text = "Saving Track...";
		SongDataInfo newSongDataInfo = new SongDataInfo( 
			newSongData.ID, 
			newSongData.AssetURL, 
			newSongData.Name, 
			newSongData.Band, 
			newSongData.Duration, 
			newSongData.BeatsPerMinute,
			newSongData.AudioStartBeatOffset);
		
		// MusicRecorder calls this only after checking that there are at least 30 notes; they are
		// copied into a fixed array for the bundle.
		newSongDataInfo.Notes = new Note[newSongData.Notes.Count];
		for (int i = 0; i < newSongData.Notes.Count; ++i)
			newSongDataInfo.Notes[i] = newSongData.Notes[i];
		
		// Appends by growing the array by one: with 3 songs stored, index is 3 and the array
		// becomes length 4.
		if (songBundle.Songs != null)
		{
			int index = songBundle.Songs.Length;
			System.Array.Resize(ref songBundle.Songs, index + 1);
			songBundle.Songs[index] = newSongDataInfo;
		}
		else
		{
			songBundle.Songs = new SongDataInfo[1];
			songBundle.Songs[0] = newSongDataInfo;
		}
		
		// The whole bundle, including the new song, is written to data.xml before the scene is
		// left.
		SaveLoadXML.SaveFile("data.xml", songBundle);
		
		Debug.Log("Save song : " + newSongDataInfo.Name);
		PlayerPrefs.SetInt("DefaultSongSelected",0);
		PlayerPrefs.SetInt("SongSelected", AllData.totalSongs);
					
		// When MusicPro is not set, saving a song costs 1000 gems, read and written through the
		// encrypted prefs.
		if(EncryptedPlayerPrefs.GetInt("MusicPro", 0) == 0)
			EncryptedPlayerPrefs.SetInt("Gems" , EncryptedPlayerPrefs.GetInt("Gems", 0) - 1000);
		
		QuitGame();
	}		
	
	public void QuitGame(){
		Application.LoadLevel("MainMenu");
	}
}
