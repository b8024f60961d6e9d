/*
 * Drives the main menu scene. On Start it restores progress and unlocks from EncryptedPlayerPrefs
 * and PlayerPrefs, builds the song list from data.xml and starts the menu music. UI callbacks then
 * change the selected song, the character, costume and weapon triple, and the powerups, and each
 * change recomputes the avatar, life and bounce score shown. PlayGame checks locks and gem totals
 * and may route through the tutorial; LoadGame then copies the choices into AllData and loads
 * GameScene, first exporting the library song to a WAV file when needed. LoadLevelAsync sets the
 * async and loading fields that Update reads to draw the progress bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Menu : MonoBehaviour {

	public GameObject playButton;
	public GameObject storeButton;
	public Transform songListRoot;
	public GameObject songPrefab;
	
	public UISlider loadingProgressBar;
	public UILabel loadingLabel;
	public UILabel songTitleLabel;
	public UILabel songScoreLabel;
	public UILabel bpmLabel;
	public UISlider difficultySlider;
	public UITexture artwork;
	public Texture2D defaultArtwork;
	public ParticleSystem musicNode1;
	public ParticleSystem musicNode2;
	public ParticleSystem musicNode3;
	
	/// <summary>
	/// Song entries read from data.xml in Start; this stays null when that file is absent, and song
	/// checkboxes are only created from it.
	/// </summary>
	SongDataInfo[] songs;
	/// <summary>
	/// Index into songs of the chosen library track, restored from and saved to the SongSelected
	/// pref.
	/// </summary>
	int songSelected;
	
	public UILabel lifeLabel;
	public UILabel bounceLabel;
	
	AsyncOperation async;
	bool loading;

	float exportingProgress;
	
	public UIGrid powerupGrid;
	public GameObject[] powerupIcons = new GameObject[5];
	/// <summary>
	/// Max life before powerups: 100 plus the life bonuses of the chosen character, costume and
	/// weapon. UpdateBaseLife recomputes it, and UnselectPowerup shows it again when powerup 0 is
	/// removed.
	/// </summary>
	int baseLife = 100;
	
	public UICheckbox[] powerupCheckboxs;
	
	
	/// <summary>
	/// Avatar objects indexed by playerIndex; UpdatePlayerIndex derives that index from the three
	/// selections, so the list order must follow its formula.
	/// </summary>
	public List<GameObject> players;
	
	int playerIndex = 0;
	int characterIndex = 0;
	int costumeIndex = 0;
	int weaponIndex = 0;
	public List<UICheckbox> characterCheckbox;
	public List<UICheckbox> costumeCheckbox;
	public List<UICheckbox> weaponCheckbox;
	public UITweener warningPanelTween;
	public UILabel warningLabel;
	public UILabel warningTitleLabel;
	public AudioClip warningAudio;
	public UILabel highscoreLabel;
	public UILabel levelLabel;
	public UILabel levelLabelCharacter;
	public UILabel missionLabel;
	public UILabel songsToUnlockLabel;
	public UILabel unlockLabel;
	public UISlider unlockSlider;
	/// <summary>
	/// Set by UpdateLevelInfo from currentLevel; nextObjectLevel is the level at which the current
	/// mission band ends.
	/// </summary>
	int currentMission;
	int currentLevel;
	int nextObjectLevel;
	
	public GameObject musicBack;
	public GameObject musicNext;
	public Collider addSongCollider;
	public Collider addSongConfirmCollider;
	public MusicMenu musicMenu;
	public VisManager vis;
	public AudioSource recorder;
	public GameObject b;
	public GameCenter gc;
	
	/// <summary>
	/// Gem cost per powerup slot, indexed like powerupIcons and AllData.powerupPurchased.
	/// </summary>
	public int[] powerupCost;
	/// <summary>
	/// Running sum of the selected powerups' costs, kept at zero or more by UnselectPowerup and
	/// compared with currentGems in PlayGame.
	/// </summary>
	int totalPowerupCost;
	public UILabel powerupCostLabel;
	public GameObject powerupCostObj;
	public GameObject lockObj;
	
	public List<PlayerProp> characterProps;
	public List<PlayerProp> costumeProps;
	public List<PlayerProp> weaponProps;
	
	float scoreBounce;
	
	/// <summary>
	/// Category of the last locked item the player picked, "Character", "Costume" or "Weapon"; it
	/// chooses the price and the pref key in the purchase methods.
	/// </summary>
	string lockSelection;
	
	public UILabel boostTitle;
	public UILabel boostIntro;
	public UILabel boostPrice;
	public UILabel gemsLabel;
	int currentGems;
	
	public GameObject playGame;
	/// <summary>
	/// Set once Play starts so that repeated PlayGame taps do not start a second load.
	/// </summary>
	bool gameStarted;
	
	public UITweener buyGemsTween;
	public UITweener buyGemsAddSong;
	public GameObject unlimitedSongsText;
	public GameObject limitedSongsText;
	public GameObject limitedGemsObj;
	public GameObject limitedPriceText;
	public BuyGems gemsStore;
	public AudioClip gemsAudio;
	public AudioClip proAudio;
	/// <summary>
	/// 0 means a library song from songs is chosen; 1 and 2 pick one of the two built-in tracks
	/// loaded from Resources.
	/// </summary>
	int defaultSongSelected = 0;
	public Texture2D creativeCommonArtwork;
	public UICheckbox defaultSongCheckbox1;
	public UICheckbox defaultSongCheckbox2;
	public GameObject defaultSongCheckmark1;
	public GameObject defaultSongCheckmark2;
	
	public Transform[] tips;

	/// <summary>
	/// Adds to the balance, shows it with the current culture's thousands separators (1500 becomes
	/// "1,500" in English) and persists it.
	/// </summary>
	public void AddGems(int number){
		currentGems += number;
		gemsLabel.text = string.Format("{0:N0}", currentGems);
		EncryptedPlayerPrefs.SetInt("Gems", currentGems);
		
		audio.PlayOneShot(gemsAudio);
	}
	public void GetMusicPro(){
		// Any value above zero counts as unlimited song adding in AddSong and ExportSong.
		EncryptedPlayerPrefs.SetInt("MusicPro", 1);
		audio.PlayOneShot(proAudio);
	}
	
	public void ClearPowerup(){
		foreach(UICheckbox cb in powerupCheckboxs){
			cb.isChecked = false;
		}
	}
	/// <summary>
	/// Export events are bound only while this component is enabled, so fileWasExportedFromLibrary
	/// and exportFailed receive results only while the menu is active.
	/// </summary>
	void OnEnable(){
		MediaPlayerManager.exportedFileFromLibraryFailedEvent += exportFailed;
		MediaPlayerManager.exportedFileFromLibraryEvent2 += fileWasExportedFromLibrary;
	}
	
	void OnDisable(){
		MediaPlayerManager.exportedFileFromLibraryFailedEvent -= exportFailed;
		MediaPlayerManager.exportedFileFromLibraryEvent2 -= fileWasExportedFromLibrary;
	}

	void Awake(){
		// LoadGame and AddSong set the time scale to 0; resetting it here lets the menu run again
		// when this scene is loaded.
		Time.timeScale = 1;
	}
	
	void Start(){
		// Fills the five-entry key table before any other EncryptedPlayerPrefs call in this class.
		EncryptedPlayerPrefs.keys = new string[5];
		EncryptedPlayerPrefs.keys[0] = "PLACEHOLDER_KEY_0";
		EncryptedPlayerPrefs.keys[1] = "PLACEHOLDER_KEY_1";
		EncryptedPlayerPrefs.keys[2] = "PLACEHOLDER_KEY_2";
		EncryptedPlayerPrefs.keys[3] = "PLACEHOLDER_KEY_3";
		EncryptedPlayerPrefs.keys[4] = "PLACEHOLDER_KEY_4";
		
		// On first launch only, this marks the game as started and grants 500 starting gems.
		if(EncryptedPlayerPrefs.GetInt("FirstGame", 0) == 0){
			EncryptedPlayerPrefs.SetInt("FirstGame", 1);
			EncryptedPlayerPrefs.SetInt("Gems", 500);
		}
		
		// A missing Tutorial pref reads as 0, so the tutorial stays queued until PlayTutorial
		// stores 1.
		if(PlayerPrefs.GetInt("Tutorial") == 0){
			willPlayTutorial = true;
		}
		
		currentLevel = EncryptedPlayerPrefs.GetInt("Level", 1);
		currentGems = EncryptedPlayerPrefs.GetInt("Gems", 0);

		// Repairs a stored level of zero or below to 1 before the unlock checks compare item
		// levels with it.
		if(currentLevel <= 0){
			currentLevel = 1;
			EncryptedPlayerPrefs.SetInt("Level", 1);
		}
		
		// An item whose required level is reached gets its flag saved permanently. The lock state
		// then comes from the saved flag, so items bought with gems in BuyPlayerConfrim stay
		// unlocked even above the player's level. The key is the category name plus the list
		// index, e.g. "Character2".
		for (int i = 0; i < characterProps.Count; i++){
			if(characterProps[i].level <= currentLevel){
				EncryptedPlayerPrefs.SetInt("Character"+(i).ToString(), 1);
			}
			if(EncryptedPlayerPrefs.GetInt("Character"+(i).ToString(), 0) > 0){
				characterProps[i].locked = false;
			} else {
				characterProps[i].locked = true;
			}
		}
		for (int i = 0; i < costumeProps.Count; i++){
			if(costumeProps[i].level <= currentLevel){
				EncryptedPlayerPrefs.SetInt("Costume"+(i).ToString(), 1);
			}
			if(EncryptedPlayerPrefs.GetInt("Costume"+(i).ToString(), 0) > 0){
				costumeProps[i].locked = false;
			} else {
				costumeProps[i].locked = true;
			}
		}
		for (int i = 0; i < weaponProps.Count; i++){
			if(weaponProps[i].level <= currentLevel){
				EncryptedPlayerPrefs.SetInt("Weapon"+(i).ToString(), 1);
			}
			if(EncryptedPlayerPrefs.GetInt("Weapon"+(i).ToString(), 0) > 0){
				weaponProps[i].locked = false;
			} else {
				weaponProps[i].locked = true;
			}
		}
		
		
		// Missing prefs read as 0, which selects the first entry of each list.
		characterIndex = PlayerPrefs.GetInt("characterIndex");
		costumeIndex = PlayerPrefs.GetInt("costumeIndex");
		weaponIndex = PlayerPrefs.GetInt("weaponIndex");
		
		
		// UpdatePlayerCheckbox and UpdatePlayerIndex need the lock states set above and the
		// restored indices.
		UpdateLevelInfo();
		UpdatePlayerCheckbox();
		UpdatePlayerIndex();
		
		defaultSongSelected = PlayerPrefs.GetInt("DefaultSongSelected");
		
		// data.xml in persistentDataPath holds the saved song library; without it an empty bundle
		// is made and a built-in track is forced.
		if(File.Exists(Application.persistentDataPath + "/data.xml")){
			AllData.songBundle = SaveLoadXML.LoadFile("data.xml");
		
			songs = AllData.songBundle.Songs;
			AllData.totalSongs = songs.Length;
			songSelected = PlayerPrefs.GetInt("SongSelected");
		
			for(int i=0; i<songs.Length; i++){
				GameObject go = Instantiate(songPrefab) as GameObject;
				// Names count down, so for three songs the objects are Checkbox3, Checkbox2 and
				// Checkbox1 in list order.
				go.name = "Checkbox" + (songs.Length-i).ToString();
				go.transform.parent = songListRoot;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				CheckboxSong checkbox = go.GetComponent<CheckboxSong>();
				checkbox.menu = this;
				// The checkbox reports this index back through CheckboxSelect.
				checkbox.index = i;
				checkbox.title.text = songs[i].Name;
				checkbox.artist.text = songs[i].Band;
				checkbox.duration.text = Tools.FormatTime(songs[i].Duration);
			
				UICheckbox cb = go.GetComponent<UICheckbox>();
				// Sharing one radio root lets only one song stay checked.
				cb.radioButtonRoot = songListRoot;
				if( i == songSelected){
					cb.startsChecked = true;
				}
				
				// The checkmark child is shown only for songs whose Challenged flag is set.
				if(!songs[i].Challenged){
					go.transform.Find("checkmark").active = false;
				}
			}
		}
		else{
			Debug.Log("data.xml doesn't exist, create new file");
			AllData.songBundle = new SongDataBundle();
			// With no library the chosen track must be built-in, so 0 is replaced by 1 and saved.
			if(defaultSongSelected == 0){
				defaultSongSelected = 1;
				PlayerPrefs.SetInt("DefaultSongSelected", 1);
			}
		}
		
		if(defaultSongSelected == 1){
			defaultSongCheckbox1.isChecked = true;
		}
		else{
			defaultSongCheckbox1.isChecked = false;
			if(defaultSongSelected == 2){
				defaultSongCheckbox2.isChecked = true;
			}
			else{
				defaultSongCheckbox2.isChecked = false;
			}
		}
		
		// Song1Check and Song2Check set to 1 show the checkmarks of the two built-in tracks.
		if(EncryptedPlayerPrefs.GetInt("Song1Check", 0) == 1){
			defaultSongCheckmark1.active = true;
		}
		else{
			defaultSongCheckmark1.active = false;
		}
		
		if(EncryptedPlayerPrefs.GetInt("Song2Check", 0) == 1){
			defaultSongCheckmark2.active = true;
		}
		else{
			defaultSongCheckmark2.active = false;
		}
		
		// ExportSong and AddSongCancel set this flag before the scene reloads. It is cleared here
		// so the play button's tweens replay on one load only.
		if(AllData.returnToSongs){
			AllData.returnToSongs = false;
			
			UIButtonTween[] buttons = playButton.GetComponents<UIButtonTween>();
			foreach(UIButtonTween buttonTween in buttons){
				buttonTween.Play(true);
			}
		}
		
		// AddSongNoGem sets this flag; like the one above, it is consumed on the first load that
		// sees it.
		if(AllData.returnToStore){
			AllData.returnToStore = false;

			UIButtonTween[] buttons = storeButton.GetComponents<UIButtonTween>();
			foreach(UIButtonTween buttonTween in buttons){
				buttonTween.Play(true);
			}
		}
		
		// Built-in tracks play from Resources. Otherwise the last exported library song is
		// streamed, unless the Audio pref holds "NULL", which LoadGame writes before an export and
		// replaces with the song ID when it succeeds.
		if(defaultSongSelected == 1){
			audio.clip = Resources.Load("Again") as AudioClip;
			
			audio.Play();
		}
		else if (defaultSongSelected == 2){
			audio.clip = Resources.Load("Art") as AudioClip;
			
			audio.Play();
		}
		
		else{
		if(PlayerPrefs.GetString("Audio") != "NULL")
			StartCoroutine(StreamSongAndPlay());
		}
	}
	
	
	/// <summary>
	/// Checks the saved choice in each category and labels locked entries. Prop lists are indexed
	/// by checkbox position, so each prop list needs at least as many entries as its checkbox list.
	/// </summary>
	void UpdatePlayerCheckbox(){
		
		for(int i = 0; i < characterCheckbox.Count; i++){
			if(characterIndex == i){
				characterCheckbox[i].startsChecked = true;
			}
			else{
				characterCheckbox[i].startsChecked = false;
			}
			
			if(characterProps[i].locked){
				characterCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = "Locked";
			}
			else{
				characterCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
			}
		}
		
		for(int i = 0; i < costumeCheckbox.Count; i++){
			if(costumeIndex == i){
				costumeCheckbox[i].startsChecked = true;
			}
			else{
				costumeCheckbox[i].startsChecked = false;
			}
			
			if(costumeProps[i].locked){
				costumeCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = "Locked";
			}
			else{
				costumeCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
			}
		}
		
		for(int i = 0; i < weaponCheckbox.Count; i++){
			if(weaponIndex == i){
				weaponCheckbox[i].startsChecked = true;
			}
			else{
				weaponCheckbox[i].startsChecked = false;
			}
			
			if(weaponProps[i].locked){
				weaponCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = "Locked";
			}
			else{
				weaponCheckbox[i].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
			}
		}
		
	}
	
	
	/// <summary>
	/// Maps the level to a mission band: below 5 is mission 0, below 10 mission 1, then limits of
	/// 15, 25, 35 and 50. Level 7 gives mission 1 and target 10, so the labels read "3 more songs
	/// to next mission" and "7/10", and the slider shows 0.7. From level 50 up the target stays 50,
	/// the difference is zero or less, and the else branch reports everything unlocked.
	/// </summary>
	void UpdateLevelInfo(){
		if(currentLevel < 5){
			currentMission = 0;
			nextObjectLevel = 5;
		}
		else if(currentLevel < 10){
			currentMission = 1;
			nextObjectLevel = 10;
		}
		else if(currentLevel < 15){
			currentMission = 2;
			nextObjectLevel = 15;
		}
		else if(currentLevel < 25){
			currentMission = 3;
			nextObjectLevel = 25;
		}
		else if(currentLevel < 35){
			currentMission = 4;
			nextObjectLevel = 35;
		}
		else if(currentLevel < 50){
			currentMission = 5;
			nextObjectLevel = 50;
		}
		else{
			currentMission = 5;
			nextObjectLevel = 50;
		}
		
		levelLabel.text = "Level " + currentLevel;
		gemsLabel.text = string.Format("{0:N0}", currentGems);
		
		if(nextObjectLevel - currentLevel > 0){
			songsToUnlockLabel.text = (nextObjectLevel - currentLevel) + " more songs to next mission";
			unlockLabel.text = currentLevel + "/" + nextObjectLevel;
			
			unlockSlider.sliderValue = (float)currentLevel / nextObjectLevel;
		}
		else{
			songsToUnlockLabel.text = "All items are unlocked";
			unlockLabel.text = currentLevel + "/" + currentLevel;
			unlockSlider.sliderValue = 1;
		}
		
		// Mission 0 means no mission is complete yet.
		if(currentMission > 0){
			missionLabel.text = string.Format("Mission {0} complete", currentMission);
		}
		else{
			missionLabel.text = "Challenge songs to level up";
		}
	}
	
	
	/// <summary>
	/// Plays the WAV written by the library export; the file name "audio" matches the name passed
	/// to exportSongFromLibraryAsWav in LoadGame. Nothing plays if the file is missing.
	/// </summary>
	protected IEnumerator StreamSongAndPlay(){
		string fileName = Application.persistentDataPath + "/audio";
		if(File.Exists(fileName)){
			WWW www = new WWW("file://"+ fileName);
			
            www.threadPriority = ThreadPriority.Low;
            yield return www;
            if (www.isDone)
            {
                // Loaded as a streamed 3D clip in WAV format.
                audio.clip = www.GetAudioClip(true, true, AudioType.WAV);
				audio.Play();
            }
		}
	}
	
	void Update () {
		
		// The bar starts at half and fills the other half with the load. Progress 0.4 gives 0.7 on
		// the bar, while the label shows the raw progress as "Loading (40.0%)".
		if(loading){
			loadingProgressBar.sliderValue = 0.5f + async.progress / 2f;
			loadingLabel.text = string.Format("Loading ({0:0.0%})", async.progress);
		}
		
		// The tutorial's play button appears once the player scrolls past 70% of the tutorial.
		if(inTutorial && tutorialScroll.scrollValue > 0.7f){
			tutorialPlayButton.SetActiveRecursively(true);
		}
		
	}
	
	/// <summary>
	/// Buys the item last picked while locked, in the lockSelection category, using that category's
	/// current index. With enough gems it deducts and saves the balance, saves the same unlock key
	/// Start reads, and clears the Locked label. Otherwise it opens the buy-gems panel. If
	/// lockSelection matches no case, the price stays 0.
	/// </summary>
	public void BuyPlayerConfrim(){
		
		int price = 0;
		
		switch(lockSelection){
		case "Character":
			price = characterProps[characterIndex].price;
			break;
		case "Costume":
			price = costumeProps[costumeIndex].price;
			break;
		case "Weapon":
			price = weaponProps[weaponIndex].price;
			break;
		}
		
		if(currentGems >= price){
			currentGems -= price;
			gemsLabel.text = string.Format("{0:N0}", currentGems);
			
			EncryptedPlayerPrefs.SetInt("Gems", currentGems);
			
			switch(lockSelection){
			case "Character":
				EncryptedPlayerPrefs.SetInt(lockSelection+characterIndex, 1);
				characterProps[characterIndex].locked = false;
				characterCheckbox[characterIndex].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
				break;
			case "Costume":
				EncryptedPlayerPrefs.SetInt(lockSelection+costumeIndex, 1);
				costumeProps[costumeIndex].locked = false;
				costumeCheckbox[costumeIndex].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
				break;
			case "Weapon":
				EncryptedPlayerPrefs.SetInt(lockSelection+weaponIndex, 1);
				weaponProps[weaponIndex].locked = false;
				weaponCheckbox[weaponIndex].transform.Find("Label (Status)").GetComponent<UILabel>().text = string.Empty;
				break;
			}
			lockObj.SetActiveRecursively(false);
		}
		else{
			Debug.Log("Not enough gem");
			buyGemsTween.Play(true);
		}
	}
	
	/// <summary>
	/// Fills the confirmation panel for the same item BuyPlayerConfrim would buy. Bonus lines
	/// appear only when positive, and score is a fraction, so 0.15 shows as "+15% Bounce Score".
	/// </summary>
	public void BuyPlayerMenu(){
		string name = string.Empty;
		int price = 0;
		float score = 0;
		int life = 0;
		switch(lockSelection){
		case "Character":
			price = characterProps[characterIndex].price;
			name = characterProps[characterIndex].name;
			score = characterProps[characterIndex].score;
			life = characterProps[characterIndex].life;
			break;
		case "Costume":
			price = costumeProps[costumeIndex].price;
			name = costumeProps[costumeIndex].name;
			score = costumeProps[costumeIndex].score;
			life = costumeProps[costumeIndex].life;
			break;
		case "Weapon":
			price = weaponProps[weaponIndex].price;
			name = weaponProps[weaponIndex].name;
			score = weaponProps[weaponIndex].score;
			life = weaponProps[weaponIndex].life;
			break;
		}
		
		
		string info = string.Format("Would you like to buy this new {0}?", lockSelection);
		info += string.Format("\n\n{0}:", name);
		if(life > 0){
			info += string.Format("\n+{0} Life", life);
		}
		if(score > 0){
			info += string.Format("\n+{0:0%} Bounce Score", score);
		}
		
		boostTitle.text = "CONFIRM PURCHASE";
		boostIntro.text = info;
		boostPrice.text = string.Format("{0:N0}", price);
	}
	
	/// <summary>
	/// Marks powerup i as bought for the game and moves its icon into the grid. childCount is read
	/// after reparenting, so with three icons x is 300 - 2*30 = 240, shifting the row left as it
	/// grows.
	/// </summary>
	public void SelectPowerup(int i){
		AllData.powerupPurchased[i] = true;
		powerupIcons[i].active = true;
		powerupIcons[i].transform.parent = powerupGrid.transform;
		powerupGrid.repositionNow = true;
		powerupGrid.transform.localPosition = new Vector3(300 - (powerupGrid.transform.childCount-1)*30, -207, 0);
		
		// Powerup 0 fixes max life at 200, matching the value UpdateBaseLife shows.
		if(i == 0){
			lifeLabel.text = "Max HP 200";
		}
		
		totalPowerupCost += powerupCost[i];
		
		if(totalPowerupCost > 0){
			powerupCostObj.SetActiveRecursively(true);
			powerupCostLabel.text = totalPowerupCost.ToString();
		}
	}
	public void UnselectPowerup(int i){
		AllData.powerupPurchased[i] = false;
		powerupIcons[i].active = false;
		// Detaching before childCount is read drops this icon from the count.
		powerupIcons[i].transform.parent = null;
		powerupGrid.repositionNow = true;
		powerupGrid.transform.localPosition = new Vector3(300 - (powerupGrid.transform.childCount-1)*30, -207, 0);
		
		if(i == 0){
			lifeLabel.text = "Max HP " + baseLife;
		}
		
		totalPowerupCost -= powerupCost[i];
		
		// Clamps the total at zero and hides the cost display once nothing is selected.
		if(totalPowerupCost <= 0){
			powerupCostObj.SetActiveRecursively(false);
			totalPowerupCost = 0;
		}
		else{
			powerupCostLabel.text = totalPowerupCost.ToString();
		}
	}
	
	/// <summary>
	/// PlayGame calls this when a chosen item is locked; it checks the first entry of every
	/// category whose current item is locked.
	/// </summary>
	void ResetOnLevelRequired(){
		if(characterProps[characterIndex].locked){
			characterCheckbox[0].isChecked = true;
		}
		if(costumeProps[costumeIndex].locked){
			costumeCheckbox[0].isChecked = true;
		}
		if(weaponProps[weaponIndex].locked){
			weaponCheckbox[0].isChecked = true;
		}
	}
	
	/// <summary>
	/// Picking a locked item still changes the index and the avatar; it also shows the lock panel
	/// with the required level and records the category for a purchase.
	/// </summary>
	public void SelectCharacter(int i){
		characterIndex = i;
		
		if(characterProps[i].locked){
			lockSelection = "Character";
			lockObj.SetActiveRecursively(true);
			levelLabelCharacter.text = "Require Level " + characterProps[i].level;
		}
		else{
			lockObj.SetActiveRecursively(false);
			levelLabelCharacter.text = string.Empty;
		}
		
		UpdatePlayerIndex();
	}
	public void SelectCostume(int i){
		costumeIndex = i;
		
		if(costumeProps[i].locked){
			lockSelection = "Costume";
			lockObj.SetActiveRecursively(true);
			levelLabelCharacter.text = "Require Level " + costumeProps[i].level;
		}
		else{
			lockObj.SetActiveRecursively(false);
			levelLabelCharacter.text = string.Empty;
		}
		
		UpdatePlayerIndex();
	}
	public void SelectWeapon(int i){
		weaponIndex = i;
		
		if(weaponProps[i].locked){
			lockSelection = "Weapon";
			lockObj.SetActiveRecursively(true);
			levelLabelCharacter.text = "Require Level " + weaponProps[i].level;
		}
		else{
			lockObj.SetActiveRecursively(false);
			levelLabelCharacter.text = string.Empty;
		}
		
		UpdatePlayerIndex();
	}
	
	void UpdatePlayerIndex(){
		// Flattens the three choices into one players index: character 1, costume 2 and weapon 3
		// give 12 + 8 + 3 = 23. playerIndex must be set before UpdateAvatar reads it.
		playerIndex = characterIndex * 12 + costumeIndex * 4 + weaponIndex;
		
		UpdateAvatar();
		UpdateBaseLife();
		UpdateBounceScore();
	}
	
	void UpdateBounceScore(){
		// Sums the three fractional bonuses: 0.1 + 0.05 + 0 shows as "+15% Bounce Score", and
		// LoadGame passes the sum on as AllData.extraScore.
		scoreBounce = characterProps[characterIndex].score + weaponProps[weaponIndex].score + costumeProps[costumeIndex].score;
		
		bounceLabel.text = string.Format("+{0:0%} Bounce Score", scoreBounce);
	}
	
	void UpdateBaseLife(){
		
		// Bonuses of 20, 0 and 10 give 130. While powerup 0 is bought the label shows 200 instead,
		// but baseLife keeps the computed value.
		baseLife = 100 + characterProps[characterIndex].life + weaponProps[weaponIndex].life + costumeProps[costumeIndex].life;
		
		if(!AllData.powerupPurchased[0]){
			lifeLabel.text = "Max Life " + baseLife;
		}
		else{
			lifeLabel.text = "Max Life 200";
		}
	}
	
	void UpdateAvatar(){
		// Activates only the object at playerIndex; an index beyond the list leaves every avatar
		// hidden.
		for(int i=0; i < players.Count; i++){
			if(i == playerIndex){
				players[i].SetActiveRecursively(true);
			}
			else{
				players[i].SetActiveRecursively(false);
			}
		}
	}
	
	/// <summary>
	/// Called by a song checkbox. Choosing a library song clears the built-in choice, and the
	/// artwork file name is the song ID plus ".png".
	/// </summary>
	public void CheckboxSelect(int i){
		songSelected = i;
		defaultSongSelected = 0;
		
		UpdateSongInfoDisplay();
		
		StartCoroutine(LoadArtwork(songs[i].ID + ".png"));
	}
	
	public void DefaultSongSelect(int i){
		defaultSongSelected = i;
		artwork.mainTexture = creativeCommonArtwork;
		int songScore = 0;
		
		// The built-in tracks have fixed BPM and difficulty, and their best scores are stored
		// under Song1 and Song2. Any other i leaves the score at 0, so the label shows N/A.
		if(i == 1){
			songTitleLabel.text = "Again and Again";
			bpmLabel.text = "96";
			difficultySlider.sliderValue = 0.2f;
			songScore = EncryptedPlayerPrefs.GetInt("Song1", 0);
		}
		else if(i == 2){
			songTitleLabel.text = "Art Now";
			bpmLabel.text = "125";
			difficultySlider.sliderValue = 0.6f;
			songScore = EncryptedPlayerPrefs.GetInt("Song2", 0);
		}
		
		if(songScore <= 0){
			songScoreLabel.text = "N/A";
		}
		else{
			songScoreLabel.text = string.Format("{0:N0}", songScore);
		}
	}
	
	void UpdateSongInfoDisplay(){
		// Reads songs[songSelected], so this needs the library to be loaded.
		SongDataInfo data = songs[songSelected];
		songTitleLabel.text = data.Name;
		
		if(data.BestScore <= 0){
			songScoreLabel.text = "N/A";
		}
		else{
			songScoreLabel.text = string.Format("{0:N0}",data.BestScore);
		}
		bpmLabel.text = Mathf.CeilToInt(data.BeatsPerMinute).ToString();

		// BPM bands give difficulty 1 to 5, and the slider moves 0.2 per step. 128 BPM is below
		// 140, giving difficulty 3 and a slider of 0.6; 160 or more fills the slider.
		float bpm = data.BeatsPerMinute;
		int diff = 1;
		if(bpm < 100){
			diff = 1;
		}
		else if(bpm < 120){
			diff = 2;
		}
		else if(bpm < 140){
			diff = 3;
		}
		else if(bpm < 160){
			diff = 4;
		}
		else{
			diff = 5;
		}
		
		difficultySlider.sliderValue = 0.2f * diff;
		
	}
	
	/// <summary>
	/// Loads artwork from persistentDataPath, or shows the default image when no file with that
	/// name exists.
	/// </summary>
	public IEnumerator LoadArtwork(string fileName){
		fileName = Application.persistentDataPath + "/" + fileName;
		if(File.Exists(fileName)){
			WWW www = new WWW("file://"+ fileName);
			
            www.threadPriority = ThreadPriority.Low;
            yield return www;
            if (www.isDone)
            {
				Texture2D image = new Texture2D(265, 265);
				www.LoadImageIntoTexture(image);
				artwork.mainTexture = image;
			}
		}
		else{
			artwork.mainTexture = defaultArtwork;
		}
	}
			
	/// <summary>
	/// Pauses time, stops the menu music and points the visualizer at the recorder source while a
	/// song is added, and turns off the VisMessageTrigger components on b. MusicPro owners see the
	/// unlimited-songs text instead of the limited texts.
	/// </summary>
	public void AddSong(){
		Time.timeScale = 0;
		audio.Stop();
		vis.audioSource = recorder;
		musicBack.SetActiveRecursively(false);
		musicNext.SetActiveRecursively(false);
		addSongCollider.enabled = false;
			
		Debug.Log("Add song....");
		VisMessageTrigger[] visTriggers = b.GetComponents<VisMessageTrigger>();
		foreach(VisMessageTrigger visTrigger in visTriggers){
			visTrigger.enabled = false;
		}
		
		if(EncryptedPlayerPrefs.GetInt("MusicPro", 0) > 0){
			unlimitedSongsText.active = true;
			limitedSongsText.active = false;
			limitedGemsObj.active = false;
			limitedPriceText.active = false;
		}
	}
	public void ShowPicker(){
		musicMenu.ShowPicker();
		Debug.Log("Show media picker");
	}
	
	public void AddSongConfirm(){
		addSongConfirmCollider.enabled = false;
	}
	
	public void ExportSong(){
		// Adding a song needs MusicPro or at least 1000 gems; this method only checks the gems and
		// does not deduct them.
		if(EncryptedPlayerPrefs.GetInt("MusicPro", 0) > 0 || currentGems >= 1000){
			// Set before the export so the next Start of this menu replays the play button tweens.
			AllData.returnToSongs = true;
			musicMenu.StartExportSong();
		}
		else{
			buyGemsAddSong.Play(true);
		}
	}
	
	public void AddSongNoGem(){
		AllData.returnToStore = true;
		StartCoroutine(LoadLevelAsync("MainMenu"));
	}
	
	public void AddSongCancel(){
		AllData.returnToSongs = true;
		StartCoroutine(LoadLevelAsync("MainMenu"));
	}
	
	/// <summary>
	/// Checks run in order: any locked item, then gems against the powerup total, then the
	/// gameStarted guard. Gems are only compared here; LoadGame passes the total on as
	/// AllData.powerupCost.
	/// </summary>
	public void PlayGame(){
		if(characterProps[characterIndex].locked || weaponProps[weaponIndex].locked || costumeProps[costumeIndex].locked){
			ResetOnLevelRequired();
		}
		else if(currentGems < totalPowerupCost){
			Debug.Log("Not enough gems");
			buyGemsTween.Play(true);
		}
		else if(!gameStarted){
			StartCoroutine(Play());
		}
	}
	/// <summary>
	/// willPlayTutorial is set in Start while the Tutorial pref is 0, and inTutorial is set once
	/// PlayTutorial shows the tutorial.
	/// </summary>
	bool willPlayTutorial;
	bool inTutorial;
	public GameObject tutorialButton;
	public GameObject tutorialPlayButton;
	public GameObject tutorialBackButton;
	public UIScrollBar tutorialScroll;
	public UITweener loadingTween;
	
	/// <summary>
	/// Stores the tutorial as seen so later launches skip it, resets its scroll and hides its back
	/// button.
	/// </summary>
	void PlayTutorial(){
		PlayerPrefs.SetInt("Tutorial", 1);
		inTutorial = true;
		
		tutorialScroll.scrollValue = 0;
		
		UIButtonTween[] buttons = tutorialButton.GetComponents<UIButtonTween>();
		foreach(UIButtonTween buttonTween in buttons){
			buttonTween.Play(true);
		}
		tutorialBackButton.SetActiveRecursively(false);
		
		loadingTween.Play(false);
	}
	
	/// <summary>
	/// Proceeds only when the tutorial was queued and is showing, and waits 0.4 s for the loading
	/// tween before LoadGame.
	/// </summary>
	public IEnumerator TutorialToGame(){
		if(willPlayTutorial && inTutorial){
			loadingTween.Play(true);
			yield return new WaitForSeconds(0.4f);
			LoadGame();
		}
	}
	
	/// <summary>
	/// The guard flag is set first. With the tutorial queued, the game waits for TutorialToGame
	/// instead of loading.
	/// </summary>
	IEnumerator Play(){
		gameStarted = true;
		UIButtonTween[] buttonTweens = playGame.GetComponents<UIButtonTween>();
			
		foreach(UIButtonTween tween in buttonTweens){
			tween.Play(true);
		}
		
		if(willPlayTutorial){
			PlayTutorial();
		}
		else{
			yield return new WaitForSeconds(0.4f);
			LoadGame();
		}
	}
	
	/// <summary>
	/// Hands the selections to AllData and saves them. It loads GameScene directly in the editor,
	/// for a built-in track, or when the Audio pref already holds this song's ID. Otherwise it
	/// writes "NULL" to Audio and exports the song as a 22050 Hz WAV named audio;
	/// fileWasExportedFromLibrary then loads the scene, and exportFailed shows a warning.
	/// </summary>
	void LoadGame(){
		ShowTips();
		
		AllData.powerupCost = totalPowerupCost;
		AllData.baseLife = baseLife;
		AllData.extraScore = scoreBounce;
		
		audio.Stop();
		Time.timeScale = 0;
		PlayerPrefs.SetInt("SongSelected", songSelected);
		PlayerPrefs.SetInt("DefaultSongSelected", defaultSongSelected);
		AllData.returnToSongs = false;
		
		// Detached and kept across the scene load so the chosen avatar carries into GameScene;
		// ReloadMenu destroys it.
		players[playerIndex].transform.parent = null;
		DontDestroyOnLoad(players[playerIndex]);
		AllData.playerIndex = playerIndex;
		AllData.weaponIndex = weaponIndex;
		
		PlayerPrefs.SetInt("characterIndex", characterIndex);
		PlayerPrefs.SetInt("costumeIndex", costumeIndex);
		PlayerPrefs.SetInt("weaponIndex", weaponIndex);
		
		if(Application.isEditor || defaultSongSelected > 0){
			StartCoroutine(LoadLevelAsync("GameScene"));
		}
		else if(PlayerPrefs.GetString("Audio") == songs[songSelected].ID){
			StartCoroutine(LoadLevelAsync("GameScene"));
		}
		else{
			PlayerPrefs.SetString("Audio", "NULL");
			MediaPlayerBinding.exportSongFromLibraryAsWav(songs[songSelected].AssetURL, "audio", false, true, 22050);
			// The bar shows 0.2 during the export; Update takes over from 0.5 once the level load
			// starts.
			loadingProgressBar.sliderValue = 0.2f;
			loadingLabel.text = "Decompressing Audio...";
		}
	}
	
	void ShowTips(){
		// Random.Range with ints excludes the maximum, so the result is a valid tip index; the
		// chosen tip moves to its parent's origin.
		int tipNo = Random.Range(0, tips.Length);
		tips[tipNo].localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// async and loading stay set for the whole load so Update can draw progress.
	/// </summary>
	IEnumerator LoadLevelAsync(string level){
		
		async = Application.LoadLevelAsync(level);
		loading = true;
		
		yield return async;
		loading = false;
	}
	
	void fileWasExportedFromLibrary(string info){
		// Recording the ID lets LoadGame skip the export the next time the same song is played.
		PlayerPrefs.SetString("Audio", songs[songSelected].ID);
		StartCoroutine(LoadLevelAsync("GameScene"));
	}
	
	void exportFailed(string info){
		// Shows the export's message under a fixed title; the Audio pref stays "NULL", so Start
		// skips streaming.
		audio.PlayOneShot(warningAudio);
		warningLabel.text = info;
		warningTitleLabel.text = "LOADING FAILED";
		warningPanelTween.Play(true);
	}
	
	public void ShowWarning(string title, string info){
		
		audio.PlayOneShot(warningAudio);
		warningLabel.text = info;
		warningTitleLabel.text = title;
		warningPanelTween.Play(true);
	}
		
	/// <summary>
	/// Destroys the avatar LoadGame kept alive with DontDestroyOnLoad, then reloads the menu.
	/// </summary>
	public void ReloadMenu(){
		Destroy(players[playerIndex]);
		StartCoroutine(LoadLevelAsync("MainMenu"));
	}
	
	/// <summary>
	/// Emits the value rounded up: 2.1 gives 3 particles, and 0 gives none.
	/// </summary>
	public void MusicNode1(float emit){
		musicNode1.Emit(Mathf.CeilToInt(emit));
	}
	
	public void MusicNode2(float emit){
		musicNode2.Emit(Mathf.CeilToInt(emit));
	}
	
	public void MusicNode3(float emit){
		musicNode3.Emit(Mathf.CeilToInt(emit));
	}
}
