// The "MainMenu" scene as the editor would hold it: the menu with its item tables, checkboxes and
// avatars, then the add-song, Game Center, pull-to-refresh and slide show objects.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// One row of an item table; Item("Ninja", 10, 1500, 20, 0.1f) sets name, level, price, life
	/// and score in that order.
	/// </summary>
	static PlayerProp Item(string name, int level, int price, int life, float score)
	{
		return new PlayerProp { name = name, level = level, price = price, life = life, score = score };
	}

	/// <summary>
	/// Builds a holder named group plus "s" under the menu, such as "Characters", with children
	/// "Character0" up to count minus one, each a checkbox with a status label that takes the
	/// holder as its radio-button root and knows its index and the menu.
	/// </summary>
	static List<UICheckbox> Toggles(Menu menu, string group, int count, Type script)
	{
		Transform root = Child(menu, group + "s").transform;
		var toggles = new List<UICheckbox>();
		for (int i = 0; i < count; i++)
		{
			GameObject go = Child(root, group + i, typeof(UICheckbox), script);
			Child(go.transform, "Label (Status)", typeof(UILabel));
			go.GetComponent<UICheckbox>().radioButtonRoot = root;
			// The scripts have no shared type here, so index and menu are set through dynamic; a
			// script without them throws RuntimeBinderException at run time.
			dynamic toggle = go.GetComponent(script);
			toggle.index = i;
			toggle.menu = menu;
			toggles.Add(go.GetComponent<UICheckbox>());
		}
		return toggles;
	}

	static void Tweens(params GameObject[] buttons)
	{
		foreach (GameObject go in buttons)
		{
			go.AddComponent<UIButtonTween>();
			go.AddComponent<TweenScale>();
		}
	}

	static void MainMenu()
	{
		Menu menu = Object<Menu>("Menu", typeof(AudioSource));
		// The three tables have 3, 3 and 4 rows, the counts given to Toggles below for characters,
		// costumes and weapons.
		menu.characterProps = new List<PlayerProp> { Item("Boxer", 1, 0, 0, 0f), Item("Ninja", 10, 1500, 20, 0.1f), Item("Samurai", 35, 3000, 40, 0.2f) };
		menu.costumeProps = new List<PlayerProp> { Item("Street", 1, 0, 0, 0f), Item("Gold", 5, 300, 10, 0.05f), Item("Shadow", 25, 2000, 20, 0.1f) };
		menu.weaponProps = new List<PlayerProp> { Item("Fists", 1, 0, 0, 0f), Item("Twin Sticks", 15, 1000, 10, 0.05f), Item("Twin Blades", 50, 2500, 20, 0.15f), Item("Fire Fists", 50, 4000, 30, 0.25f) };
		// Five costs, one per Powerup checkbox built below.
		menu.powerupCost = new[] { 300, 200, 150, 150, 250 };
		menu.characterCheckbox = Toggles(menu, "Character", 3, typeof(CheckboxCharacter));
		menu.costumeCheckbox = Toggles(menu, "Costume", 3, typeof(CheckboxCostume));
		menu.weaponCheckbox = Toggles(menu, "Weapon", 4, typeof(CheckboxWeapon));
		Transform powerups = Child(menu, "Powerups").transform;
		menu.powerupCheckboxs = new UICheckbox[5];
		for (int i = 0; i < 5; i++)
		{
			GameObject go = Child(powerups, "Powerup" + i, typeof(UICheckbox), typeof(CheckboxPowerup));
			CheckboxPowerup toggle = go.GetComponent<CheckboxPowerup>();
			toggle.index = i;
			toggle.menu = menu;
			menu.powerupCheckboxs[i] = go.GetComponent<UICheckbox>();
		}

		Transform avatars = Child(menu, "Players").transform;
		menu.players = new List<GameObject>();
		for (int i = 0; i < 36; i++)
		{
			GameObject player = Child(avatars, "Player" + i, typeof(Animation));
			player.tag = "Player";
			Child(player.transform, "Body", typeof(SkinnedMeshRenderer)).renderer.sharedMaterials = new[] { new Material(Shader.Find("Character")) };
			// Every fourth avatar, i % 4 == 3 (3, 7 and so on to 35), also gets a Fire particle
			// child.
			if (i % 4 == 3) Child(player.transform, "Fire", typeof(ParticleSystem));
			menu.players.Add(player);
		}

		menu.songListRoot = Child(menu, "songListRoot").transform;
		menu.defaultSongCheckbox1 = DefaultSongToggle(menu, 1);
		menu.defaultSongCheckbox2 = DefaultSongToggle(menu, 2);
		GameObject song = Object("Song", typeof(UICheckbox), typeof(CheckboxSong));
		Child(song.transform, "checkmark");
		Fill(song.GetComponent<CheckboxSong>());
		menu.songPrefab = Prefab(song);

		menu.playButton = Child(menu, "playButton");
		menu.storeButton = Child(menu, "storeButton");
		menu.playGame = Child(menu, "playGame");
		menu.tutorialButton = Child(menu, "tutorialButton");
		Tweens(menu.playButton, menu.storeButton, menu.playGame, menu.tutorialButton);
		menu.b = Child(menu, "b", typeof(VisMessageTrigger), typeof(VisMessageTrigger));
		menu.tips = new Transform[3];

		MusicMenu music = Object<MusicMenu>("MusicMenu", typeof(MusicRecorder), typeof(SongPlayer), typeof(AudioSource));
		// The menu records through the first AudioSource on the MusicMenu object.
		menu.recorder = music.audio;
		music.songInfoObjects = new GameObject[2];
		Fill(music);
		// Set after Fill(music), so the recorder shares whatever status label the MusicMenu holds
		// by then.
		music.GetComponent<MusicRecorder>().statusLabel = music.statusLabel;

		GameCenter gc = Object<GameCenter>("GameCenter");
		GameObject row = Object("FriendScore", typeof(FriendScore));
		FriendScore rowScript = row.GetComponent<FriendScore>();
		rowScript.colorTween = Child(row.transform, "colorTween", typeof(TweenColor)).GetComponent<TweenColor>();
		Fill(rowScript);
		gc.friendPrefab = Prefab(row);
		// The empty-score prefab is a bare object with only its Transform.
		gc.emptyPrefab = Prefab(new GameObject("EmptyScore"));
		// Signed out, the login panel shows; the leaderboard (its status label) and the scrolled grid
		// of rows start hidden.
		gc.loginObj = Child(gc, "loginObj");
		gc.leaderboardObj = Child(gc, "leaderboardObj");
		gc.scoreLoadingLabel = Child(gc.leaderboardObj.transform, "scoreLoadingLabel", typeof(UILabel)).GetComponent<UILabel>();
		gc.scoresObj = Child(gc, "scoresObj");
		gc.gridParent = Child(gc.scoresObj.transform, "gridParent").transform;
		gc.friendTransform = Child(gc.gridParent, "friendTransform", typeof(UIGrid)).transform;
		Child(gc.friendTransform, "Top").tag = "Respawn";
		Fill(gc);
		// newObj is set by nothing above, so it comes from Fill(gc); these hides must follow that
		// call, as the menu's do after Fill(menu).
		gc.newObj.active = false;
		gc.leaderboardObj.SetActiveRecursively(false);
		gc.scoresObj.SetActiveRecursively(false);

		RefreshZone zone = Object<RefreshZone>("RefreshZone", typeof(Collider));
		// The drag handle is a root object of its own, not a child of the zone.
		zone.go = Object("DragHandle", typeof(Collider));
		Fill(zone);

		SlideShow slides = Object<SlideShow>("SlideShow");
		Fill(slides);
		// The spring panel starts disabled, so the frame loop gives it no Update until something
		// enables it.
		slides.panelTransform.gameObject.AddComponent<SpringPanel>().enabled = false;

		Fill(menu);
		foreach (GameObject icon in menu.powerupIcons) icon.active = false;
		menu.tutorialPlayButton.active = false;
		// The cost label moves under powerupCostObj first, so the recursive hide on the next line
		// hides it too.
		menu.powerupCostLabel.transform.parent = menu.powerupCostObj.transform;
		menu.powerupCostObj.SetActiveRecursively(false);
		menu.lockObj.active = false;
		menu.unlimitedSongsText.active = false;
	}

	static UICheckbox DefaultSongToggle(Menu menu, int index)
	{
		GameObject go = Child(menu.songListRoot, "DefaultSong" + index, typeof(UICheckbox), typeof(DefaultSong));
		// Both default songs share songListRoot as radio-button root, with indexes 1 and 2.
		go.GetComponent<UICheckbox>().radioButtonRoot = menu.songListRoot;
		go.GetComponent<DefaultSong>().index = index;
		go.GetComponent<DefaultSong>().menu = menu;
		return go.GetComponent<UICheckbox>();
	}
}
