/*
 * Runs one rhythm-combat song. Enemies spawn for chart notes and slide along x toward the player,
 * and each is judged far, good, perfect or missed when the player presses the matching side's
 * button. Start reads purchased powerups and the selected song, PlayRoutine plays the intro and
 * countdown, and StartPlaying starts the audio and picks which note indices carry ghost, focus,
 * life and shield pickups. Each frame Update moves notes and resolves hits and misses into hitType
 * and hurtType, which LateUpdate turns into animations, indicators and score before clearing them.
 * When the song ends or life runs out, ComputeScore shows stats and counts the score up, and
 * TouchToContinue saves the results.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class MusicGameplay : MonoBehaviour
{
	/// <summary>
	/// Seconds of play summed from Time.deltaTime in Update and compared against songDuration, the
	/// background track length, to end the song; it stands still while Time.timeScale is 0.
	/// </summary>
	protected float songProgress;
	protected float songDuration;
	
	/// <summary>
	/// Note index of the long note currently held in a combo; set by TrailHitRoutine and read by
	/// LateUpdate and faceToPlayer while comboHit is above zero.
	/// </summary>
	private int comboHitObjectIndex = -1;
	/// <summary>
	/// Time.time before which note hits are ignored; a swing that hits nothing pushes it forward by
	/// beatsToPunish beats.
	/// </summary>
	private float nextHitAllowed = -0.1f;
	/// <summary>
	/// Length of the empty-swing penalty in beats, converted to seconds with the song's tempo in
	/// LateUpdate.
	/// </summary>
	private float beatsToPunish = 0.5f;
	/// <summary>
	/// Note indices that carry pickups; -1 means none, and StartPlaying assigns them from the note
	/// count. lifeIndex and shieldIndex move forward after each pickup or miss, so those pickups
	/// can reappear later in the song.
	/// </summary>
	private int ghostIndex = -1;
	private int focusIndex = -1;
	private int lifeIndex = -1;
	private int shieldIndex = -1;
	/// <summary>
	/// Base points per good and perfect hit, scaled once in Start by AllData.extraScore and per hit
	/// by scoreMultiplier.
	/// </summary>
	private int goodHitScoreAdd = 10;
	private int perfectHitScoreAdd = 30;
	/// <summary>
	/// 1 normally; StreakEffect raises it to 2, 3, 4, 5 and 10 at streaks of 20, 40, 60, 80 and
	/// 100, and a damaging miss sets it back to 1.
	/// </summary>
	private int scoreMultiplier = 1;
	/// <summary>
	/// Replaced by AllData.baseLife in Start and by 200 in StartPlaying when that powerup is on.
	/// </summary>
	private int maxLife = 100;
	/// <summary>
	/// Damage from a missed short note and a missed long note; the shield halves it with integer
	/// division, giving 5 and 15.
	/// </summary>
	private int lifeDamage = 10;
	private int lifeDamageBig = 30;
	
	public SongData[] Playlist;
	private bool songLoaded = false;
	
	/// <summary>
	/// Overwritten in Start from AllData.powerupPurchased, so values set in the inspector do not
	/// survive Start; enableSecondLife is cleared again once it is used.
	/// </summary>
	public bool enableGhost;
	public bool enableFocus;
	public bool enableSecondLife;
	public bool enableMaxLife200;
	public bool enableShield;
	
	public Transform lightBeam;
	
	public GameObject pauseButton;
	
	protected TouchControl touchControl;
	protected SongPlayer Player;
	
	/// <summary>
	/// NoteObjects and AnimationOfNotes are appended when a note spawns but indexed by note index,
	/// so they line up only when notes spawn in index order, that is when the chart's note times
	/// ascend.
	/// </summary>
	protected List<GameObject> NoteObjects;
	/// <summary>
	/// TrailHitRoutine also sets state 4 for a long note held in a combo; UpdateNotes only
	/// processes notes in state 0 or 1.
	/// </summary>
	protected List<int> StateOfNotes;  //0 = not in hit range, 1 = in hit range, 2 = successfully hit, 3 = missed and hidden
	
	protected List<Animation> AnimationOfNotes;
	/// <summary>
	/// Filled only when AllData.weaponIndex is 3, and only read under that same check.
	/// </summary>
	protected List<ParticleSystem> ParticleOfNotes;

	/// <summary>
	/// Playback speed of the near, far, perfect and miss swings.
	/// </summary>
	private float playerAnimationSpeed = 1.5f;
	
	/// <summary>
	/// Playback speed of the enemy run clip: 2 at 120 beats per minute, scaling linearly with
	/// tempo.
	/// </summary>
	protected float enemyRunSpeed;
	
	/// <summary>
	/// One flag per string index, cleared at the start of every playing frame, so one press hits at
	/// most one note on its string.
	/// </summary>
	protected bool[] HasHitNoteOnStringIndexThisFrame;

	private Animation playerAnimation;
	private Transform playerTransform;
	
	/// <summary>
	/// Requested through WillPlayAnimation; LateUpdate plays a single swing for 1 or the "double"
	/// swing for 2, then clears it each playing frame.
	/// </summary>
	private int willPlayAnimationThisFrame;
	/// <summary>
	/// hitType holds the zone of the latest hit this frame as returned by IsInHitZone (0 none, 1
	/// good, 2 perfect, 3 far); hurtType is 1 after a damaging miss. Both are written during Update
	/// and cleared in LateUpdate.
	/// </summary>
	private int hitType;
	private int hurtType;
	/// <summary>
	/// comboHit is 0 with no combo, 1 while TrailHitRoutine holds a long note, and 2 in its final
	/// window, where the next press plays the finisher; threeComboSequence picks combo1 to combo3
	/// in turn.
	/// </summary>
	private int comboHit = 0;
	private int threeComboSequence = 0;
	
	public Transform hitParticleTransform;
	public ParticleEmitter hitParticleRing;
	public ParticleEmitter hitParticleFlash;

	public GameObject bigEnemyPrefab;
	public GameObject enemyPrefab;
	private BreedPool enemyPool;
	private BreedPool bigEnemyPool;
	
	private Renderer[] rendererList;
	public Material[] materialList;
	public Material[] materialList2;
	public Material material3;
	public Material flagMaterial;
	public Shader defaultShader;
	public Shader defaultShader2;
	public Shader defaultShader3;
	public Shader replaceShader;
	public Material reflectMaterial;
	public Texture2D defaultTexture;
	public Texture2D replaceTexture;
	private bool focusMode;
	public Shader characterShader;
	public Shader ghostShader;
	private SkinnedMeshRenderer characterRenderer;
	private bool ghostMode;
	public Animation hitIndicatorAnimation;
	public Renderer hitIndicatorRenderer;
	public Texture2D perfectTexture;
	public ParticleSystem perfectParticle;
	public ParticleSystem perfectParticleFire;
	public Texture2D goodTexture;
	public ParticleSystem goodParticle;
	public ParticleSystem goodParticleFire;
	public Texture2D missTexture;	
	public ParticleSystem comboParticle;
	
	public Transform focusLightTransform;
	public Transform focusLightExpTransform;
	public ParticleSystem focusLightExp;
	public Transform ghostLightTransform;
	public Transform ghostLightExpTransform;
	public ParticleSystem ghostLightExp;
	public Transform lifeParticleTransform;
	public Transform lifeParticleExpTransform;
	public ParticleSystem lifeParticleExp;
	public Transform shieldTransform;
	public Transform shieldRotTransform;
	public UITweener shieldTween;
	private bool shieldOn = false;
	
	public Texture2D[] streakTextures;
	public Color[] streakColors;
	public Color[] streakColors2;
	public Color[] streakColors3;
	public UILabel streakLabel;
	public UILabel streakLabel2;
	public Animation streakLabelAnimation;
	/// <summary>
	/// streakCount returns to 0 on a damaging miss; maxStreak keeps the highest value for the stats
	/// screen.
	/// </summary>
	private int streakCount;
	private int maxStreak;
	
	public Transform smallLightsTransform;
	public Transform rhythm;
	public Transform stageColor;
	public Transform sketch;
	public ParticleSystem fireworks;	
	public ParticleSystem groundGlow;
		
	public UILabel scoreLabel;
	private int scoreCount;
	/// <summary>
	/// Value shown on scoreLabel; it counts up toward scoreCount at a pace set by scoreSpeed.
	/// </summary>
	private int displayScore;
	private float scoreSpeed;

	private int lifeCount;
	/// <summary>
	/// Life shown on lifeLabel; it moves one point per frame toward lifeCount.
	/// </summary>
	private int displayLife;
	public UILabel lifeLabel;
	public TweenColor lifeLabelTween;
	public TweenColor lifeSpriteTween;
	
	public UILabel titleLabel;
	public UILabel timeLabel;
	public UILabel missLabel;
	private int missCount;
	public UILabel goodLabel;
	private int goodCount;
	public UILabel perfectLabel;
	private int perfectCount;
	public UISlider timeSlider;
	
	public TweenScale screenScale1;
	public TweenScale screenScale2;
	
	public UILabel powerupLabel;
	public TweenColor powerupTweenColor;
	public TweenPosition powerupTweenPosition;
	public TweenScale powerupTweenScale;
	public Color powerupColor1;
	public Color powerupColor2;
	
	public Transform countdownTransform;
	
	private AudioSource audioSource;
	public AudioClip countdownClip1;
	public AudioClip countdownClip2;
	public AudioClip ghostAudio;
	public AudioClip focusAudio;
	public AudioClip multiplierAudio;
	public AudioClip lifeAudio;
	public AudioClip shieldAudio;
	public AudioClip windAudio;
	public AudioClip dieAudio;
	public AudioClip levelUpAudio;
	public AudioClip highScoreAudio;
	
	public CameraController cameraController;
	
	public GameObject qualityObj;
	public VisBaseTrigger v1;
	public VisBaseTrigger v2;
	
	public UILabel timeStatsLabel;
	public UILabel goodStatsLabel;
	public UILabel perfectStatsLabel;
	public UILabel missStatsLabel;
	public UILabel streakStatsLabel;
	public UILabel accuracyStatsLabel;
	public UILabel scoreStatsLabel;
	public UILabel gemStatsLabel;
	public GameObject gemIconObj;
	/// <summary>
	/// Count-up value for the results screen; it advances only while displayScore2Begin is true.
	/// </summary>
	private int displayScore2;
	private bool displayScore2Begin = false;
	public AudioClip scoreAudio;
	public AudioClip gemAudio;
	
	public TweenPosition scoreTween;
	public TweenPosition overlayTween;
	public CC_Grayscale grayscale;
	
	private bool playerDead = false;
	/// <summary>
	/// Set only when the song plays to its end, not on death; it gates the completion and
	/// first-clear gem bonuses and the level up.
	/// </summary>
	private bool challenged = false;
	/// <summary>
	/// The three markers are set in TouchToContinue and choose which labels ShowLevelUpMenu
	/// reveals.
	/// </summary>
	private bool levelUpMarker = false;	
	public UILabel levelUpMarkerLabel;	
	private bool highScoreMarker = false;	
	public UILabel highScoreMarkerLabel;
	private bool overallScoreMarker = false;	
	public UILabel overallScoreMarkerLabel;	
	
	public Color ghostModeColor;
	/// <summary>
	/// The idle or double_combo state, kept so StartPlaying can match its speed to the tempo.
	/// </summary>
	private AnimationState idle;
	
	public AudioClip[] rightAudios;
	public AudioClip[] leftAudios;
	public AudioClip[] missAudios;
	
	public UITweener touchToContinue;
	public UITweener touchToContinueColor;
	public UITweener touchToContinue2;
	public UITweener touchToContinueColor2;
	
	public UITexture friendAvatar;
	public UILabel friendScoreLabel;
	public UILabel friendNameLabel;
	public GameObject friendObj;
	
	/// <summary>
	/// Metadata, best score and cleared flag of the song being played; TouchToContinue updates it.
	/// </summary>
	private SongDataInfo songInfo;
	private int gemToAdd;	
	/// <summary>
	/// 1 or 2 for a built-in song loaded from Resources, any other value for a song from
	/// AllData.songBundle; it decides where the best score and cleared flag are stored.
	/// </summary>
	private int defaultSong;	
	
	/// <summary>
	/// Caches the Player-tagged object's animation, transform and skinned renderer, plus the
	/// renderers tagged DisableInFocusMode that focus mode hides. Time.timeScale is forced back to
	/// 1 because PauseGame and DeadEffect change it.
	/// </summary>
	void Awake()
	{
		if(Application.isEditor)
		{
			QualitySettings.antiAliasing = 8;
		}		
		
		Time.timeScale = 1f;	
	
		GameObject player = GameObject.FindWithTag("Player");		
		characterRenderer = player.GetComponentInChildren<SkinnedMeshRenderer>();
		playerAnimation = player.animation;
		playerTransform = player.transform;
		
		GameObject[] disableFocusObj = GameObject.FindGameObjectsWithTag("DisableInFocusMode");
		rendererList = new Renderer[disableFocusObj.Length];
		
		for(int i=0; i<disableFocusObj.Length; i++)
		{
			rendererList[i] = disableFocusObj[i].renderer;
		}
	}
	
	void Start ()
	{	
		// The key array is set before any EncryptedPlayerPrefs call in this scene, since Start
		// reads and writes gems and song scores below.
		EncryptedPlayerPrefs.keys = new string[5];
		EncryptedPlayerPrefs.keys[0] = "PLACEHOLDER_KEY_0";
		EncryptedPlayerPrefs.keys[1] = "PLACEHOLDER_KEY_1";
		EncryptedPlayerPrefs.keys[2] = "PLACEHOLDER_KEY_2";
		EncryptedPlayerPrefs.keys[3] = "PLACEHOLDER_KEY_3";
		EncryptedPlayerPrefs.keys[4] = "PLACEHOLDER_KEY_4";		
		
		playerAnimation.Stop();
		
		playerTransform.position = Vector3.zero;
		playerTransform.eulerAngles = new Vector3(0,270, 0);
		playerTransform.localScale = Vector3.one;
		
		// The friend panel appears only when a positive friend score exists; otherwise the whole
		// object is deactivated.
		if(AllData.friendScore > 0)
		{
			friendScoreLabel.text = AllData.friendScore.ToString();
			friendNameLabel.text = AllData.friendName;
			if(AllData.friendAvatar)
			{				
				friendAvatar.mainTexture = AllData.friendAvatar;
			}
		}
		else
		{
			friendObj.SetActiveRecursively(false);
		}
		
		
		// Weapons 1 and 2 use "double_combo" as their idle loop; idle keeps that state for the
		// tempo match in StartPlaying.
		if(AllData.weaponIndex == 1 || AllData.weaponIndex == 2)
		{
			playerAnimationSpeed = 1.5f;
			playerAnimation.Play("double_combo");
			idle = playerAnimation["double_combo"];
		}
		else
		{
			playerAnimationSpeed = 1.5f;
			playerAnimation.Play("idle");
			idle = playerAnimation["idle"];
		}	

		// Floored once here: with extraScore 0.25, good becomes floor(12.5) = 12 and perfect
		// becomes floor(37.5) = 37.
		goodHitScoreAdd = Mathf.FloorToInt(goodHitScoreAdd * (1f+AllData.extraScore));
		perfectHitScoreAdd = Mathf.FloorToInt(perfectHitScoreAdd * (1f+AllData.extraScore));
		
		maxLife = AllData.baseLife;	
		
		// The powerup price is taken from stored gems and then reset to 0, so a later Start does
		// not charge it again.
		if(AllData.powerupCost > 0)
		{
			EncryptedPlayerPrefs.SetInt("Gems", (EncryptedPlayerPrefs.GetInt("Gems", 0) - AllData.powerupCost));
			AllData.powerupCost = 0;
		}
		
		// The purchase flags are copied into the enable fields and then all cleared, so each
		// purchased powerup lasts for one play.
		enableGhost = AllData.powerupPurchased[3];
		enableFocus = AllData.powerupPurchased[2];
		enableSecondLife = AllData.powerupPurchased[4];		
		enableMaxLife200 = AllData.powerupPurchased[0];
		enableShield = AllData.powerupPurchased[1];
		
		for(int i=0; i<AllData.powerupPurchased.Length;i++)
		{
			AllData.powerupPurchased[i] = false;
		}
		
		audioSource = audio;
		touchControl = GetComponent<TouchControl>();
		Player = GetComponent<SongPlayer>();		
		NoteObjects = new List<GameObject>();		
		StateOfNotes = new List<int>();		
		AnimationOfNotes = new List<Animation>();		
		ParticleOfNotes = new List<ParticleSystem>();		
		HasHitNoteOnStringIndexThisFrame = new bool[5];
		
		playerAnimation["idle"].speed = 0.3f;
		playerAnimation["double_combo"].speed = 0.3f;
		
		// Hit and combo clips on layer 2 play over the hurt clip on layer 1, and the die clips on
		// layer 3 override both, because higher Unity animation layers take priority.
		playerAnimation["near"].layer = 2;
		playerAnimation["far"].layer = 2;
		playerAnimation["perfect"].layer = 2;
		playerAnimation["miss"].layer = 2;
		playerAnimation["double"].layer = 2;
		
		playerAnimation["combo1"].layer = 2;
		playerAnimation["combo2"].layer = 2;
		playerAnimation["combo3"].layer = 2;
		playerAnimation["combo4"].layer = 2;
		
		playerAnimation["hurt"].layer = 1;
		playerAnimation["die1"].layer = 3;
		playerAnimation["die2"].layer = 3;
		
		defaultSong = PlayerPrefs.GetInt("DefaultSongSelected");
		
		// Built-in songs bring their chart from Resources and start the intro at once; their best
		// score and cleared flag live in EncryptedPlayerPrefs under a key pair per song.
		if (defaultSong == 1 || defaultSong == 2) 
		{
			SongData song;
			int songCheck = 0;
			int score = 0;
			
			if (defaultSong == 1) 
			{
				song = Resources.Load("Again1") as SongData;
				song.BackgroundTrack = Resources.Load("Again") as AudioClip;
				score = EncryptedPlayerPrefs.GetInt("Song1", 0);
				songCheck = EncryptedPlayerPrefs.GetInt("Song1Check", 0);
			} 
			else
			{
				song = Resources.Load("Art1") as SongData;
				song.BackgroundTrack = Resources.Load("Art") as AudioClip;
				score = EncryptedPlayerPrefs.GetInt("Song2", 0);
				songCheck = EncryptedPlayerPrefs.GetInt("Song2Check", 0);
			}
			
			bool songChallenged = false;
			
			// A positive stored check means the song was already cleared, which later withholds
			// the first-clear gems and the level up.
			if(songCheck > 0)
			{
				songChallenged = true; 
			}
			
			songInfo = new SongDataInfo();
			songInfo.Name = song.Name;
			songInfo.Band = song.Band;
			songInfo.BeatsPerMinute = song.BeatsPerMinute;
			songInfo.Duration = song.Duration;
			songInfo.AudioStartBeatOffset = song.AudioStartBeatOffset;
			songInfo.BestScore = score;
			songInfo.Challenged = songChallenged;
			
			Playlist = new SongData[1];
			Playlist[0] = song;
			
			StartCoroutine(PlayRoutine());	
		}
		else
		{
			// Bundle songs take chart and metadata from songInfo, while their audio is streamed
			// from disk before play starts.
			songInfo = AllData.songBundle.Songs[PlayerPrefs.GetInt("SongSelected")];
			Debug.Log("Start loading song from stream");
			LoadSongData ();
		}

		enemyPool = Breed.Instance().Create("Enemy", enemyPrefab);
		bigEnemyPool = Breed.Instance().Create("BigEnemy", bigEnemyPrefab);
		
		// 30 regular and 6 big enemies are created ahead of time, so spawning during play reuses
		// pooled objects.
		enemyPool.Preload(30);
		bigEnemyPool.Preload(6);
		
		DisableFocusMode();
		DisableGhostMode();
		
		material3.SetFloat("_Intensity", 0.4f);
		reflectMaterial.SetFloat("_Intensity", 0.4f);
		
		streakLabel.color = streakColors[5];
		streakLabel.text = string.Empty;
		streakLabel2.text = string.Empty;
		
		Renderer[] chrRenderer = playerTransform.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in chrRenderer)
		{
			foreach(Material m in r.materials)
			{
				if(m.shader == characterShader)
				{
					m.SetFloat("_Intensity", 0.4f);
				}
			}
		}
	}
	
	/// <summary>
	/// Restores the default shaders and the focus-hidden renderers, then reapplies the stage
	/// texture and colors for the current streak tier, matching what StreakEffect shows. For
	/// example, a streak of 45 selects index 1, the 40 tier; index 5 holds the look for a streak
	/// below 20.
	/// </summary>
	protected void DisableFocusMode()
	{
		foreach(Material m in materialList)
		{
			m.shader = defaultShader;
		}
		
		foreach(Material m in materialList2)
		{
			m.shader = defaultShader2;
		}
		
		material3.shader = defaultShader3;
		
		foreach(Renderer r in rendererList)
		{
			r.enabled = true;
		}
		
		if(streakCount < 20)
		{
			reflectMaterial.SetTexture("_MainTex", defaultTexture);
			material3.color = streakColors2[5];
			flagMaterial.SetColor("_TintColor", streakColors3[5]);
		}
		else if(streakCount < 40)
		{
			reflectMaterial.SetTexture("_MainTex", streakTextures[0]);
			material3.color = streakColors2[0];
			flagMaterial.SetColor("_TintColor", streakColors3[0]);
		}
		else if(streakCount < 60)
		{
			reflectMaterial.SetTexture("_MainTex", streakTextures[1]);
			material3.color = streakColors2[1];
			flagMaterial.SetColor("_TintColor", streakColors3[1]);
		}
		else if(streakCount < 80)
		{
			reflectMaterial.SetTexture("_MainTex", streakTextures[2]);
			material3.color = streakColors2[2];
			flagMaterial.SetColor("_TintColor", streakColors3[2]);
		}
		else if(streakCount < 100)
		{
			reflectMaterial.SetTexture("_MainTex", streakTextures[3]);
			material3.color = streakColors2[3];
			flagMaterial.SetColor("_TintColor", streakColors3[3]);
		}
		else
		{
			reflectMaterial.SetTexture("_MainTex", streakTextures[4]);
			material3.color = streakColors2[4];
			flagMaterial.SetColor("_TintColor", streakColors3[4]);
		}
		
		focusMode = false;
	}
	
	/// <summary>
	/// Swaps the stage materials to replaceShader, hides the tagged renderers and shows
	/// replaceTexture for 30 seconds, then calls DisableFocusMode. While focusMode is set, good and
	/// far hits count as perfect in ShowHitIndicator, and LateUpdate plays the perfect swing for
	/// any hit.
	/// </summary>
	protected IEnumerator EnableFocusMode()
	{		
		powerupLabel.text = "ACCURATE MODE";			
		powerupTweenColor.from = powerupColor2;
		powerupTweenColor.to = Color.clear;
		powerupTweenColor.Reset();
		powerupTweenColor.Play(true);
		powerupTweenPosition.Reset();
		powerupTweenPosition.Play(true);
		powerupTweenScale.Reset();
		powerupTweenScale.Play(true);
		
		foreach(Material m in materialList)
		{
			m.shader = replaceShader;
		}
		
		foreach(Material m in materialList2)
		{
			m.shader = replaceShader;
		}
		
		material3.shader = replaceShader;
		
		foreach(Renderer r in rendererList)
		{
			r.enabled = false;
		}
		
		StopCoroutine("StreakEffect");
		
		reflectMaterial.SetTexture("_MainTex", replaceTexture);
		focusMode = true;
		
		yield return new WaitForSeconds(30f);
		DisableFocusMode();
	}
	
	/// <summary>
	/// Stops the blinking tween and returns ghost-shader materials on the character to
	/// characterShader; ends the damage immunity that ghostMode gives in UpdateNotes.
	/// </summary>
	protected void DisableGhostMode()
	{
		iTween.Stop(characterRenderer.gameObject);
		
		foreach(Material m in characterRenderer.materials)
		{
			if(m.shader == ghostShader)
			{
				m.shader = characterShader;
			}
		}			
		
		ghostMode = false;
	}
	
	/// <summary>
	/// Started by name, so it and SecondLife can cancel each other with StopCoroutine and the name.
	/// It gives 15 seconds of immunity, then 5 seconds of alpha blinking as a warning, then ends:
	/// 20 seconds in all.
	/// </summary>
	protected IEnumerator EnableGhostMode()
	{		
		iTween.Stop(characterRenderer.gameObject);	
		StopCoroutine("SecondLife");
		
		powerupLabel.text = "INVISIBLE MODE";			
		powerupTweenColor.from = powerupColor1;
		powerupTweenColor.to = Color.clear;
		powerupTweenColor.Reset();
		powerupTweenColor.Play(true);
		powerupTweenPosition.Reset();
		powerupTweenPosition.Play(true);
		powerupTweenScale.Reset();
		powerupTweenScale.Play(true);
		
		foreach(Material m in characterRenderer.materials)
		{
			if(m.shader == characterShader)
			{
				m.shader = ghostShader;
				m.color = ghostModeColor;
			}
		}
		
		ghostMode = true;
		
		yield return new WaitForSeconds(15f);
		
		iTween.ColorTo(characterRenderer.gameObject, iTween.Hash("a", 0, "time", 0.2f, "looptype", iTween.LoopType.loop));
		
		yield return new WaitForSeconds(5f);
		
		DisableGhostMode();
	}
	
	/// <summary>
	/// Runs when lethal damage uses up the second-life powerup: it cancels a running ghost
	/// coroutine and gives 5 seconds of blinking immunity through ghostMode.
	/// </summary>
	protected IEnumerator SecondLife()
	{
		iTween.Stop(characterRenderer.gameObject);	
		
		StopCoroutine("EnableGhostMode");
		
		powerupLabel.text = "SECOND LIFE";			
		powerupTweenColor.from = Color.red;
		powerupTweenColor.to = Color.clear;
		powerupTweenColor.Reset();
		powerupTweenColor.Play(true);
		powerupTweenPosition.Reset();
		powerupTweenPosition.Play(true);
		powerupTweenScale.Reset();
		powerupTweenScale.Play(true);
		
		foreach(Material m in characterRenderer.materials)
		{
			if(m.shader == characterShader)
			{
				m.shader = ghostShader;
				m.color = ghostModeColor;
			}
		}
		
		ghostMode = true;
		
		iTween.ColorTo(characterRenderer.gameObject, iTween.Hash("a", 0, "time", 0.2f, "looptype", iTween.LoopType.loop));
		yield return new WaitForSeconds(5f);
		DisableGhostMode();		
	}
	
	/// <summary>
	/// Halves miss damage for 20 seconds through shieldOn, then calls DisableShield.
	/// </summary>
	protected IEnumerator EnableShield()
	{
	
		powerupLabel.text = "-50% DAMAGE";
		powerupTweenColor.from = Color.yellow;
		powerupTweenColor.to = Color.clear;
		powerupTweenColor.Reset();
		powerupTweenColor.Play(true);
		powerupTweenPosition.Reset();
		powerupTweenPosition.Play(true);
		powerupTweenScale.Reset();
		powerupTweenScale.Play(true);
		shieldOn = true;
		yield return new WaitForSeconds(20f);
		DisableShield();
	}
	
	/// <summary>
	/// Parks the rotating shield visual below the stage at y -10, where consumed pickups also go,
	/// and ends the damage reduction.
	/// </summary>
	private void DisableShield()
	{
		shieldRotTransform.position = new Vector3(0, -10, 0);
		shieldOn = false;
	}
	
	/// <summary>
	/// Builds a runtime SongData from songInfo, copying each note, and hands it to
	/// StreamSongAndPlay; the duration is not copied, because StartPlaying takes it from the audio
	/// clip length.
	/// </summary>
	private void LoadSongData()
	{		
		SongData data = ScriptableObject.CreateInstance<SongData>();
		data.Name = songInfo.Name;
		data.Band = songInfo.Band;
		data.BeatsPerMinute = songInfo.BeatsPerMinute;
		data.AudioStartBeatOffset = songInfo.AudioStartBeatOffset;

		for(int i=0; i<songInfo.Notes.Length;i++)
		{
			data.Notes.Add(songInfo.Notes[i]);
		}
		StartCoroutine(StreamSongAndPlay("audio", data));
	}
	
	/// <summary>
	/// Loads fileName from persistentDataPath through a file URL as a WAV clip, then starts
	/// PlayRoutine; if the file does not exist, nothing further happens and the song never starts.
	/// </summary>
	protected IEnumerator StreamSongAndPlay(string fileName, SongData song)
	{
		fileName = Application.persistentDataPath + "/" + fileName;
		
		if(File.Exists(fileName))
		{
			WWW www = new WWW("file://"+fileName);
			www.threadPriority = ThreadPriority.Low;
			yield return www;
			  
			if(www.isDone)
			{
				song.BackgroundTrack = www.GetAudioClip(true, true, AudioType.WAV);
				
				Playlist = new SongData[1];
				Playlist[0] = song;
				StartCoroutine(PlayRoutine());
			}
		}
	}
	
	/// <summary>
	/// Intro sequence: camera cutscene, wind sound after 3 seconds, countdown 6 seconds later, and
	/// play 4 seconds after that, about 13 seconds in all. The countdown's three one-second ticks
	/// and final clip fit inside the last wait.
	/// </summary>
	protected IEnumerator PlayRoutine()
	{
		cameraController.StartCoroutine("StartCutscene");
		yield return new WaitForSeconds(3f);
		audioSource.PlayOneShot(windAudio, 0.3f);
		yield return new WaitForSeconds(6f);
		StartCoroutine(DisplayCountdown());
		yield return new WaitForSeconds(4f);
		StartPlaying(0);
		titleLabel.text = Playlist[0].Name;					
		screenScale1.Play(true);
	}
	
	private IEnumerator DisplayCountdown()
	{		
		countdownTransform.localPosition = Vector3.zero;
		UITweener[] countTweens = countdownTransform.GetComponentsInChildren<UITweener>();
		
		foreach(UITweener t in countTweens)
		{
			t.Play(true);
		}
		
		for(int i=0;i<=2;i++)
		{
			audioSource.PlayOneShot(countdownClip1);
			yield return new WaitForSeconds(1f);
		}		
		audioSource.PlayOneShot(countdownClip2);		
	}	
	
	/// <summary>
	/// Parks the countdown 1000 units up, out of view; DisplayCountdown brings it back to the
	/// origin.
	/// </summary>
	public void StopCountdown()
	{
		countdownTransform.localPosition = new Vector3(0, 1000, 0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Unity runs Update before LateUpdate, so the hitType and hurtType this pass leaves are
		// consumed later in the same frame.
		if (Player.IsPlaying())
		{			
			ResetHasHitNoteOnStringIndexArray();
			UpdateNotes();
			
			songProgress += Time.deltaTime;
			
			// Reaching the track length counts as a completed song, and challenged makes the gem
			// bonuses and level up apply.
			if (songProgress >= songDuration)
			{
				Player.Stop();
				challenged = true;
				OnSongFinished();
			}
						
			string ts = Tools.FormatTime(songProgress) + "/" + Tools.FormatTime(songDuration);
			if (timeLabel.text != ts)
			{
				timeLabel.text = ts;
			}
			
			// Rounds progress down to 5 percent steps so the slider changes rarely; for example,
			// 43.7 percent gives floor(8.74) × 5 = 40, stored as 0.40.
			float stf = Mathf.Floor((songProgress / songDuration)*100f / 5f)*5f / 100f;
			
			if(timeSlider.sliderValue != stf)
			{
				timeSlider.sliderValue = stf;
			}
		}
	}
	
	void LateUpdate()
	{
		if (Player.IsPlaying())
		{
			// A single press. During a held combo it plays combo1 to combo3 in turn with matching
			// pain clips on the enemy, and in the final window it plays the finisher. Otherwise it
			// picks far, perfect or near by hitType; hitType 0 means the press hit nothing and the
			// swing is penalised.
			if(willPlayAnimationThisFrame == 1)
			{
				if(comboHit == 1 && faceToPlayer())
				{
					// Cycles 1, 2, 3, 1: at 3 the value wraps to 0 before the increment.
					if(threeComboSequence > 2)
					{
						threeComboSequence = 0;
					}						
					threeComboSequence++;
					playerAnimation.CrossFadeQueued("combo"+threeComboSequence, 0f, QueueMode.PlayNow).speed = 1.5f;
					audioSource.PlayOneShot(leftAudios[AllData.weaponIndex], 3f);
					AnimationOfNotes[comboHitObjectIndex].PlayQueued("pain"+threeComboSequence, QueueMode.PlayNow).speed = 1f;
				}
				else if(comboHit == 2 && faceToPlayer())
				{
					comboHit = 0;
					threeComboSequence=0;
					playerAnimation.CrossFadeQueued("combo4",0.1f , QueueMode.PlayNow).speed = 1.5f;
					audioSource.PlayOneShot(rightAudios[AllData.weaponIndex], 3f);
					
					EnemyAnimationCombo(comboHitObjectIndex);
					ShowHitIndicator(true);
				}
				else if(hitType==3)
				{					
					playerAnimation.PlayQueued("far", QueueMode.PlayNow).speed = playerAnimationSpeed;
					ShowHitIndicator(false);
				}
				else if(hitType==2 || focusMode)
				{
					playerAnimation.PlayQueued("perfect", QueueMode.PlayNow).speed = playerAnimationSpeed;
					ShowHitIndicator(false);
				}
				else if(hitType==1)
				{
					playerAnimation.PlayQueued("near", QueueMode.PlayNow).speed = playerAnimationSpeed;
					ShowHitIndicator(false);
				}
				else if(hitType==0)
				{
					// Empty-swing penalty: UpdateNotes ignores hits until half a beat has passed.
					nextHitAllowed = Time.time + MyMath.BeatsToSeconds(beatsToPunish, Player.Song.BeatsPerMinute);
					playerAnimation.PlayQueued("miss", QueueMode.PlayNow).speed = playerAnimationSpeed;
					audioSource.PlayOneShot(missAudios[AllData.weaponIndex], 3f);
				}
			}
			else if(willPlayAnimationThisFrame == 2)
			{
				if(comboHit == 1 && faceToPlayer())
				{
					if(threeComboSequence > 2)
					{
						threeComboSequence = 0;
					}						
					threeComboSequence++;
					playerAnimation.CrossFadeQueued("combo"+threeComboSequence, 0f, QueueMode.PlayNow).speed = 1.5f;
					audioSource.PlayOneShot(leftAudios[AllData.weaponIndex], 3f);
					AnimationOfNotes[comboHitObjectIndex].PlayQueued("pain"+threeComboSequence, QueueMode.PlayNow).speed = 1f;
				}
				else if(comboHit == 2 && faceToPlayer())
				{
					comboHit = 0;
					threeComboSequence=0;
					playerAnimation.CrossFadeQueued("combo4",0.1f , QueueMode.PlayNow).speed = 1.5f;
					audioSource.PlayOneShot(rightAudios[AllData.weaponIndex], 3f);
					
					EnemyAnimationCombo(comboHitObjectIndex);
					ShowHitIndicator(true);
				}
				else
				{
					playerAnimation.PlayQueued("double", QueueMode.PlayNow).speed = 1.5f;
					if(hitType>0)
					{
						ShowHitIndicator(false);
					}
				}
			}
			
			// Each press during a held combo adds to the streak; the finisher has already set
			// comboHit to 0, so it adds none.
			if(comboHit > 0 && willPlayAnimationThisFrame > 0)
			{
				AddStreak();
			}
			
			// Cleared every playing frame so each result is used once.
			willPlayAnimationThisFrame = 0;
			hitType = 0;
			hurtType = 0;
		}
		
		UpdateScoreDisplay();
		UpdateLifeDisplay();
		
		if(displayScore2Begin)
		{
			UpdateScoreDisplay2();
		}
	}
	
	/// <summary>
	/// Shows the judgement texture and tint and updates the counters. Combo finishers and perfect
	/// hits count as perfect, and good and far hits count as good, or as perfect in focus mode. A
	/// damaging miss also counts a miss. Nothing happens once life is 0 or below.
	/// </summary>
	protected void ShowHitIndicator(bool isCombo)
	{
		if(lifeCount <= 0)
			return;			
			
		Color newColor;
		
		if(isCombo)
		{
			newColor = Color.green;
			hitIndicatorRenderer.material.mainTexture = perfectTexture;
			PerfectHitCount();
			hitIndicatorAnimation.PlayQueued("beat", QueueMode.PlayNow).speed = 2; 
			hitIndicatorRenderer.material.SetColor("_TintColor", newColor);
		}
		else if(hitType==2)
		{
			newColor = Color.green;
			hitIndicatorRenderer.material.mainTexture = perfectTexture;
			PerfectHitCount();
			hitIndicatorAnimation.PlayQueued("beat", QueueMode.PlayNow).speed = 2;
			hitIndicatorRenderer.material.SetColor("_TintColor", newColor);
		}
		else if(hitType==1 || hitType==3)
		{
			if(!focusMode)
			{
				newColor = Color.yellow;
				hitIndicatorRenderer.material.mainTexture = goodTexture;
				GoodHitCount();
				hitIndicatorAnimation.PlayQueued("beat", QueueMode.PlayNow).speed = 2;
				hitIndicatorRenderer.material.SetColor("_TintColor", newColor);
			}
			else
			{
				newColor = Color.green;
				hitIndicatorRenderer.material.mainTexture = perfectTexture;
				PerfectHitCount();
				hitIndicatorAnimation.PlayQueued("beat", QueueMode.PlayNow).speed = 2;
				hitIndicatorRenderer.material.SetColor("_TintColor", newColor);
			}
		}
		
		if(hurtType ==1)
		{
			newColor = Color.red;
			hitIndicatorRenderer.material.mainTexture = missTexture;
			MissHitCount();
			hitIndicatorAnimation.PlayQueued("beat", QueueMode.PlayNow).speed = 2;
			hitIndicatorRenderer.material.SetColor("_TintColor", newColor);
		}
	}
	
	/// <summary>
	/// Restarts the label animation from the current total, then adds the hit's points; scoreSpeed
	/// keeps the increment to pace the count-up. With 30 points and multiplier 3, 90 are added and
	/// the label climbs 9 per frame.
	/// </summary>
	private void PerfectHitCount()
	{
		displayScore = scoreCount;
		int scoreAdd = scoreMultiplier * perfectHitScoreAdd;
		
		scoreCount += scoreAdd;
		scoreSpeed = scoreAdd;
		perfectCount++;
		perfectLabel.text = string.Format("{0:D3}", perfectCount);
	}
	
	private void GoodHitCount()
	{
		displayScore = scoreCount;
		int scoreAdd = scoreMultiplier * goodHitScoreAdd;
		
		scoreCount += scoreAdd;
		scoreSpeed = scoreAdd;
		goodCount++;
		goodLabel.text = string.Format("{0:D3}", goodCount);
	}
	
	private void MissHitCount()
	{
		missCount++;
		missLabel.text = string.Format("{0:D3}", missCount);
	}
	
	/// <summary>
	/// Each frame raises the shown score by a tenth of the last increment, rounded up and clamped
	/// to the total, so a hit takes about ten frames to appear in full.
	/// </summary>
	private void UpdateScoreDisplay() {
		
		if(displayScore < scoreCount)
		{
			displayScore = Mathf.Clamp(displayScore + Mathf.CeilToInt(scoreSpeed / 10f), 0, scoreCount);
			
			string ds = string.Format("{0:N0}", displayScore);
			
			if(scoreLabel.text != ds)
			{
				scoreLabel.text = ds;
			}
		}
	}
	
	/// <summary>
	/// ComputeScore sets scoreSpeed to the total, so this counts from 0 to the total in about one
	/// second; on arrival it opens the end menu once. With a total of 0 the menu opens on the first
	/// frame.
	/// </summary>
	private void UpdateScoreDisplay2() {
		
		if(displayScore2 <= scoreCount)
		{
			displayScore2 += Mathf.CeilToInt(scoreSpeed * Time.deltaTime);
			
			if(displayScore2 >= scoreCount)
			{
				StartCoroutine(ShowEndGameMenu());
				displayScore2Begin = false;
				displayScore2 = scoreCount;
			}
			
			string ds = string.Format("{0:N0}", displayScore2);
			
			if(scoreStatsLabel.text != ds)
			{
				scoreStatsLabel.text = ds;
				audioSource.PlayOneShot(scoreAudio);
			}
		}
	}
	
	/// <summary>
	/// Shows the gem total after half a second and the touch prompt half a second later; gemToAdd
	/// is kept so TouchToContinue can credit it.
	/// </summary>
	private IEnumerator ShowEndGameMenu()
	{
		yield return new WaitForSeconds(0.5f);
		audioSource.PlayOneShot(gemAudio);
		gemIconObj.active = true;
		gemToAdd = AddGemLevelUp()+AddGemOnComplete()+AddGemOnPerfect();
		gemStatsLabel.text = gemToAdd.ToString();
		yield return new WaitForSeconds(0.5f);
		touchToContinue.Play(true);
		touchToContinueColor.Play(true);
	
	}
	
	/// <summary>
	/// 200 gems for the first completion of a song not yet cleared.
	/// </summary>
	private int AddGemLevelUp()
	{
		if(challenged && !songInfo.Challenged)
        {
			return 200;
		}
		
		return 0;
	}
	
	private int AddGemOnComplete()
	{
		if(challenged)
		{
			return 5;
		}
		
		return 0;
	}
	
	/// <summary>
	/// One gem per started block of 30 perfect hits, at most 15: 61 perfects give ceil(2.03) = 3,
	/// and 450 or more give 15.
	/// </summary>
	private int AddGemOnPerfect()
	{
		int n = Mathf.CeilToInt(perfectCount/30f);
		
		if(n > 15)
			return 15;
			
		return n;
	}
	
	/// <summary>
	/// Saves the results after the stats screen: best score per built-in song, a leaderboard report
	/// when signed in, the overall best score, the gem award and, on a first clear, the cleared
	/// flag and a level. Bundle songs keep their best score and cleared flag in songInfo and are
	/// written to data.xml only when a marker is set. Any marker leads to ShowLevelUpMenu;
	/// otherwise the closing tweens run at once.
	/// </summary>
	public void TouchToContinue()
	{		
		if(scoreCount > songInfo.BestScore)
		{
			if(defaultSong == 1)
			{
				EncryptedPlayerPrefs.SetInt("Song1", scoreCount);
			}
			else if(defaultSong == 2) 
			{
				EncryptedPlayerPrefs.SetInt("Song2", scoreCount);
			}
			
				songInfo.BestScore = scoreCount;
			
			highScoreMarker = true;
		}
		
		if(Social.localUser.authenticated)
		{
			ReportScore(scoreCount , "Leaderboard01");
		}
		
		if(scoreCount > EncryptedPlayerPrefs.GetInt("Score", 0))
		{
			EncryptedPlayerPrefs.SetInt("Score", scoreCount);
			overallScoreMarker = true;
		}
		
		EncryptedPlayerPrefs.SetInt("Gems", (EncryptedPlayerPrefs.GetInt("Gems", 0) + gemToAdd));
				
		if(challenged && !songInfo.Challenged)
        {
			if(defaultSong == 1)
			{
				EncryptedPlayerPrefs.SetInt("Song1Check", 1);
			}
			else if(defaultSong == 2) 
			{
				EncryptedPlayerPrefs.SetInt("Song2Check", 1);
			}
				
				songInfo.Challenged = true;
			
				levelUpMarker = true;
				
				// A missing or non-positive level counts as 1, so the first clear stores 2.
				int lv = EncryptedPlayerPrefs.GetInt("Level", 0);
				
				if(lv <= 0)
					lv = 1;
					
				EncryptedPlayerPrefs.SetInt("Level", ++lv);
				
				Debug.Log("New song challenge complete. Level up!");
		}
		
		if(overallScoreMarker || levelUpMarker || highScoreMarker)
		{
			if(defaultSong == 0)
			{
				AllData.songBundle.Songs[PlayerPrefs.GetInt("SongSelected")] = songInfo;
				SaveLoadXML.SaveFile("data.xml", AllData.songBundle);
				
				Debug.Log("Update song : "+songInfo.Name);
			}
			
			screenScale2.Play(false);
			StartCoroutine(ShowLevelUpMenu());
		}
		else
		{
			scoreTween.Play(true);
			overlayTween.Play(true);
		}
	}
	
	/// <summary>
	/// Reports through Unity's Social API; the callback only logs the outcome.
	/// </summary>
	private void ReportScore (long score, string leaderboardID) {
       Debug.Log("Reporting score " + score + " on leaderboard " + leaderboardID);
       Social.ReportScore (score, leaderboardID, success => {
           Debug.Log(success ? "Reported score successfully" : "Failed to report score");
       });
    }
	
	/// <summary>
	/// Reveals each earned marker 1.5 seconds apart and moves each later label down 20 units per
	/// label already shown; with all three, the high score label moves by -20 and the overall label
	/// by -40.
	/// </summary>
	private IEnumerator ShowLevelUpMenu()
	{
		float offset = 0f;
		
		if(levelUpMarker)
		{
			yield return new WaitForSeconds(1.5f);
			levelUpMarkerLabel.gameObject.active = true;
			offset -= 20f;
			audioSource.PlayOneShot(levelUpAudio);
		}
		
		if(highScoreMarker)
		{
			yield return new WaitForSeconds(1.5f);
			highScoreMarkerLabel.gameObject.active = true;
			highScoreMarkerLabel.transform.localPosition += new Vector3(0,offset,0);
			offset -=20f;
			audioSource.PlayOneShot(highScoreAudio);
		}
		
		if(overallScoreMarker)
		{
			yield return new WaitForSeconds(1.5f);
			overallScoreMarkerLabel.gameObject.active = true;
			overallScoreMarkerLabel.transform.localPosition += new Vector3(0,offset,0);
			offset -=20f;
			audioSource.PlayOneShot(highScoreAudio);
		}
		
		yield return new WaitForSeconds(1f);
		touchToContinue2.Play(true);
		touchToContinueColor2.Play(true);
	}
	
	public void TouchToContinue2 ()
	{
		scoreTween.Play(true);
		overlayTween.Play(true);
	}
	
	/// <summary>
	/// Steps one point per frame so damage and healing count visibly.
	/// </summary>
	private void UpdateLifeDisplay() {
		
		if(displayLife > lifeCount)
		{
			displayLife = displayLife - 1;
		}
		else if(displayLife < lifeCount)
		{
			displayLife = displayLife + 1;
		}
		
		string ds = displayLife.ToString();
			
		if(lifeLabel.text != ds)
		{
			lifeLabel.text = ds;
		}
	}
	
	/// <summary>
	/// True when the combo enemy's and the player's y angles lie on opposite sides of 180 degrees;
	/// combo moves play only then, otherwise LateUpdate falls back to the ordinary swings.
	/// </summary>
	protected bool faceToPlayer()
	{
		if(NoteObjects[comboHitObjectIndex].transform.eulerAngles.y > 180 && playerTransform.eulerAngles.y < 180)
		{
			return true;
		}
		else if(NoteObjects[comboHitObjectIndex].transform.eulerAngles.y < 180 && playerTransform.eulerAngles.y > 180)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Records the swing requested for this frame; LateUpdate consumes and clears it.
	/// </summary>
	public void WillPlayAnimation(int count)
	{
		willPlayAnimationThisFrame = count;
	}
	
	public void StartPlaying(int playlistIndex)
	{
		Player.SetSong(Playlist[playlistIndex]);
		
		// Example: a 150 bpm song runs at 2 × 150 / 120 = 2.5.
		enemyRunSpeed = 2f * Player.Song.BeatsPerMinute / 120f;
		
		// Matches the idle loop to the tempo: a 1.2 second clip at 90 bpm gets speed 1.2.
		idle.speed = Player.Song.BeatsPerMinute * idle.clip.length / 90f;
		
		songDuration = Player.Song.BackgroundTrack.length;
		songProgress = 0;
		CreateNoteObjects();
		Player.Play();
		songLoaded = true;
		
		TweenPosition.Begin(pauseButton.transform.parent.gameObject, 0.3f, Vector3.zero);
		TweenPosition.Begin(scoreLabel.transform.parent.gameObject, 0.3f, Vector3.zero);
		TweenPosition.Begin(lifeLabel.transform.parent.gameObject, 0.3f, Vector3.zero);
		
		lightBeam.localPosition = new Vector3(0, 0.5f, 0);
		
		if(enableMaxLife200)
		{
			maxLife = 200;
		}
		
		lifeCount = maxLife;
		lifeLabel.text = lifeCount.ToString();
		
		// Pickup indices are fractions of the note count. With 300 notes and a shield factor of
		// 0.15, the shield sits on note 45 and life on note 52; without the shield, life lands
		// between 20 and 40 percent. Ghost falls between 10 and 30 percent, and focus between 50
		// and 60 percent when ghost is on, else between 20 and 40 percent.
		if(enableShield)
		{
			float shieldFactor = UnityEngine.Random.Range(0.1f,0.2f);
			shieldIndex = Mathf.FloorToInt(Player.Song.Notes.Count*shieldFactor);
			lifeIndex = shieldIndex+7;
		}
		else
		{
			float lifeFactor = UnityEngine.Random.Range(0.2f,0.4f);
			lifeIndex = Mathf.FloorToInt(Player.Song.Notes.Count*lifeFactor);
		}
		
		if(enableGhost)
		{
			float ghostFactor = UnityEngine.Random.Range(0.1f,0.3f);
			ghostIndex = Mathf.FloorToInt(Player.Song.Notes.Count*ghostFactor);
			
			if(enableFocus)
			{
				float focusFactor = UnityEngine.Random.Range(0.5f,0.6f);
				focusIndex = Mathf.FloorToInt(Player.Song.Notes.Count*focusFactor);
			}
		}
		else if(enableFocus)
		{
			float focusFactor = UnityEngine.Random.Range(0.2f,0.4f);
			focusIndex = Mathf.FloorToInt(Player.Song.Notes.Count*focusFactor);
		}		
		
		Renderer[] chrRenderer = playerTransform.GetComponentsInChildren<Renderer>();
		// Character intensity rises from the 0.4 set in Start to 0.8 for play.
		foreach(Renderer r in chrRenderer)
		{
			foreach(Material m in r.materials)
			{
				if(m.shader == characterShader)
				{
					m.SetFloat("_Intensity", 0.8f);
				}
			}
		}
		
		// With the quality object active, the visualizer triggers run; otherwise the materials get
		// a higher intensity instead.
		if(qualityObj.active)
		{
			VisBaseTrigger[] vis = playerTransform.GetComponentsInChildren<VisBaseTrigger>();
			
			foreach(VisBaseTrigger v in vis)
			{
				v.enabled = true;
			}
			
			v1.enabled = true;
			v2.enabled = true;
			
		}
		else
		{
			material3.SetFloat("_Intensity", 1.3f);
			reflectMaterial.SetFloat("_Intensity", 1.3f);
		}
	}
	
	/// <summary>
	/// Clears the note lists and stops every coroutine on this component, including powerup timers
	/// and pending hides.
	/// </summary>
	public void StopPlaying()
	{
		DestroyNoteObjects();
		StopAllCoroutines();
	}
	
	protected IEnumerator StartAudio(float delay)
	{
		yield return new WaitForSeconds(delay);
		Player.Play();
	}
	
	/// <summary>
	/// Adds one state 0 per chart note; enemies are spawned later by UpdateNotePosition.
	/// </summary>
	protected void CreateNoteObjects()
	{
		NoteObjects.Clear();
		StateOfNotes.Clear();
		AnimationOfNotes.Clear();
		ParticleOfNotes.Clear();
		
		for(int i=0; i<Player.Song.Notes.Count; i++)
		{
			StateOfNotes.Add(0);
		}
	}
	
	protected void DestroyNoteObjects()
	{
		NoteObjects.Clear();
		StateOfNotes.Clear();
		AnimationOfNotes.Clear();
		ParticleOfNotes.Clear();
	}

	public SongData[] GetPlaylist()
	{
		return Playlist;
	}
	
	protected void ResetHasHitNoteOnStringIndexArray()
	{
		for (int i = 0; i < HasHitNoteOnStringIndexThisFrame.Length; ++i)
		{
			HasHitNoteOnStringIndexThisFrame[i] = false;
		}
	}
	
	/// <summary>
	/// For each note still in state 0 or 1 it moves the enemy, starts its attack, checks for a hit
	/// and then for a miss. A hit sets state 2, collects the pickup on that index, and either
	/// starts the long-note combo or plays the hurt animation and adds to the streak. A miss sets
	/// state 3, still triggers ghost and focus, forfeits life and shield, and hides the enemy;
	/// outside ghost mode it also deals damage, resets streak and multiplier, and handles second
	/// life or death.
	/// </summary>
	protected void UpdateNotes()
	{
		if(playerDead)
		{
			return;
		}
		
		for(int i=0; i<Player.Song.Notes.Count; i++)
		{
			if(StateOfNotes[i] <= 1)
			{
				UpdateNotePosition(i);				
				StartAttck(i);
				// Hits are ignored while the empty-swing penalty runs.
				if(Time.time >= nextHitAllowed && IsNoteHit(i))
				{
					if(Player.Song.Notes[i].StringIndex == 0)
					{
						audioSource.PlayOneShot(rightAudios[AllData.weaponIndex], 3f);
					}
					else
					{
						audioSource.PlayOneShot(leftAudios[AllData.weaponIndex], 3f);
					}
					
					StateOfNotes[i] = 2;
					
					if(i == ghostIndex)
					{
						ghostLightExpTransform.position = ghostLightTransform.position;
						ghostLightExp.Play();
						ghostLightTransform.parent = null;						
						ghostLightTransform.position = new Vector3(0, -10, 0);
						audioSource.PlayOneShot(ghostAudio, 3f);
						StartCoroutine("EnableGhostMode");
					}
					else if(i == focusIndex)
					{
						focusLightExpTransform.position = focusLightTransform.position;
						focusLightExp.Play();
						focusLightTransform.parent = null;
						focusLightTransform.position = new Vector3(0, -10, 0);
						audioSource.PlayOneShot(focusAudio, 3f);
						StartCoroutine("EnableFocusMode");
					}
					else if(i == lifeIndex)
					{
						// Moves the life pickup 40 notes on, so it can appear again later.
						lifeIndex += 40;
						lifeParticleExpTransform.position = lifeParticleTransform.position;
						lifeParticleExp.Play();
						lifeParticleTransform.parent = null;				
						lifeParticleTransform.position = new Vector3(0, -10, 0);
						// Snapshot taken before the change, so the life label counts from the old
						// value.
						displayLife = lifeCount;
						
						// At 20 or less the warning tweens were running, so they stop; the pickup
						// adds 20, for example 15 becomes 35, capped at maxLife.
						if(lifeCount <= 20)
						{
							lifeLabelTween.Reset();
							lifeLabelTween.enabled = false;
							lifeSpriteTween.Reset();
							lifeSpriteTween.enabled = false;	
						}
						
						lifeCount = Mathf.Clamp(lifeCount+20, 0, maxLife);					
						audioSource.PlayOneShot(lifeAudio);
					}
					else if(i == shieldIndex)
					{
						shieldIndex += 60;
						shieldRotTransform.position = new Vector3(0, 0.5f, 0);
						shieldTransform.parent = null;
						shieldTransform.position = new Vector3(0, -10, 0);
						shieldTween.Play(true);
						audioSource.PlayOneShot(shieldAudio, 3f);
						StartCoroutine("EnableShield");					
					}
					
					// Long notes hand over to TrailHitRoutine, which hides the enemy itself; short
					// notes animate and hide after 1.5 seconds.
					if (Player.Song.Notes[i].Length > 0f)
					{
						StartTrailHitRoutineForNote(i);					
					}
					else
					{
						EnemyAnimation(i);
						AddStreak();
					}
				}
				
				// Only spawned notes in state 1 can be missed; a note hit just above is in state 2
				// and skipped.
				if(StateOfNotes[i] == 1 && WasNoteMissed(i))
				{
					StateOfNotes[i] = 3;
					
					if(i == ghostIndex)
					{
						ghostLightExpTransform.position = ghostLightTransform.position;
						ghostLightExp.Play();
						ghostLightTransform.parent = null;						
						ghostLightTransform.position = new Vector3(0, -10, 0);
						audioSource.PlayOneShot(ghostAudio, 3f);
						StartCoroutine("EnableGhostMode");
					}
					else if(i == focusIndex)
					{
						focusLightExpTransform.position = focusLightTransform.position;
						focusLightExp.Play();
						focusLightTransform.parent = null;
						focusLightTransform.position = new Vector3(0, -10, 0);
						audioSource.PlayOneShot(focusAudio, 3f);
						StartCoroutine("EnableFocusMode");
					}
					else if(i == lifeIndex)
					{
						// A missed life or shield pickup is parked off stage and its index moves
						// on without effect.
						lifeIndex += 40;
						lifeParticleTransform.parent = null;				
						lifeParticleTransform.position = new Vector3(0, -10, 0);
					}
					else if(i == shieldIndex)
					{
						shieldIndex += 60;
						shieldTransform.parent = null;				
						shieldTransform.position = new Vector3(0, -10, 0);
					}
					
					HideNote(i);
					
					if(!ghostMode)
					{
						hurtType = 1;
						
						displayLife = lifeCount;
						
						int lifeDmg;
						if (Player.Song.Notes[i].Length > 0f)
						{
							lifeDmg = lifeDamageBig;
						}
						else
						{
							lifeDmg = lifeDamage;
						}
						
						// Example: a long note miss deals 30, or 15 with the shield; a short one
						// deals 10 or 5. The note carrying the focus pickup deals nothing.
						if(shieldOn)
						{
							lifeDmg = lifeDmg / 2;
						}
						
						if(i == focusIndex)
						{
							lifeDmg = 0;
						}
						
						lifeCount -= lifeDmg;
						
						
						// At 20 or less the life label and sprite start their warning tweens.
						if(lifeCount <= 20)
						{
							lifeLabelTween.Play(true);
							lifeSpriteTween.Play(true);
						}
						
						playerAnimation.CrossFadeQueued("hurt",0.1f, QueueMode.PlayNow).speed = 1.5f;
						ShowHitIndicator(false);
						HitParticleEffect(i);
						
						streakCount = 0;
						streakLabel.text = string.Empty;
						streakLabel2.text = string.Empty;
						StopCoroutine("StreakEffect");
						
						if(!focusMode)
						{
							reflectMaterial.SetTexture("_MainTex", defaultTexture);
							material3.color = streakColors2[5];
							flagMaterial.SetColor("_TintColor", streakColors3[5]);
						}
						
						streakLabel.color = streakColors[5];
						streakLabel2.color = streakColors[5];
						rhythm.position = new Vector3(0, -500, 0);
						stageColor.position = new Vector3(0, -500, 0);
						
						sketch.position = new Vector3(0, -500, 0);
						
						smallLightsTransform.position = new Vector3(0, -500, 0);
						scoreMultiplier = 1;
						
						// Second life refills to maxLife once; otherwise life is pinned to 0, the
						// spawned enemies go back to their pools and the death sequence starts.
						if(lifeCount <= 0)
						{							
							if(enableSecondLife)
							{								
								enableSecondLife = false;
								lifeCount = maxLife;
								lifeLabelTween.Reset();
								lifeLabelTween.enabled = false;
								lifeSpriteTween.Reset();
								lifeSpriteTween.enabled = false;	
								audioSource.PlayOneShot(countdownClip2);
								StartCoroutine("SecondLife");
							}
							else
							{
								lifeCount = 0;
								KillAllNotes();
								PlayerDead(Player.Song.Notes[i].StringIndex);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Counts the streak and records the maximum; labels and StreakEffect start only from a streak
	/// of 2.
	/// </summary>
	private void AddStreak()
	{
		streakCount++;
		
		if(streakCount > maxStreak)
		{
			maxStreak = streakCount;
		}
		
		if(streakCount==1)
			return;
		streakLabel.text = streakCount.ToString();
		streakLabel2.text = "streaks";
		
		streakLabelAnimation.PlayQueued("Checkmark", QueueMode.PlayNow).speed = 1.5f;
		
		StartCoroutine("StreakEffect");
	}
	
	/// <summary>
	/// Announces the new multiplier in the tier's color; i indexes streakColors, from 0 for 2X up
	/// to 4 for 10X.
	/// </summary>
	private void MultiplierEffect(int i)
	{
		audioSource.PlayOneShot(multiplierAudio, 3f);
		streakLabel.color = streakColors[i];
		streakLabel2.color = streakColors[i];
		powerupLabel.text = scoreMultiplier.ToString()+"X SCORE";
		powerupTweenColor.from = streakColors[i];
		Color endTweenColor = streakColors[i];
		endTweenColor.a = 0f;
		powerupTweenColor.to = endTweenColor;
		powerupTweenColor.Reset();
		powerupTweenColor.Play(true);
		powerupTweenPosition.Reset();
		powerupTweenPosition.Play(true);
		powerupTweenScale.Reset();
		powerupTweenScale.Play(true);
	}
	
	/// <summary>
	/// Acts only when the streak is exactly 20, 40, 60, 80 or 100; any other value ends at once.
	/// Each tier sets the multiplier and stage lights immediately, then after one second announces
	/// it and, outside focus mode, applies the tier's texture and colors.
	/// </summary>
	private IEnumerator StreakEffect()
	{
		switch(streakCount)
		{
		case 20:
				scoreMultiplier = 2;
				smallLightsTransform.position = Vector3.zero;
				fireworks.Emit(3);
				groundGlow.Emit(1);
				StopCoroutine("StreakEffect");
				
				yield return new WaitForSeconds(1);
				MultiplierEffect(0);
				
				if(!focusMode)
				{
					reflectMaterial.SetTexture("_MainTex", streakTextures[0]);
					material3.color = streakColors2[0];
					flagMaterial.SetColor("_TintColor", streakColors3[0]);
				}
			break;
			
		case 40:
				scoreMultiplier = 3;
				sketch.position = Vector3.zero;

				fireworks.Emit(3);
				groundGlow.Emit(1);
				
				StopCoroutine("StreakEffect");
				
				yield return new WaitForSeconds(1);
				MultiplierEffect(1);
				
				if(!focusMode)
				{
					reflectMaterial.SetTexture("_MainTex",streakTextures[1]);
					material3.color = streakColors2[1];
					flagMaterial.SetColor("_TintColor", streakColors3[1]);
				}
			break;
			
		case 60:
				scoreMultiplier = 4;
				stageColor.position = Vector3.zero;
				rhythm.position = Vector3.zero;				
				
				fireworks.Emit(4);
				groundGlow.Emit(1);
				
				StopCoroutine("StreakEffect");
				
				yield return new WaitForSeconds(1);
				MultiplierEffect(2);
				
				if(!focusMode)
				{
					reflectMaterial.SetTexture("_MainTex",streakTextures[2]);
					material3.color = streakColors2[2];
					flagMaterial.SetColor("_TintColor", streakColors3[2]);
				}
			break;
			
		case 80:
				scoreMultiplier = 5;
				sketch.position = new Vector3(0, -500, 0);
				fireworks.Emit(4);
				groundGlow.Emit(1);
				
				StopCoroutine("StreakEffect");
				
				yield return new WaitForSeconds(1);
				MultiplierEffect(3);
				
				if(!focusMode)
				{
					reflectMaterial.SetTexture("_MainTex",streakTextures[3]);
					material3.color = streakColors2[3];
					flagMaterial.SetColor("_TintColor", streakColors3[3]);
				}
			break;
			
		case 100:
				scoreMultiplier = 10;
				sketch.position = Vector3.zero;
				
				fireworks.Emit(5);
				groundGlow.Emit(1);
				
				StopCoroutine("StreakEffect");
				yield return new WaitForSeconds(1);
				MultiplierEffect(4);
				
				if(!focusMode)
				{
					reflectMaterial.SetTexture("_MainTex", streakTextures[4]);
					material3.color = streakColors2[4];
					flagMaterial.SetColor("_TintColor", streakColors3[4]);					
				}				
			break;	
		}
	}
	
	/// <summary>
	/// Plays the enemy attack clip once it is within 2 units of center on its approach side, about
	/// 1.9 beats before its note time, unless the clip is already playing.
	/// </summary>
	private void StartAttck(int index)
	{
		if(StateOfNotes[index] != 1)
			return;
			
		Animation anim = AnimationOfNotes[index];
		
		if(anim.IsPlaying("hit"))
			return;
		
		if((NoteObjects[index].transform.position.x <= 2f && NoteObjects[index].transform.eulerAngles.y >180f) || (NoteObjects[index].transform.position.x >= -2 && NoteObjects[index].transform.eulerAngles.y <180f))
		{
			anim.CrossFadeQueued("hit", 0.3f, QueueMode.PlayNow).speed = 1.5f;
		}
	}
	
	/// <summary>
	/// Skipped once life is gone.
	/// </summary>
	private void HitParticleEffect(int index)
	{
		if(lifeCount > 0)
		{
			hitParticleTransform.position = NoteObjects[index].transform.position + (Vector3.up * 0.9f);
			hitParticleRing.Emit();
			hitParticleFlash.Emit();
		}
	}
	
	/// <summary>
	/// Turns the enemy to a random angle within a 60 degree span on its current side, then plays a
	/// hurt clip by hitType (far hurt1, good hurt2, perfect hurt3) with a random suffix 1 to 3,
	/// since integer Random.Range excludes 4. Focus mode always uses the perfect clip. The enemy
	/// returns to its pool after 1.5 seconds.
	/// </summary>
	protected void EnemyAnimation(int i)
	{
		Vector3 angle = NoteObjects[i].transform.localEulerAngles;
		
		if(angle.y > 180)
		{
			angle.y = UnityEngine.Random.Range(240f,300f);
		}
		else
		{
			angle.y = UnityEngine.Random.Range(60f,120f);
		}
		
		NoteObjects[i].transform.localEulerAngles = angle;
		
		Animation anim = AnimationOfNotes[i];
		
		int s = UnityEngine.Random.Range(1,4);
		
		if(focusMode)
		{
			anim.Play("hurt3"+s);
			
			if(AllData.weaponIndex == 3)
			{
				perfectParticleFire.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.6f);
				perfectParticleFire.Play();
			}
			else
			{
				perfectParticle.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.6f);
				perfectParticle.Play();
			}
		}
		else
		{
			switch(hitType)
			{
			case 1:
				anim.Play("hurt2"+s);
				
				if(AllData.weaponIndex == 3)
				{
					goodParticleFire.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.9f);
					goodParticleFire.Play();
				}
				else
				{
					goodParticle.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.9f);
					goodParticle.Play();
				}
				break;
			case 2:
				anim.Play("hurt3"+s);
				
				if(AllData.weaponIndex == 3)
				{
					perfectParticleFire.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.6f);
					perfectParticleFire.Play();
				}
				else
				{
					perfectParticle.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.6f);
					perfectParticle.Play();
				}
				break;
			case 3:
				anim.Play("hurt1"+s);
				
				if(AllData.weaponIndex == 3)
				{
					goodParticleFire.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.4f);
					goodParticleFire.Play();
				}
				else
				{
					goodParticle.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.4f);
					goodParticle.Play();
				}
				break;
			}
		}
		
		if(AllData.weaponIndex == 3)
		{
			ParticleOfNotes[i].Play();
		}
		
		StartCoroutine(HideNoteAfterAnimation(i, 1.5f));
	}
	
	/// <summary>
	/// Finisher of a long-note combo; always uses the perfect-style hurt and hides the enemy after
	/// 1.5 seconds.
	/// </summary>
	protected void EnemyAnimationCombo(int i)
	{		
		Animation anim = AnimationOfNotes[i];
		
		int s = UnityEngine.Random.Range(1,4);		 
		anim.Play("hurt3"+s);			
		
		if(AllData.weaponIndex == 3)
		{
			perfectParticleFire.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.6f);
			perfectParticleFire.Play();
			ParticleOfNotes[i].Play();
		}
		else
		{
			comboParticle.transform.position = NoteObjects[i].transform.position + (Vector3.up * 0.7f);
			comboParticle.Play();
		}
		
		StartCoroutine(HideNoteAfterAnimation(i, 1.5f));
	}
	
	protected IEnumerator HideNoteAfterAnimation(int index, float duration)
	{
		yield return new WaitForSeconds(duration);
		HideNote(index);
	}
	
	protected void StartTrailHitRoutineForNote(int index)
	{
		StartCoroutine(TrailHitRoutine(index));
	}
	
	/// <summary>
	/// Keeps a long note in state 4 so UpdateNotes leaves it, snaps its enemy to x ±0.4 next to the
	/// player, and loops while the note lasts. Within 1.5 beats of the note's end comboHit becomes
	/// 2, so the next press finishes the combo; the finisher sets comboHit to 0 and ends the loop.
	/// Otherwise the loop ends half a beat before the end and the enemy is hidden. Example: time
	/// 10, length 4 opens the final window after beat 12.5 and ends the loop after 13.5.
	/// </summary>
	protected IEnumerator TrailHitRoutine(int noteIndex)
	{	
		cameraController.ComboCutscene(true);
		
		comboHit = 1;
		comboHitObjectIndex = noteIndex;
		StateOfNotes[noteIndex] = 4;
		
		Vector3 trailPosition = NoteObjects[noteIndex].transform.position;
			
		if(trailPosition.x >= 0)
		{
			trailPosition.x = 0.4f;
		}
		else
		{
			trailPosition.x = -0.4f;
		}
		
		NoteObjects[noteIndex].transform.position = trailPosition;
		
		Note note = Player.Song.Notes[noteIndex];
		
		while(Player.GetCurrentBeat(false) + 0.5f <= note.Time + note.Length && comboHit > 0)
		{
			if(Player.GetCurrentBeat(false) + 1.5f > note.Time + note.Length)
			{
				comboHit=2;
				cameraController.ComboCutscene(false);
			}
			yield return null;
		}
		
		if(comboHit > 0)
		{
			comboHit = 0;
			cameraController.ComboCutscene(false);
			HideNote(noteIndex);
		}
	}
	
	/// <summary>
	/// Returns the enemy to the pool it came from, chosen by the same length rule used when
	/// spawning.
	/// </summary>
	protected void HideNote(int index)
	{
		AnimationOfNotes[index].Stop();
		
		if(AllData.weaponIndex == 3)
		{
			ParticleOfNotes[index].Stop();
		}
		
		Note note = Player.Song.Notes[index];
		
		if (note.Length > 0f)
		{
			bigEnemyPool.Unspawn(NoteObjects[index]);
		}
		else
		{
			enemyPool.Unspawn(NoteObjects[index]);
		}
	}
	
	/// <summary>
	/// A hit needs a fresh press on the note's string, no other hit on that string this frame, the
	/// note in state 1 and a nonzero zone; hitType keeps the zone for LateUpdate.
	/// </summary>
	protected bool IsNoteHit(int index)
	{
		Note note = Player.Song.Notes[index];

		if (!touchControl.WasButtonJustPressed(note.StringIndex))
		{
			return false;
		}

		if (HasHitNoteOnStringIndexThisFrame[note.StringIndex])
		{
			return false;
		}
		if (StateOfNotes[index] != 1)
		{
			return false;
		}
		
		hitType = IsInHitZone(NoteObjects[index]);

		if (hitType > 0)
		{
			HasHitNoteOnStringIndexThisFrame[note.StringIndex] = true;
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// A note counts as missed once it has passed the inner edge of the hit zone on its side (x
	/// below 0.2 for angles above 180, above -0.2 for the others) while its object is active.
	/// </summary>
	protected bool WasNoteMissed(int index)
	{					
		if(NoteObjects[index].transform.position.x >= 0.2)
		{
			if(NoteObjects[index].transform.eulerAngles.y > 180f)
			{
				return false;
			}
		}
		
		if(NoteObjects[index].transform.position.x <= -0.2)
		{
			if(NoteObjects[index].transform.eulerAngles.y < 180f)
			{
				return false;
			}
		}				
		
		if(!NoteObjects[index].active)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// Spawns the enemy 6 beats ahead, then sets x from the beats remaining. With a neck length of
	/// 12 this is x = 1.8 - 2 × remaining for string 1 and 2 × remaining - 1.8 otherwise, so
	/// enemies move 2 units per beat. Updates stop at the note's time, where x is ±1.8.
	/// </summary>
	protected void UpdateNotePosition(int index)
	{
		Note note = Player.Song.Notes[index];
		
		if(note.Time < Player.GetCurrentBeat(false))
		{
			return;
		}
		
		if (note.Time < Player.GetCurrentBeat(false) + 6.0f)
		{
			if(StateOfNotes[index] == 0)
			{
				StateOfNotes[index] = 1;
				
				GameObject noteObject;
				Quaternion angle = Quaternion.identity;
				
				// String 1 faces 90 degrees and others -90, which Unity reports as 270; later code
				// reads the side back from eulerAngles.y.
				if(note.StringIndex == 1)
				{
					angle.eulerAngles = new Vector3(0, 90, 0);
				}
				else
				{
					angle.eulerAngles = new Vector3(0, -90, 0);
				}
				
				if(note.Length > 0f)
				{
					noteObject = bigEnemyPool.Spawn(GetStartPosition(note.StringIndex), angle);
				}
				else
				{
					noteObject = enemyPool.Spawn(GetStartPosition(note.StringIndex), angle);
				}
				
				NoteObjects.Add(noteObject);
				AnimationOfNotes.Add(noteObject.animation);
				AnimationOfNotes[index].Play("start");
				AnimationOfNotes[index].CrossFadeQueued("run",0.2f).speed = enemyRunSpeed;
				
				if(AllData.weaponIndex == 3)
				{
					ParticleOfNotes.Add(noteObject.GetComponentInChildren<ParticleSystem>());
				}
				
				float yPos;
				
				if(note.Length > 0f)
				{
					yPos = 1.8f;
				}
				else
				{
					yPos = 1.3f;
				}
				
				// A ghost or focus pickup takes the note; a life or shield pickup sharing that
				// index moves 10 notes on.
				if(index == ghostIndex)
				{
					if(index == lifeIndex)
					{
						lifeIndex += 10;
					}
					else if(index == shieldIndex)
					{
						shieldIndex += 10;
					}
					
					ghostLightTransform.parent = noteObject.transform;
					ghostLightTransform.localPosition = new Vector3(0,yPos,0.2f);
				}
				else if(index == focusIndex)
				{
					if(index == lifeIndex)
					{
						lifeIndex += 10;
					}
					else if(index == shieldIndex)
					{
						shieldIndex += 10;
					}
					
					focusLightTransform.parent = noteObject.transform;
					focusLightTransform.localPosition = new Vector3(0,yPos,0.2f);
				}
				else if(index == lifeIndex)
				{					
					lifeParticleTransform.parent = noteObject.transform;
					lifeParticleTransform.localPosition = new Vector3(0,yPos,0.2f);
				}
				else  if(index == shieldIndex)
				{					
					shieldTransform.eulerAngles = new Vector3(270, 0, 0);
					shieldTransform.parent = noteObject.transform;
					shieldTransform.localPosition = new Vector3(0,yPos,0.2f);
				}
			}
			
			// Example for string 0: with 1.3 beats remaining, fraction is 0.8 / 6 and x = 1.6 -
			// 0.8 = 0.8, the middle of the perfect band.
			float fraction = ((note.Time - Player.GetCurrentBeat(false)) - 0.5f) / 6.0f;
			
			Vector3 noteNewPos = NoteObjects[index].transform.position;

			int stringIndex = note.StringIndex;

			if(stringIndex == 1)
			{
				noteNewPos.x = -fraction * GetGuitarNeckLength() + 0.8f;
			}
			else
			{
				noteNewPos.x = fraction * GetGuitarNeckLength() - 0.8f;
			}
			
			NoteObjects[index].transform.position = noteNewPos;
		}
	}
	
	/// <summary>
	/// Judges by distance on the note's side: 0.2 to 0.6 is good (1), 0.6 to 1.0 perfect (2), 1.0
	/// to 1.4 far (3), and anything else 0. At 2 units per beat, perfect spans 1.2 to 1.4 beats
	/// before the note's time.
	/// </summary>
	protected int IsInHitZone(GameObject note)
	{
		//0.2 to 0.6
		//0.6 to 1.0
		//1.0 to 1.4
		
		if(note.transform.eulerAngles.y > 180)
		{
			if(note.transform.position.x > 0.2f && note.transform.position.x < 0.6f)
			{
				return 1;
			}
			
			if(note.transform.position.x >= 0.6f && note.transform.position.x <= 1.0f)
			{
				return 2;
			}
			
			if(note.transform.position.x > 1.0f && note.transform.position.x < 1.4f)
			{
				return 3;
			}
		}
		else
		{
			if(note.transform.position.x < -0.2f && note.transform.position.x > -0.6f)
			{
				return 1;
			}
			
			if(note.transform.position.x <= -0.6f && note.transform.position.x >= -1.0f)
			{
				return 2;
			}
			
			if(note.transform.position.x < -1.0f && note.transform.position.x > -1.4f)
			{
				return 3;
			}
		}
		
		return 0;
	}
	
	protected float GetGuitarNeckLength()
	{
		return 12f;
	}
	
	protected Vector3 GetStartPosition(int stringIndex)
	{
		float x;
			
		if(stringIndex == 1) //right
		{
			x = GetGuitarNeckLength();
		}
		else //left
		{
			x = -GetGuitarNeckLength();
		}
		
		return new Vector3(x, 0, 0);
	}

	protected float GetNeckMoveOffset()
	{
		return (Time.deltaTime * Player.Song.BeatsPerMinute * 0.0027777778f);
	}
		
	/// <summary>
	/// Halves the score with integer division (1235 becomes 617), stops audio and starts both the
	/// results flow and the death effect; index is the string of the killing note.
	/// </summary>
	private void PlayerDead(int index)
	{		
		scoreCount = Mathf.FloorToInt(scoreCount / 2);
		playerDead = true;
		Player.Stop();
		audioSource.PlayOneShot(countdownClip2);
		OnSongFinished();
		StartCoroutine(DeadEffect(index));
	}
	
	/// <summary>
	/// Unspawns every object in NoteObjects, choosing the pool by the length of the note at the
	/// same index.
	/// </summary>
	private void KillAllNotes()
	{
		for(int i=0; i< NoteObjects.Count; i++)
		{
			Note note = Player.Song.Notes[i];
			
			if (note.Length > 0f)
			{
				bigEnemyPool.Unspawn(NoteObjects[i]);
			}
			else
			{
				enemyPool.Unspawn(NoteObjects[i]);
			}
		}
	}

	
	/// <summary>
	/// Clears powerup visuals, moves the hit effects off stage, turns on grayscale, and plays a
	/// death clip while sliding the player away from the killing side: string 0 sends the player to
	/// x -2, others to +2. The wait uses scaled time, so 0.6 seconds at time scale 0.1 lasts about
	/// 6 real seconds.
	/// </summary>
	private IEnumerator DeadEffect(int index)
	{
		DisableFocusMode();
		DisableShield();
		
		lightBeam.position = new Vector3(0, -50, 0);
		hitIndicatorAnimation.Stop();
		hitIndicatorAnimation.transform.position = new Vector3(0, -50, 0);
		hitParticleTransform.position = new Vector3(0, -50, 0);
		comboParticle.transform.position = new Vector3(0,0.7f,0);
		comboParticle.transform.parent = playerTransform;
		comboParticle.Emit(1);
		
		groundGlow.transform.parent = playerTransform;
		groundGlow.Emit(1);
		grayscale.enabled = true;
		
		if(index == 0)
		{
			if(playerTransform.eulerAngles.y > 180)
			{
				playerAnimation.CrossFadeQueued("die2", 0.1f, QueueMode.PlayNow, PlayMode.StopAll);
			}
			else
			{
				playerAnimation.CrossFadeQueued("die1", 0.1f, QueueMode.PlayNow, PlayMode.StopAll);
			}
		
			iTween.MoveTo(playerTransform.gameObject, new Vector3(-2f, 0, 0), 1.8f);
		}
		else
		{
			if(playerTransform.eulerAngles.y > 180)
			{
				playerAnimation.CrossFadeQueued("die1", 0.1f, QueueMode.PlayNow, PlayMode.StopAll);
			}
			else
			{
				playerAnimation.CrossFadeQueued("die2", 0.1f, QueueMode.PlayNow, PlayMode.StopAll);
			}
			
			iTween.MoveTo(playerTransform.gameObject, new Vector3(2f, 0, 0), 1.8f);
			
		}
		
		Time.timeScale = 0.1f;
		yield return new WaitForSeconds(0.6f);
		Time.timeScale = 1f;
		
		if(AllData.weaponIndex == 3)
		{
			ParticleSystem[] fires = playerTransform.GetComponentsInChildren<ParticleSystem>();
			
			if(fires.Length > 0)
			{
				foreach(ParticleSystem p in fires)
				{
					p.Stop();
				}
			}
		}
		
		audioSource.PlayOneShot(dieAudio);
	}

	public void OnSongFinished()
	{
		Debug.Log("OnSongFinished **************************************");
		
		StartCoroutine(ComputeScore());
	}

	/// <summary>
	/// Hides the HUD, then after 2 seconds fills in the stats. Accuracy counts good and perfect
	/// hits against all judged notes, so 90 hits and 10 misses show 90.0%; exactly 1 is shown as
	/// "100%" without a decimal. After 3.5 more seconds the results panel opens, and one second
	/// later the score count-up begins.
	/// </summary>
	private IEnumerator ComputeScore()
	{
		cameraController.StartCoroutine("EndingCutscene");
		TweenPosition.Begin(scoreLabel.transform.parent.gameObject, 0.3f, new Vector3(500, 0, 0));
		TweenPosition.Begin(lifeLabel.transform.parent.gameObject, 0.3f, new Vector3(-500, 0, 0));
		TweenPosition.Begin(pauseButton.transform.parent.gameObject, 0.3f, new Vector3(0, 500, 0));
		yield return new WaitForSeconds(2f);
		if(grayscale.enabled)
			grayscale.enabled = false;
		screenScale1.Play(false);
		
		timeStatsLabel.text = Tools.FormatTime(songProgress);
		
		perfectStatsLabel.text = perfectCount.ToString();
		goodStatsLabel.text = goodCount.ToString();
		missStatsLabel.text = missCount.ToString();
		streakStatsLabel.text = maxStreak.ToString();
		
		float accuracy = (float)(goodCount+perfectCount) / (goodCount+perfectCount+missCount);
		
		if(accuracy == 1f)
		{
			accuracyStatsLabel.text = "100%";
		}
		else 
		{
			accuracyStatsLabel.text = string.Format("{0:0.0%}", accuracy);
		}
		
		
		scoreStatsLabel.text = "0";
		
		yield return new WaitForSeconds(3.5f);
		
		screenScale2.gameObject.SetActiveRecursively(true);
		

		gemIconObj.active = false;
		screenScale2.Play(true);
		yield return new WaitForSeconds(1f);
		scoreSpeed = scoreCount;
		displayScore2Begin = true;
	}
	
	/// <summary>
	/// Stops play, destroys the player object, then loads the main menu.
	/// </summary>
	public IEnumerator QuitGame()
	{
		StopPlaying();
		
		if(playerTransform.gameObject)
		{
			Destroy (playerTransform.gameObject);
		}
		
		yield return Application.LoadLevelAsync("MainMenu");
	}
	
	public IEnumerator ReplayGame()
	{
		StopPlaying();
		
		yield return Application.LoadLevelAsync("GameScene");
	}
	
	/// <summary>
	/// Freezes game time; the audio is paused only if it has started.
	/// </summary>
	public void PauseGame()
	{
		if(Player.GetAudioTime(false) > 0 && Player.IsPlaying())
		{
			Player.Pause();
		}
		
		Time.timeScale = 0f;
	}
	
	public void ResumePause()
	{
		if(Player.GetAudioTime(false) > 0 && !Player.IsPlaying())
		{
			Player.Play();
		}
		
		Time.timeScale = 1f;
	}
	
	/// <summary>
	/// Ignored after death or completion; otherwise a pause plays the pause button's tweens once
	/// the song has loaded.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(playerDead || challenged)
		{
			return;
		}
		
		if(pause)
		{
			if(songLoaded)
			{
				UIButtonTween[] buttons = pauseButton.GetComponents<UIButtonTween>();
				foreach(UIButtonTween buttonTween in buttons)
				{
					buttonTween.Play(true);
				}
			}
			
			Debug.Log("Game paused");
		}
		else
		{
			Debug.Log("Game resumed from pause");
		}
	}
}
