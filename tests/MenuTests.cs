/*
 * Tests the main menu through launches and commands: first-launch defaults, the saved song list
 * with its score, tempo, difficulty and artwork, and the loadout of character, costume and weapon
 * with its stats and locks. The tests also cover buying with gems, powerups, warnings, the
 * first-round tutorial, what a later launch restores, the store callbacks and the slide show.
 * Shows asserts whole output lines, Active lists the names of active live objects by prefix, and
 * Avatar names the objects tagged Player, which tells which avatar was built.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : HostTest
{
	static void Shows(string output, params string[] lines)
	{
		// The added newline makes each expected line end where an output line ends, so "Level 1"
		// cannot match "Level 10".
		foreach (string line in lines) Assert.Contains(line + "\n", output);
	}

	static Menu Menu { get { return Find<Menu>("Menu"); } }

	static string Active(string prefix)
	{
		return string.Join(",", Engine.Live().Where(g => g.active && g.name.StartsWith(prefix)).Select(g => g.name));
	}

	static string Avatar { get { return string.Join(",", GameObject.FindGameObjectsWithTag("Player").Select(g => g.name)); } }

	[Fact]
	public void FirstLaunchGivesGemsLevelOneAndPlaysTheFirstBuiltInSong()
	{
		string output = Start("wait 2", "show");
		// One fifth of the way to the next mission gives an unlock slider of 0.2.
		Shows(output, "label Menu/gemsLabel: 500", "label Menu/levelLabel: Level 1", "label Menu/missionLabel: Challenge songs to level up",
			"label Menu/songsToUnlockLabel: 4 more songs to next mission", "label Menu/unlockLabel: 1/5", "slider Menu/unlockSlider: 0.2",
			"checkbox Menu/songListRoot/DefaultSong1: on", "label Menu/songTitleLabel: Again and Again", "label Menu/bpmLabel: 96",
			"label Menu/songScoreLabel: N/A", "checkbox Menu/Characters/Character0: on", "label Menu/Characters/Character1/Label (Status): Locked",
			"label Menu/Costumes/Costume0/Label (Status): ");
		Assert.Equal("Again", Menu.audio.clip.name);
		Assert.True(Menu.audio.isPlaying);
		Assert.Equal("Player0", Avatar);

		// Ticking the second built-in song unticks the first and switches the title, tempo,
		// difficulty and artwork.
		Shows(Do("set DefaultSong2 UICheckbox isChecked true", "show"), "checkbox Menu/songListRoot/DefaultSong1: off",
			"label Menu/songTitleLabel: Art Now", "label Menu/bpmLabel: 125", "slider Menu/difficultySlider: 0.6", "label Menu/songScoreLabel: N/A");
		Assert.Same(Menu.creativeCommonArtwork, Menu.artwork.mainTexture);
	}

	[Fact]
	public void SavedSongsAreListedAndShowTheirScoreTempoDifficultyAndArtwork()
	{
		// The songs are saved in the order Alpha, Beta, and the list shows them reversed: Beta as
		// Checkbox1, Alpha as Checkbox2.
		SaveLoadXML.SaveFile("data.xml", new SongDataBundle { Songs = new[] {
			new SongDataInfo("a", "ipod://a", "Alpha", "Band A", 125.3f, 130f, 0f) { BestScore = 12345, Challenged = true, Notes = new Note[0] },
			new SongDataInfo("b", "ipod://b", "Beta", "Band B", 61f, 99.2f, 0f) { Notes = new Note[0] } } });
		// The test expects this a.png to load as a 4 by 3 texture for Alpha; Beta has no image and
		// gets the default artwork.
		File.WriteAllBytes(Path.Combine(data, "a.png"), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 4, 0, 0, 0, 3, 8, 6, 0, 0, 0 });
		string output = Start("wait 2", "show");
		// Durations of 125.3 s and 61 s read 2:05 and 1:01, and Alpha's 130 BPM gives a difficulty
		// of 0.6.
		Shows(output, "label Menu/songListRoot/Checkbox2/title: Alpha", "label Menu/songListRoot/Checkbox2/artist: Band A",
			"label Menu/songListRoot/Checkbox2/duration: 2:05", "label Menu/songListRoot/Checkbox1/duration: 1:01",
			"checkbox Menu/songListRoot/Checkbox2: on", "checkbox Menu/songListRoot/DefaultSong1: off",
			"label Menu/songTitleLabel: Alpha", "label Menu/songScoreLabel: 12,345", "label Menu/bpmLabel: 130", "slider Menu/difficultySlider: 0.6");
		Assert.True(Menu.songListRoot.Find("Checkbox2").Find("checkmark").gameObject.active);
		Assert.False(Menu.songListRoot.Find("Checkbox1").Find("checkmark").gameObject.active);
		Assert.Equal(4, Menu.artwork.mainTexture.width);
		Assert.Equal(3, Menu.artwork.mainTexture.height);

		// Beta's 99.2 BPM is shown as 100, with a difficulty of 0.2.
		Shows(Do("set Checkbox1 UICheckbox isChecked true", "wait 0.1", "show"), "checkbox Menu/songListRoot/Checkbox2: off",
			"label Menu/songTitleLabel: Beta", "label Menu/songScoreLabel: N/A", "label Menu/bpmLabel: 100", "slider Menu/difficultySlider: 0.2");
		Assert.Same(Menu.defaultArtwork, Menu.artwork.mainTexture);
	}

	[Fact]
	public void LoadoutShowsItsAvatarLifeBounceAndTheLevelALockedItemNeeds()
	{
		// Character1, Costume2 and Weapon3 together give 170 life and +45% bounce. The character
		// needs level 50, so the lock shows.
		string output = Start("wait 2", "set Character1 UICheckbox isChecked true", "set Costume2 UICheckbox isChecked true",
			"set Weapon3 UICheckbox isChecked true", "show");
		Shows(output, "checkbox Menu/Characters/Character0: off", "checkbox Menu/Characters/Character1: on", "label Menu/lifeLabel: Max Life 170",
			"label Menu/bounceLabel: +45% Bounce Score", "label Menu/levelLabelCharacter: Require Level 50");
		Assert.Equal("Player23", Avatar);
		Assert.True(Menu.lockObj.active);

		// Setting all three back to index 0 gives the base 100 life, no bounce bonus and avatar
		// Player0.
		Shows(Do("set Character0 UICheckbox isChecked true", "set Weapon0 UICheckbox isChecked true", "set Costume0 UICheckbox isChecked true", "show"),
			"label Menu/lifeLabel: Max Life 100", "label Menu/bounceLabel: +0% Bounce Score", "label Menu/levelLabelCharacter: ");
		Assert.Equal("Player0", Avatar);
		Assert.False(Menu.lockObj.active);
	}

	[Fact]
	public void BuyingALockedItemTakesItsPriceAndUnlocksItForGoodOrAsksForGems()
	{
		// Weapon3 costs 4,000, more than the 500 gems, so the gem store tween plays and the weapon
		// stays locked.
		string output = Start("wait 2", "set Weapon3 UICheckbox isChecked true", "send Menu BuyPlayerMenu", "send Menu BuyPlayerConfrim", "show");
		Shows(output, "label Menu/boostTitle: CONFIRM PURCHASE", "label Menu/boostPrice: 4,000", "tween Menu/buyGemsTween: UITweener",
			"label Menu/gemsLabel: 500", "label Menu/Weapons/Weapon3/Label (Status): Locked");
		Assert.Contains("label Menu/boostIntro: Would you like to buy this new Weapon?\n\nFire Fists:\n+30 Life\n+25% Bounce Score\n", output);
		Assert.True(Menu.lockObj.active);

		// Costume1 costs 300: 500 − 300 leaves 200 gems, and the costume unlocks.
		output = Do("set Costume1 UICheckbox isChecked true", "send Menu BuyPlayerMenu", "send Menu BuyPlayerConfrim", "show");
		Shows(output, "label Menu/boostPrice: 300", "label Menu/gemsLabel: 200", "label Menu/Costumes/Costume1/Label (Status): ");
		Assert.Contains("Gold:\n+10 Life\n+5% Bounce Score\n", output);
		Assert.False(Menu.lockObj.active);

		// After a relaunch the bought costume is still unlocked and the gems are still 200.
		output = Start("wait 2", "set Costume1 UICheckbox isChecked true", "show");
		Shows(output, "label Menu/gemsLabel: 200", "label Menu/Costumes/Costume1/Label (Status): ", "label Menu/levelLabelCharacter: ");
		Assert.Equal("Player4", Avatar);
	}

	[Fact]
	public void PowerupsAddUpTheirCostsAndUntickingTakesThemBack()
	{
		// Powerups 0 and 2 cost 450 together; unticking Powerup0 leaves 150, so it costs 300 and
		// Powerup2 costs 150.
		string output = Start("wait 2", "set Powerup0 UICheckbox isChecked true", "set Powerup2 UICheckbox isChecked true", "wait 0.1", "show");
		Shows(output, "label Menu/powerupCostObj/powerupCostLabel: 450", "label Menu/lifeLabel: Max HP 200");
		Assert.True(AllData.powerupPurchased[0] && AllData.powerupPurchased[2]);
		Assert.Equal("powerupIcons0,powerupIcons2", Active("powerupIcons"));

		Shows(Do("set Powerup0 UICheckbox isChecked false", "show"), "label Menu/powerupCostObj/powerupCostLabel: 150");
		// Without Powerup0 the max HP falls from 200 to 100.
		Assert.EndsWith(" 100", Menu.lifeLabel.text);
		Assert.Equal("powerupIcons2", Active("powerupIcons"));

		// ClearPowerup unticks every powerup, hides the cost label and the icons, and clears every
		// purchase flag.
		output = Do("set Powerup4 UICheckbox isChecked true", "send Menu ClearPowerup", "show");
		Assert.DoesNotContain("powerupCostLabel", output);
		Assert.DoesNotContain("checkbox Menu/Powerups/Powerup4: on", output);
		Assert.Equal("", Active("powerupIcons"));
		Assert.DoesNotContain(true, AllData.powerupPurchased);
	}

	[Fact]
	public void WarningsAndMusicNodes()
	{
		// MusicNode1 sent 0.4 emits 1 particle, MusicNode3 sent 2.5 emits 3, and MusicNode2, never
		// sent, emits none.
		Start("wait 2", "send Menu MusicNode1 0.4", "send Menu MusicNode3 2.5");
		Assert.Equal(1, Menu.musicNode1.emitted);
		Assert.Equal(0, Menu.musicNode2.emitted);
		Assert.Equal(3, Menu.musicNode3.emitted);

		Menu.ShowWarning("TOO LONG", "Pick a shorter song");
		Shows(Do("show"), "label Menu/warningTitleLabel: TOO LONG", "label Menu/warningLabel: Pick a shorter song", "tween Menu/warningPanelTween: UITweener");
	}

	[Fact]
	public void FirstRoundFallsBackFromLockedItemsChecksGemsThenGoesThroughTheTutorial()
	{
		// The locked Character2 and Weapon1 fall back to the default avatar when play is pressed.
		Start("wait 2", "set Character2 UICheckbox isChecked true", "set Weapon1 UICheckbox isChecked true", "send Menu PlayGame", "wait 0.1");
		Assert.Equal("Player0", Avatar);
		Assert.False(Menu.tutorialButton.GetComponent<UITweener>().playedForward);

		// All five powerups cost more than the 500 gems, so play opens the gem store and not the
		// tutorial.
		for (int i = 0; i < 5; i++) Do("set Powerup" + i + " UICheckbox isChecked true");
		Shows(Do("send Menu PlayGame", "wait 0.5", "show"), "tween Menu/buyGemsTween: UITweener");
		Assert.False(Menu.tutorialButton.GetComponent<UITweener>().playedForward);

		// A scroll of 0.6 keeps the tutorial's play button hidden and the level unchanged; 0.8
		// shows the button.
		Shows(Do("send Menu ClearPowerup", "send Menu PlayGame", "wait 0.5", "set tutorialScroll UIScrollBar scrollValue 0.6", "wait 0.1", "show"),
			"tween Menu/playGame: TweenScale", "tween Menu/tutorialButton: TweenScale");
		Assert.False(Menu.tutorialPlayButton.active);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Do("set tutorialScroll UIScrollBar scrollValue 0.8", "wait 0.1");
		Assert.True(Menu.tutorialPlayButton.active);
		Shows(Do("send Menu TutorialToGame", "wait 0.1", "show"), "tween Menu/loadingTween: UITweener");
		Do("wait 1");
		Assert.Equal("GameScene", Application.loadedLevelName);
	}

	[Fact]
	public void LaterLaunchRestoresLevelScoreAndChoiceThenLoadsTheRoundWithTheLoadingBar()
	{
		// Plays one round with the bought Costume1 and the second built-in song, so the next
		// launch has them to restore.
		Start("wait 2", "set Costume1 UICheckbox isChecked true", "send Menu BuyPlayerConfrim", "set DefaultSong2 UICheckbox isChecked true",
			"send Menu PlayGame", "wait 0.5", "set tutorialScroll UIScrollBar scrollValue 0.8", "wait 0.1", "send Menu TutorialToGame", "wait 2");
		PlayRound();
		Do("wait 3", "send Game TouchToContinue", "wait 3");
		string output = Start("wait 2", "show");
		// One completed song raises the level to 2 and counts 2/5 toward the mission.
		Shows(output, "label Menu/levelLabel: Level 2", "label Menu/songsToUnlockLabel: 3 more songs to next mission", "label Menu/unlockLabel: 2/5",
			"checkbox Menu/Costumes/Costume1: on", "checkbox Menu/songListRoot/DefaultSong2: on", "label Menu/songTitleLabel: Art Now",
			"label Menu/songScoreLabel: " + string.Format("{0:N0}", EncryptedPlayerPrefs.GetInt("Song2")));
		Assert.DoesNotContain("songScoreLabel: N/A", output);
		Assert.True(Menu.defaultSongCheckmark2.active);
		Assert.False(Menu.defaultSongCheckmark1.active);
		Assert.Equal("Art", Menu.audio.clip.name);
		Assert.True(Menu.audio.isPlaying);

		string shown = Do("send Menu PlayGame");
		// Polls up to 30 times, 0.03 s apart, until the loading label appears, because the bar
		// moves while loading runs.
		for (int i = 0; i < 30 && !shown.Contains("Loading ("); i++) shown = Do("wait 0.03", "show");
		Shows(shown, "slider Menu/loadingProgressBar: 0.65", "label Menu/loadingLabel: Loading (30.0%)");
		Assert.False(Menu.tutorialButton.GetComponent<UITweener>().playedForward);
		Do("wait 0.1");
		Assert.Equal("GameScene", Application.loadedLevelName);
		// Costume1, bought earlier, gives a player index of 4, matching the Player4 avatar it
		// shows.
		Assert.Equal(4, AllData.playerIndex);
	}

	[Fact]
	public void AddSongCancelAndNoGemReloadTheMenuOnSongsOrStore()
	{
		// Cancelling AddSong returns to the menu on the play button.
		string output = Start("wait 2", "send Menu AddSong", "send Menu AddSongCancel", "wait 0.5", "show");
		Assert.Contains("tween Menu/playButton: TweenScale", output);
		Assert.DoesNotContain("tween Menu/storeButton", output);
		Assert.Equal(1, Time.timeScale);

		// AddSongNoGem returns on the store button instead.
		output = Do("send Menu AddSongNoGem", "wait 0.5", "show");
		Assert.Contains("tween Menu/storeButton: TweenScale", output);
		Assert.DoesNotContain("tween Menu/playButton", output);
	}

	[Fact]
	public void StoreCallbacksKeepGemsAndMusicProAfterARestart()
	{
		// AddGems sent as a command adds nothing; only the direct calls count, so 500 + 1500 =
		// 2,000.
		Assert.Contains("nothing is bought", Start("wait 2", "send Menu AddGems 1000"));
		Menu.AddGems(1500);
		Menu.GetMusicPro();
		Shows(Do("show"), "label Menu/gemsLabel: 2,000");

		Shows(Start("wait 2", "show"), "label Menu/gemsLabel: 2,000");
		// Music Pro survives the relaunch: the unlimited-songs text shows once AddSong opens.
		Assert.False(Menu.unlimitedSongsText.active);
		Do("send Menu AddSong");
		Assert.True(Menu.unlimitedSongsText.active);
		Assert.False(Menu.limitedSongsText.active);
	}

	[Fact]
	public void SlideShowMarksEachPageOnceTheSpringSettlesOnIt()
	{
		// After OnActivate2 the panel sits at −1024, one page along, but page 2 is only marked
		// after MenuIn.
		Shows(Start("wait 2", "send SlideShow OnActivate2", "wait 1", "show"), "checkbox SlideShow/checkbox1: on", "checkbox SlideShow/checkbox2: off");
		SlideShow slides = Find<SlideShow>("SlideShow");
		Assert.Equal(-1024f, slides.panelTransform.localPosition.x);

		Shows(Do("send SlideShow MenuIn", "wait 0.1", "show"), "checkbox SlideShow/checkbox2: on", "checkbox SlideShow/checkbox3: off");
		Shows(Do("send SlideShow OnActivate3", "wait 1", "show"), "checkbox SlideShow/checkbox3: on");
		// OnActivate1 brings the panel back to 0.
		Do("send SlideShow OnActivate1", "wait 1");
		Assert.Equal(0f, slides.panelTransform.localPosition.x);
	}
}
