/*
 * Drives the song-adding flow end to end through HostTest: Wav writes a click track into the music
 * folder, Start launches the game with a list of commands, and Do sends more commands to the
 * running game. Each test then checks the text these return, the saved data.xml and the gem label.
 * Add chains picking, exporting and a timed run of taps, so each test only chooses how many notes
 * to tap and what comes after them.
 */
using System.IO;
using System.Linq;
using Xunit;

public class AddSongTests : HostTest
{
	// 8 kHz 8-bit mono, a click every half second (120 BPM).
	void Wav(string name, int seconds)
	{
		using (var w = new BinaryWriter(File.Create(Path.Combine(music, name + ".wav"))))
		{
			// One byte per sample at 8000 per second, so n is also the data size in bytes, and the
			// RIFF size adds the 36 header bytes after it; 65 s gives n = 520000.
			int n = 8000 * seconds;
			w.Write("RIFF"u8); w.Write(36 + n); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
			w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8); w.Write("data"u8); w.Write(n);
			// The first 200 samples of every 4000 (25 ms each half second) alternate between 0 and
			// 255; all the others are 128, the 8-bit silence level.
			for (int i = 0; i < n; i++) w.Write((byte)(i % 4000 < 200 ? i % 2 * 255 : 128));
		}
	}

	SongDataBundle Saved()
	{
		return SaveLoadXML.LoadFile("data.xml");
	}

	const string Pick = "send Menu ShowPicker", Warn = "label Menu/warningLabel: ";

	/// <summary>
	/// Opens the picker from AddSong and shows the state 0.1 s after the pick, without exporting.
	/// </summary>
	string Picked(string track) { return Do("send Menu AddSong", Pick, "pick " + track, "wait 0.1", "show"); }

	// With 1000 more gems: picks and exports the track, taps at 2 s (too early), then one
	// note a second from 5 s in, left first, then the tail, and lets the 65 s analysis end.
	string Add(string track, int notes, params string[] tail)
	{
		Find<Menu>("Menu").AddGems(1000);
		string o = Do("send Menu AddSong", Pick, "pick " + track, "wait 0.1", "send Menu ExportSong", "wait 2", "send MusicMenu AddNoteToRight", "wait 3", "show");
		for (int i = 0; i < notes; i++) o += Do("send MusicMenu AddNoteTo" + (i % 2 == 0 ? "Left" : "Right"), "wait 1");
		// With 30 notes the taps end about 35 s in, and waiting 62 − 30 = 32 s more reaches about
		// 67 s, past the 65 s track; the tail's own waits only add to that.
		return o + Do(tail) + Do("wait " + (62 - notes), "show");
	}

	[Fact]
	public void PickerShowsTheTrackAfterARestartWithNoSongSaved()
	{
		Wav("Band - Tune", 65);
		Start("wait 1");
		Start("wait 1", "add test");
		string o = Picked("Band - Tune");
		Assert.DoesNotContain("Exception", o);
		// The first and last index are equal only when "was picked" occurs at most once, so the
		// pick is not handled twice.
		Assert.Equal(o.IndexOf("was picked"), o.LastIndexOf("was picked"));
		Assert.Contains("Media picker:\n  Band - Tune (65.0 s, id Band - Tune, playable)\n", o.Replace("\r", ""));
		Assert.Contains("label MusicMenu/titleLabel: Tune\n", o);
		Assert.Contains("label MusicMenu/artistLabel: By Band\n", o);
		Assert.Contains("label MusicMenu/durationLabel: (1:05)\n", o);
		Assert.Contains("label MusicMenu/progressLabel: This step takes 1:05 to complete.\n", o);
		Assert.Contains("tween MusicMenu/confirmTween", o);
	}

	[Fact]
	public void PickerRefusesLongShortAndUnplayableTracksAndAnEmptyLibraryGoesBack()
	{
		Wav("Long", 481);
		Start("wait 1");
		// 481 s is refused as too long and 59 s as too short, while the 61 s and 65 s tracks in
		// the other tests are accepted.
		Assert.Contains(Warn + "The song you have selected is too long.", Picked("Long"));
		Wav("Short", 59);
		Assert.Contains(Warn + "The song you have selected is too short.", Do(Pick, "pick Short", "wait 0.1", "show"));
		File.WriteAllText(Path.Combine(music, "Bad.wav"), "not a wav");
		string o = Do(Pick, "pick Bad", "wait 0.1", "show");
		Assert.Contains(Warn + "The song you have selected may have protected content and it's not playable.", o);
		Assert.DoesNotContain("label MusicMenu/titleLabel: Bad", o);
		// A pick with no track, and later a picker over an empty music folder, both go back with
		// data.xml not yet saved.
		Assert.Contains("data.xml doesn't exist", Do(Pick, "pick", "wait 0.2"));
		foreach (string file in Directory.GetFiles(music)) File.Delete(file);
		Assert.Contains("data.xml doesn't exist", Do(Pick, "wait 0.2"));
		Assert.Equal(1, UnityEngine.Time.timeScale);
	}

	[Fact]
	public void ExportWithoutGemsOpensTheGemStoreAndExportsNothing()
	{
		Wav("Band - Tune", 65);
		// The 500 gems of a first launch are not enough to export, so the gem store opens and no
		// audio file is written.
		string o = Start("wait 1", "send Menu AddSong", Pick, "pick Band - Tune", "wait 0.1", "send Menu ExportSong", "wait 1", "show");
		Assert.Contains("tween Menu/buyGemsAddSong", o);
		Assert.DoesNotContain("exported", o);
		Assert.False(File.Exists(Path.Combine(data, "audio")));
	}

	[Fact]
	public void AnalysisAddsNotesOneBeatAheadThenSavesChargesAndListsTheSong()
	{
		Wav("Band - Tune", 65);
		Start("wait 1");
		string o = Add("Band - Tune", 30, "send MusicMenu AddNoteToLeft", "send MusicMenu AddNoteToLeft", "send MusicMenu AddNoteToCombo",
			"wait 1", "send MusicMenu AddNoteToCombo", "wait 0.5", "send MusicMenu AddNoteToCombo", "wait 0.2", "send MusicMenu AddNoteToRight", "wait 3", "send MusicMenu AddNoteToLeft");
		Assert.Contains("label MusicMenu/statusLabel: Analyzing (7.", o);
		SongDataInfo song = Saved().Songs.Single();
		Assert.Equal("Band - Tune", song.ID);
		// Clicks every half second should give a detected tempo of 120 BPM, give or take one.
		Assert.InRange(song.BeatsPerMinute, 119, 121);
		Note[] notes = song.Notes;
		Assert.Equal(32, notes.Length);
		Assert.Equal(11, notes[0].Time);
		Assert.Equal(0, notes[0].StringIndex);
		Assert.All(notes, n => Assert.Equal(0, n.Time * 4 % 1));
		Assert.Equal(5, notes[30].Length);
		Assert.Equal(3, notes[31].Length);
		// The 500 starting gems plus the 1000 added by Add leave 500 after saving, so adding this
		// song costs 1000.
		Assert.Contains("label Menu/gemsLabel: 500\n", o);
		Assert.Contains("checkbox Menu/songListRoot/Checkbox1: on", o);
		Assert.Contains("label Menu/songListRoot/Checkbox1/title: Tune", o);
		Assert.Contains("label Menu/songTitleLabel: Tune", o);

		// After a relaunch the track is already saved, so picking it again warns of a duplicate.
		Start("wait 1");
		Assert.Contains("label Menu/warningTitleLabel: DUPLICATED SONG", Picked("Band - Tune"));
	}

	[Fact]
	public void UnderThirtyNotesShowsTheWarningAndSavesAndChargesNothing()
	{
		Wav("Band - Tune", 65);
		Start("wait 1");
		// 29 taps are one fewer than the 30 that succeed in the other tests.
		Assert.Contains(Warn + "According to the analysis, this song doesn't have enough music notes", Add("Band - Tune", 29));
		Assert.False(File.Exists(Path.Combine(data, "data.xml")));
		// The gems stay at 500 + 1000 = 1,500 across a relaunch, so nothing was charged.
		Assert.Contains("label Menu/gemsLabel: 1,500\n", Start("wait 1", "show"));
	}

	[Fact]
	public void StoppingTheAnalysisStopsTheSongAndSavesNothing()
	{
		Wav("Band - Tune", 65);
		Start("wait 1");
		Assert.DoesNotContain("Song Recording Finish", Add("Band - Tune", 30, "send MusicMenu StopPlaying"));
		Assert.False(File.Exists(Path.Combine(data, "data.xml")));
	}

	[Fact]
	public void SavedSongWithMusicProIsFreeThenExportsAndPlaysOrShowsTheExportFailure()
	{
		string tune = Path.Combine(music, "Band - Tune.wav");
		Wav("Band - Tune", 65);
		Start("wait 1");
		Find<Menu>("Menu").GetMusicPro();
		Assert.Contains("label Menu/gemsLabel: 1,500\n", Add("Band - Tune", 30));
		// Another track is exported, then its adding is cancelled: "audio" no longer holds the saved song.
		Wav("Alt - Other", 61);
		Do("send Menu AddSong", Pick, "pick Alt - Other", "wait 0.1", "send Menu ExportSong", "wait 1", "send Menu AddSongCancel", "wait 1");
		// The saved song's audio file is overwritten with text, so loading it to play must fail
		// with a WAVE error and stay on the main menu.
		File.WriteAllText(tune, "not a wav");
		string o = Do("set Checkbox1 UICheckbox isChecked true", "send Menu PlayGame", "wait 1", "set tutorialScroll UIScrollBar scrollValue 0.8",
			"send Menu TutorialToGame", "wait 1", "show");
		Assert.Contains("label Menu/warningTitleLabel: LOADING FAILED", o);
		Assert.Contains(Warn + "Not a WAVE file", o);
		Assert.Equal("MainMenu", UnityEngine.Application.loadedLevelName);

		// Once the track is written back, a relaunch plays it. Finishing the round records a best
		// score and marks the song challenged.
		Wav("Band - Tune", 65);
		o = Start("wait 1", "send Menu PlayGame", "wait 15", "show");
		Assert.Contains("label Game/titleLabel: Tune", o);
		Assert.Contains("/1:05\n", o);
		Assert.Contains("OnSongFinished", PlayRound());
		Do("wait 10", "send Game TouchToContinue", "wait 6");
		SongDataInfo song = Saved().Songs.Single();
		Assert.True(song.BestScore > 0);
		Assert.True(song.Challenged);
	}

	// From the menu: plays the chosen song through (tutorial on the first launch), keeps the results, quits.
	void Complete(params string[] choice)
	{
		EnterRound(choice);
		PlayRound();
		Do("wait 10", "send Game TouchToContinue", "wait 6", "send Game QuitGame", "wait 1");
	}

	[Fact]
	public void FourFirstCompletionsReachLevelFiveAndUnlockItsItemsForGood()
	{
		Wav("A - One", 61);
		Wav("B - Two", 61);
		Start("wait 1");
		Add("A - One", 30);
		Complete("set Checkbox1 UICheckbox isChecked true");
		Add("B - Two", 30);
		string list = Do("show");
		// The newest song takes Checkbox1 and the older one moves to Checkbox2, so the next
		// Complete plays Two.
		Assert.Contains("label Menu/songListRoot/Checkbox1/title: Two", list);
		Assert.Contains("label Menu/songListRoot/Checkbox2/title: One", list);
		Complete("set Checkbox1 UICheckbox isChecked true");
		Complete("set DefaultSong1 UICheckbox isChecked true");
		Complete("set DefaultSong2 UICheckbox isChecked true");
		// Completing four songs for the first time takes Level 1 to Level 5. Costume1 then shows
		// no lock, while Character1 stays locked.
		string o = Start("wait 1", "show");
		Assert.Contains("label Menu/levelLabel: Level 5\n", o);
		Assert.Contains("label Menu/missionLabel: Mission 1 complete\n", o);
		Assert.Contains("label Menu/Costumes/Costume1/Label (Status): \n", o);
		Assert.Contains("label Menu/Characters/Character1/Label (Status): Locked\n", o);
	}
}
