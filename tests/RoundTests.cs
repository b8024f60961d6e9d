/*
 * End-to-end tests of a rhythm round, driven through HostTest command strings such as "wait",
 * "tap", "send", "set" and "show", which hand back text that the assertions search. A shared
 * cursor, next, walks the song's notes. At taps one note at a chosen lead in beats. Until taps
 * automatically, or only waits, until a condition holds. Round resets the cursor and starts the
 * game, so tests call it before At or Until. Checks read UILabel text, the player's animations,
 * the audio clock and stored gems.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RoundTests : HostTest
{
	/// <summary>
	/// Index of the first note not yet tapped or passed over; At and Until both advance it, and it
	/// must be reset to 0 whenever the song restarts.
	/// </summary>
	int next;

	/// <summary>
	/// Looked up on every use, so it keeps working after a replay or scene load replaces the Game
	/// object.
	/// </summary>
	SongPlayer Song { get { return Find<SongPlayer>("Game"); } }

	static string L(string name) { return Find<UILabel>(name).text; }

	// Beats from the next frame's beat to note n.
	float Ahead(int n) { return Song.Song.Notes[n].Time - Song.GetCurrentBeat(false) - Song.Song.BeatsPerMinute / 1800f; }

	/// <summary>
	/// String index 0 maps to the right side and every other index to the left.
	/// </summary>
	string Side(int n) { return Song.Song.Notes[n].StringIndex == 0 ? "right" : "left"; }

	// Starts the game anew, then enters a round after the menu commands.
	string Round(params string[] menu)
	{
		next = 0;
		return Start("wait 2") + EnterRound(menu);
	}

	// Taps note n's side once it is lead beats ahead.
	void At(int n, float lead)
	{
		while (Ahead(n) > lead) Do("wait 0.033");
		Do("tap " + Side(n));
		// Moving the cursor past n lets a later Until carry on from the following note.
		next = n + 1;
	}

	// Plays on, tapping each enemy in its perfect window when hit is true, until done.
	void Until(Func<bool> done, bool hit = true)
	{
		// The 3000-step cap ends the loop even if done never becomes true; each step is one tap or
		// one 0.033 s wait.
		for (int i = 0; i < 3000 && !done(); i++)
		{
			while (next < Song.Song.Notes.Count && Ahead(next) < 1.2f) next++;
			// A note less than 1.2 beats ahead has already been skipped as too late. One at 1.2 to
			// 1.4 beats is tapped. For example, 1.3 is tapped now and 1.5 waits. With hit false,
			// notes are still skipped, so next keeps pace with the song.
			if (hit && next < Song.Song.Notes.Count && Ahead(next) <= 1.4f) Do("tap " + Side(next++));
			else Do("wait 0.033");
		}
	}

	/// <summary>
	/// Reads the animation state of the object tagged Player, which shows how the last tap was
	/// judged.
	/// </summary>
	static bool Playing(string animation) { return GameObject.FindWithTag("Player").animation.IsPlaying(animation); }

	[Fact]
	public void TapsAreJudgedFarPerfectOrNearAndAMissCostsLife()
	{
		Round("set Costume1 UICheckbox isChecked true", "send Menu BuyPlayerConfrim");
		// Tapping note 0 early and then again at 1.35 gives a 1.35-beat tap, inside Until's
		// window, for comparison with the 1.15 and 1.55 leads below.
		At(0, 1.75f);
		At(0, 1.35f);
		At(1, 1.35f);
		At(2, 1.15f);
		Assert.True(Playing("near"));
		At(3, 1.55f);
		Assert.True(Playing("far"));
		string s = Do("wait 0.5", "show");
		foreach (string shown in new[] { "missLabel: 001", "perfectLabel: 001", "goodLabel: 002", "scoreLabel: 51\n", "lifeLabel: 100\n",
			"streakLabel: 3\n", "titleLabel: Again and Again", "timeLabel: 0:06/1:00", "timeSlider: 0.1\n" })
			Assert.Contains(shown, s);
	}

	[Fact]
	public void StreaksMultiplyTheScoreABigMissCostsThirtyAndALongNoteRunsACombo()
	{
		Round();
		Until(() => L("streakLabel") == "10");
		// With hit false, no taps are made until a second miss is counted.
		Until(() => L("missLabel") == "002", false);
		// The pause lets the last miss reach life, streak and score before they are read.
		Do("wait 1.5");
		Assert.Equal(new[] { "60", "", "300" }, new[] { L("lifeLabel"), L("streakLabel"), L("scoreLabel") });
		// Past note 23 a long note begins; repeated left taps below keep its combo running.
		Until(() => next > 23);
		Assert.True(Playing("combo1"));
		while (L("perfectLabel") == "021") Do("wait 0.2", "tap left");
		Assert.True(Playing("combo4"));
		Do("wait 0.4");
		Assert.Equal(new[] { "22", "690" }, new[] { L("streakLabel"), L("scoreLabel") });
	}

	[Fact]
	public void DeathHalvesTheScoreClearsTheEnemiesAndGivesNoCompletion()
	{
		Round();
		Until(() => L("streakLabel") == "3");
		// Thirty seconds without taps drains life to 0 and brings up the stats.
		string s = Do("wait 30", "show");
		foreach (string shown in new[] { "scoreStatsLabel: 45\n", "gemStatsLabel: 1\n", "perfectStatsLabel: 3\n", "lifeLabel: 0\n" })
			Assert.Contains(shown, s);
		Assert.DoesNotContain(Scenes.ActiveObjects(), g => g.name.EndsWith("Enemy"));
		s = Do("send Game TouchToContinue", "wait 3", "send Game QuitGame", "wait 3", "show");
		Assert.DoesNotContain("Level up", s);
		Assert.Contains("levelLabel: Level 1\n", s);
		Assert.Contains("gemsLabel: 501\n", s);
	}

	[Fact]
	public void ResultsCountUpThenContinueKeepsScoresLevelAndGems()
	{
		Round();
		string s = PlayRound() + Do("wait 10", "show");
		foreach (string shown in new[] { "timeStatsLabel: 1:00", "goodStatsLabel: 0\n", "perfectStatsLabel: 66\n", "missStatsLabel: 2\n",
			"streakStatsLabel: 57\n", "accuracyStatsLabel: 97.1%", "scoreStatsLabel: 3,450", "gemStatsLabel: 208\n" })
			Assert.Contains(shown, s);
		s = Do("send Game TouchToContinue", "wait 6", "show");
		foreach (string shown in new[] { "Level up!", "Level Up\n", "New High Score\n", "New Overall Score\n", "tween Game/touchToContinue2" })
			Assert.Contains(shown, s);
		Assert.Contains("tween Game/scoreTween", Do("send Game TouchToContinue2", "show"));
		s = Do("send Game QuitGame", "wait 3", "show");
		foreach (string shown in new[] { "songScoreLabel: 3,450", "levelLabel: Level 2\n", "gemsLabel: 708\n" })
			Assert.Contains(shown, s);
	}

	[Fact]
	public void PauseStopsMusicAndTimeAndTheAppPauseOpensTheMenuOnlyInARound()
	{
		string pause = "tween Game/pausePanel/pauseButton";
		Start("wait 2", "send Menu PlayGame", "wait 1", "set tutorialScroll UIScrollBar scrollValue 0.8", "send Menu TutorialToGame", "wait 2");
		// Before the round's music starts, an application pause must not show the pause menu.
		Assert.DoesNotContain(pause, Do("send Game OnApplicationPause true", "show"));
		// a tap before the music plays is not a miss once it does
		Do("tap left");
		while (!Song.IsPlaying()) Do("wait 0.033");
		Assert.False(Playing("miss"));
		Do("wait 1");
		Assert.Contains(pause, Do("send Game OnApplicationPause true", "show"));
		float t = Song.GetAudioTime(false);
		Do("send Game PauseGame", "wait 1");
		// Pausing freezes both the audio clock and Time.timeScale; 0 is widened to float to match
		// t.
		Assert.Equal(new[] { t, 0 }, new[] { Song.GetAudioTime(false), Time.timeScale });
		Do("send Game ResumePause", "wait 1");
		// One resumed second must move the audio on by more than 0.9 s.
		Assert.True(Song.GetAudioTime(false) > t + 0.9f && Time.timeScale == 1);
		Do("send Game ReplayGame", "wait 1");
		Assert.False(Song.IsPlaying());
		Assert.Contains("timeLabel: 0:00/1:00", Do("wait 13", "show"));
	}

	[Fact]
	public void PowerupsAreChargedOnceAndLastTheRound()
	{
		Start("wait 2");
		Find<Menu>("Menu").AddGems(1000);
		Round("set Powerup0 UICheckbox isChecked true", "set Powerup2 UICheckbox isChecked true");
		Until(() => L("lifeLabel") == "200");
		// The gems are read after the powerups are charged, to check what one purchase costs.
		Assert.Equal(1050, EncryptedPlayerPrefs.GetInt("Gems"));
		Until(() => L("powerupLabel") == "ACCURATE MODE");
		string perfect = L("perfectLabel");
		while (Song.Song.Notes[next].Length > 0) next++;
		// A 1.15-beat lead, which is not perfect without a powerup, must count as perfect in
		// accurate mode, leaving goodLabel empty.
		At(next, 1.15f);
		Do("wait 0.1");
		Assert.NotEqual(perfect, L("perfectLabel"));
		Assert.Equal("", L("goodLabel"));
		// Replaying must not charge the gems again, and life starts again from 100.
		Do("send Game ReplayGame", "wait 14");
		next = 0;
		Until(() => Song.GetAudioTime(false) > 9);
		Assert.Equal(new[] { "100", "1050" }, new[] { L("lifeLabel"), EncryptedPlayerPrefs.GetInt("Gems").ToString() });

		// shield: half damage, then the life carrier tops life up; ghost: misses cost nothing
		foreach (string[] run in new[] { new[] { "1", "-50% DAMAGE", "95 85" }, new[] { "3", "INVISIBLE MODE", "100" } })
		{
			Round("set Powerup" + run[0] + " UICheckbox isChecked true");
			Until(() => L("powerupLabel") == run[1]);
			string missed = L("missLabel");
			float end = Song.GetAudioTime(false) + 3;
			// The shield run waits for a miss. The ghost run waits three seconds with no taps.
			Until(() => run[0] == "1" ? L("missLabel") != missed : Song.GetAudioTime(false) > end, false);
			end = Song.GetAudioTime(false) + 0.7f;
			Until(() => Song.GetAudioTime(false) > end);
			// run[2] lists the accepted life values, split on spaces.
			Assert.Contains(L("lifeLabel"), run[2].Split());
			if (run[0] == "3") Assert.Equal(missed, L("missLabel"));
			Until(() => L("lifeLabel") == "100");
			Assert.Equal("100", L("lifeLabel"));
		}

		Round("set Powerup4 UICheckbox isChecked true");
		// Playing without taps until SECOND LIFE shows proves the round survives life running out.
		Until(() => L("powerupLabel") == "SECOND LIFE", false);
		Do("wait 4");
		Assert.Equal("100", L("lifeLabel"));
		Assert.True(Song.IsPlaying());
	}

	[Fact]
	public void TheLoadingScreenLoadsTheRoundAndTheMonitorShowsItsCamera()
	{
		string s = Start("load Loading", "add GameSceneLoading", "wait 1");
		Assert.Contains("Loading progress: ", s);
		Assert.Equal("GameScene", Application.loadedLevelName);
		Monitor monitor = Find<Monitor>("Monitor");
		Assert.Same(monitor.camera.targetTexture, monitor.screen.material.mainTexture);

		Start("load Loading", "add GameSceneLoading");
		// The export arrives while the asynchronous load is still running; the loop then gives the
		// load up to five frames.
		MediaPlayerBinding.exportSongFromLibraryAsWav(Path.Combine(AppContext.BaseDirectory, "Resources", "Art.wav"), "audio", false, true, 8000);
		// The export comes while the asynchronous load runs: GameScene is loaded once.
		for (int i = 0; i < 5 && Application.loadedLevelName != "GameScene"; i++) Do("wait 0.033");
		Assert.Equal("GameScene", Application.loadedLevelName);
		GameObject game = GameObject.Find("Game");
		Do("wait 0.1");
		// Finding the same Game object a moment later shows the scene was not loaded a second
		// time.
		Assert.Same(game, GameObject.Find("Game"));
	}
}
