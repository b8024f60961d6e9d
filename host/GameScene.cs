// The "GameScene" scene as the editor would hold it: the round's "Game" object, its camera, the
// enemy prefabs and the stage, and the "Monitor".
using UnityEngine;

public static partial class Scenes
{
	static GameObject Enemy(string name)
	{
		GameObject enemy = Object(name, typeof(Animation));
		Child(enemy.transform, "Fire", typeof(ParticleSystem));
		return Prefab(enemy);
	}

	// The named fields of c get new children of parent, as Fill would make them.
	static void Under(Component c, GameObject parent, params string[] fields)
	{
		foreach (string name in fields)
		{
			System.Reflection.FieldInfo f = c.GetType().GetField(name);
			f.SetValue(c, Make(parent.transform, name, f.FieldType));
		}
	}

	static void GameScene()
	{
		MusicGameplay game = Object<MusicGameplay>("Game", typeof(TouchControl), typeof(SongPlayer), typeof(AudioSource));
		Object("Camera", typeof(Camera), typeof(Animation), typeof(CameraController));
		game.streakColors = new Color[6];
		game.streakColors2 = new Color[6];
		game.streakColors3 = new Color[6];
		game.streakTextures = new Texture2D[5];
		game.rightAudios = new AudioClip[4];
		game.leftAudios = new AudioClip[4];
		game.missAudios = new AudioClip[4];
		game.materialList = new Material[2];
		game.materialList2 = new Material[2];
		game.characterShader = Shader.Find("Character");
		game.enemyPrefab = Enemy("Enemy");
		game.bigEnemyPrefab = Enemy("BigEnemy");
		// The panels: the score, life and pause corners slide as one; the results panel holds its
		// labels; the friend panel its row.
		Under(game, Child(game, "scorePanel"), "scoreLabel");
		Under(game, Child(game, "lifePanel"), "lifeLabel");
		Under(game, Child(game, "pausePanel"), "pauseButton");
		game.friendObj = Child(game, "friendObj");
		Under(game, game.friendObj, "friendAvatar", "friendScoreLabel", "friendNameLabel");
		game.screenScale2 = Child(game, "screenScale2", typeof(TweenScale)).GetComponent<TweenScale>();
		Under(game, game.screenScale2.gameObject, "timeStatsLabel", "goodStatsLabel", "perfectStatsLabel", "missStatsLabel",
			"streakStatsLabel", "accuracyStatsLabel", "scoreStatsLabel", "gemStatsLabel", "gemIconObj", "touchToContinue", "touchToContinueColor");
		Fill(game);
		game.screenScale2.gameObject.SetActiveRecursively(false);
		for (int i = 1; i <= 3; i++) Child(game.countdownTransform, "Count" + i, typeof(TweenScale));
		for (int i = 0; i < 3; i++) Child(game, "Stage" + i, typeof(Renderer)).tag = "DisableInFocusMode";
		game.pauseButton.AddComponent<UIButtonTween>();
		game.pauseButton.AddComponent<TweenPosition>();
		game.grayscale.enabled = false;
		game.levelUpMarkerLabel.text = "Level Up";
		game.highScoreMarkerLabel.text = "New High Score";
		game.overallScoreMarkerLabel.text = "New Overall Score";
		game.levelUpMarkerLabel.gameObject.active = false;
		game.highScoreMarkerLabel.gameObject.active = false;
		game.overallScoreMarkerLabel.gameObject.active = false;

		Monitor monitor = Object<Monitor>("Monitor", typeof(Camera));
		monitor.camera.targetTexture = new RenderTexture(256, 256, 16);
		Fill(monitor);
	}
}
