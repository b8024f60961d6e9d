using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Drives the main-menu social panel: signs in, loads friends, then their leaderboard scores, and
/// fills the friend grid.
/// </summary>
public class GameCenter : MonoBehaviour {	
	public GameObject friendPrefab, emptyPrefab;
	public Transform friendTransform; //parent transform to hold FriendScore-with-UIGrid component
	public UITexture myAvatar;
	public UILabel myScore;
	public UILabel highscoreLabel;
	public GameObject scoresObj;
	public UILabel scoreLoadingLabel;
	public GameObject loginObj;
	public GameObject leaderboardObj;
	public Transform gridParent;
	
	private ILeaderboard leaderboard;
	private List<IUserProfile> friendList;
	private IScore[] friendScores;
	
	private bool aunthenticateHandled;
	
	private int highscore;
	
	public AudioSource audioSource;
	public AudioClip refreshAudio;
	
	public GameObject newObj;
	
	// Use this for initialization
	void Start () {
		highscore = EncryptedPlayerPrefs.GetInt("Score");
		ShowLocalScore();
		// Starts the grid scrolled to a fixed offset before any rows exist.
		gridParent.localPosition = new Vector3(0f, 200f, 0f);
		Login();	
	}
	
	void ShowLocalScore()
	{
		// Shows only the stored local high score until leaderboard data arrives.
		myScore.gameObject.active = false;
		myAvatar.gameObject.active = false;
		highscoreLabel.gameObject.active = true;
		
		// Zero or negative means no stored score, so "N/A" replaces a "0" label.
		if(highscore <= 0)
			highscoreLabel.text = "N/A";
		else
			highscoreLabel.text = string.Format("{0:N0}", highscore);
	}
	
	public void ExitFriendsGUI()
	{
		newObj.active = false;
	}
	
	public void Login()
	{				
		if(!Authenticated()) //need authentication
		{
			// Reset so the next Authenticate callback is handled once; later callbacks in the same
			// attempt are ignored.
			aunthenticateHandled = false;

			Social.localUser.Authenticate(HandleAuthenticated);
			
			return;
		}
		
		LoadFriends();
	}
	
	void HandleAuthenticated(bool success)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		
		Debug.Log("*** HandleAuthenticated: success = " + success);		
		
		if(!aunthenticateHandled)
		{		
			aunthenticateHandled = true;			
			if(success)
			{
				LoadFriends();
			}
		}
	}
	
	public void UpdateFriendScore()
	{		
		if(Authenticated())
			LoadFriends();
	}
	
	public void PrepareUpdateFriendScore()
	{		
		audioSource.PlayOneShot(refreshAudio);
		// Called when the drag handle enters the refresh zone; the actual reload happens on exit.
		scoreLoadingLabel.text = "RELEASE TO UPDATE";
	}
	
	void LoadFriends()
	{
		// Shows the leaderboard panel and hides login before the asynchronous friend load returns.
		scoresObj.SetActiveRecursively(true);
		scoreLoadingLabel.text = "UPDATING...";
		
		leaderboardObj.SetActiveRecursively(true);
		loginObj.SetActiveRecursively(false);
		
		Social.localUser.LoadFriends(HandleFriendsLoaded);
	}
	
	void HandleFriendsLoaded(bool success)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		
		Debug.Log("*** HandleFriendsLoaded: success = " + success);
		
		if(success)
		{
			Debug.Log("* Found " + Social.localUser.friends.Length + " friends");
			friendList = new List<IUserProfile>();
			
			foreach(IUserProfile f in Social.localUser.friends)
			{
				Debug.Log("*   friend = " + f);	
				friendList.Add(f);
			}
			
			// The local user is appended so their own score row can be matched by id as well.
			friendList.Add(Social.localUser);
			
			leaderboard = Social.CreateLeaderboard();
			leaderboard.id = "Leaderboard01";
			// FriendsOnly scope limits the loaded scores to the player and their friends.
			leaderboard.userScope = UserScope.FriendsOnly;
			leaderboard.LoadScores(HandleScoreLoaded);
		}
	}
	
	void HandleScoreLoaded(bool success)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		Debug.Log("*** HandleScoreLoaded: success = " + success);
		
		if(success)
		{
			Debug.Log("**** My score: " + leaderboard.localUserScore);
			Debug.Log("Loaded " + leaderboard.scores.Length + " scores");
			//reload all scores and useful later when sending score
			
			friendScores = leaderboard.scores;
			
			// An empty result keeps the grid untouched and only changes the status text.
			if(friendScores.Length > 0)
			{
				scoreLoadingLabel.text = "DRAG DOWN TO REFRESH";
				RefreshScoreDisplay();
			}
			else
				scoreLoadingLabel.text = "NO SCORE FROM YOUR FRIENDS";
			
		}
	}
	
	void RefreshScoreDisplay()
	{
		//clear previous first
		if(friendTransform.childCount > 1)
		{
			foreach(Transform child in friendTransform)
			{
				if(!child.gameObject.CompareTag("Respawn"))
					Destroy(child.gameObject);
			}
		}
		
		bool added = false;
		int count = 1;
		int friendScore = -1;
		
		foreach(IScore score in friendScores)
		{
			Debug.Log(score);
			// Scores whose user is not in friendList are skipped and get no row or rank.
			IUserProfile friend = friendList.Find( f => f.id == score.userID );
			
			if(friend != null)
			{
				GameObject go = Instantiate(friendPrefab) as GameObject;
				go.transform.parent = friendTransform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				
				FriendScore fs = go.GetComponent<FriendScore>();
				fs.rank.text = "#" + count;
				// count is incremented before the local-user check, so the rank saved below is one
				// more than the displayed rank.
				count ++; //override score.rank. whether rank starts at 0 or 1, doesn't matter.
				
				fs.score.text = score.formattedValue;
				fs.name.text = friend.userName;
				fs.avatar.mainTexture = friend.image;
				
				if(friend.id == Social.localUser.id)
				{
					int prevRank = PlayerPrefs.GetInt("MyRank");
					
					// Any change against the stored value, up or down, lights the "new" marker;
					// the first run compares against 0.
					if(count != prevRank)
					{
						newObj.active = true;
						PlayerPrefs.SetInt("MyRank", count);
					}
					
					fs.colorTween.Play(true);
					fs.name.text = "You(" + friend.userName + ")";
					
					// The leaderboard score replaces the local label only when it is at least the
					// stored high score.
					if(score.value >= highscore) //only the highest one will be shown
					{
						myScore.gameObject.active = true;
						myAvatar.gameObject.active = true;
						highscoreLabel.gameObject.active = false;
						
						myScore.text = string.Format("{0:N0}", score.value);
						myAvatar.mainTexture = friend.image;
					}
				}
				else //only the highest score of other friends is taken
				{
					// friendScore starts at -1, so only the first non-local score in list order is
					// recorded.
					if(friendScore < 0)
					{
						friendScore = (int)score.value;
						int prevFriendScore = PlayerPrefs.GetInt("FriendTopScore");
						
						if(friendScore != prevFriendScore)
						{
							newObj.active = true;
							PlayerPrefs.SetInt("FriendTopScore", friendScore);
						}
					}
				}
				
				//allData will hold just one friend score other than myScore, either from the top or second
				//so I will get only one "good" other friend to compare
				
				if(!added)
				{
					added = true;
					
					//store friend data to AllData
					//but field can be low and missing 2nd to 4th, so we only use the top 1
					//when we can't fetch a meaningful leaderboard directly
					AllData.friendScore = score.value;
					AllData.friendAvatar = friend.image;
					AllData.friendName = friend.userName;
				}
			}
		}
		
		//fill the place with empty when friend score is below 5, and the grid will show with fixed height
		//to avoid ugly look, the scroll bar look glitched
		if(friendScores.Length < 5)
		{
			for(int i=0; i<(5-friendScores.Length); i++)
			{
				GameObject go = Instantiate(emptyPrefab) as GameObject;
				go.transform.parent = friendTransform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
			}
		}
		
		//inform friend table: important if you don't use a tween/sequence
		//because friend table reposition is done in the following frame (2-frames later from score-sending)
		// Asks UIGrid to lay out the new children on its next update.
		friendTransform.GetComponent<UIGrid>().repositionNow = true;
	}
	
	void HandleAchievementsLoaded(IAchievement [] achievements)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		Debug.Log("*** HandleAchievementsLoaded");
		
		foreach(IAchievement achievement in achievements)
		{
			Debug.Log("*   achievement = " + achievement);
		}
	}
	
	void HandleAchievementDescriptionsLoaded(IAchievementDescription[] achievementDescriptions)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		Debug.Log("*** HandleAchievementDescriptionsLoaded");
		
		foreach(IAchievementDescription achievementDescription in achievementDescriptions)
		{
			Debug.Log("*   achievementDescription = " + achievementDescription);
		}	
	}
	
	public void ReportProgress (string achievementId, double progress)
	{
		if (Social.localUser.authenticated)
		{
			Social.ReportProgress(achievementId, progress, HandleProgressReported );
		}
	}
	
	void HandleProgressReported(bool success)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		Debug.Log("*** HandleProgressReported: success = " + success);
	}
	
	public void ShowAchievements ()
	{
		if (Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
	}
	
	public void ReportScore(string leaderboardId, long score)
	{
		if (Social.localUser.authenticated)
		{
			Social.ReportScore(score, leaderboardId, HandleScoreReported);
		}
	}
	
	public void HandleScoreReported(bool success)
	{
		//prevent from overlapping scene reload, such when coming back to Main Menu from Game scene
		if(Application.loadedLevelName != "MainMenu" || !friendTransform) return; 
		Debug.Log("*** HandleScoreReported: success = " + success);
	}
	
	public void ShowLeaderboard()
	{
		Social.ShowLeaderboardUI();
	}
	
	public bool Authenticated()
	{
		return Social.localUser.authenticated;
	}
	
	public IUserProfile [] GetFriends()
	{
		return Social.localUser.friends;
	}
}
