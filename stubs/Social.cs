// Stand-in for Unity's Social API over Game Center (a sign-in service and game server, not rebuilt):
// the players are the file GameCenter.txt in persistentDataPath, one a line "id<TAB>name<TAB>score"
// (score may be empty); the first line is the local player, the others the friends. The server
// answers each request on the next frame, as a network call would.
using System;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope { Global, FriendsOnly }
	public interface IAchievement { }
	public interface IAchievementDescription { }

	public interface IUserProfile { string id { get; } string userName { get; } Texture2D image { get; } }

	public interface ILocalUser : IUserProfile
	{
		IUserProfile[] friends { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}

	public interface IScore { string userID { get; } long value { get; } string formattedValue { get; } }

	public interface ILeaderboard
	{
		string id { get; set; }
		UserScope userScope { get; set; }
		IScore[] scores { get; }
		IScore localUserScore { get; }
		void LoadScores(Action<bool> callback);
	}

	/// <summary>A line of the file: a player with a placeholder avatar and a score (null for none).</summary>
	class UserProfile : IUserProfile
	{
		public string id { get; set; }
		public string userName { get; set; }
		public Texture2D image { get; set; } = new Texture2D(64, 64) { name = "avatar" };
		public long? score;
		public override string ToString() { return userName + " (" + id + ")"; }
	}

	class LocalUser : UserProfile, ILocalUser
	{
		public IUserProfile[] friends { get; set; } = new IUserProfile[0];
		public bool authenticated { get; set; }

		public void Authenticate(Action<bool> callback)
		{
			Social.Later(() => {
				UserProfile[] players = Social.Read();
				authenticated = players != null && players.Length > 0;
				if (authenticated) { id = players[0].id; userName = players[0].userName; }
				callback(authenticated);
			});
		}

		public void LoadFriends(Action<bool> callback)
		{
			Social.Later(() => {
				if (authenticated) friends = Social.Read().Skip(1).ToArray();
				callback(authenticated);
			});
		}
	}

	class Score : IScore
	{
		public UserProfile user;
		public string userID { get { return user.id; } }
		public long value { get { return user.score.Value; } }
		public string formattedValue { get { return string.Format("{0:N0}", value); } }
		public override string ToString() { return "Score " + formattedValue + " by " + user; }
	}

	class Leaderboard : ILeaderboard
	{
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public IScore[] scores { get; set; } = new IScore[0];
		public IScore localUserScore { get; set; }

		/// <summary>The players (local and friends) with a score, highest first.</summary>
		public void LoadScores(Action<bool> callback)
		{
			Social.Later(() => {
				Load();
				callback(Social.localUser.authenticated);
			});
		}

		internal void Load()
		{
			if (!Social.localUser.authenticated) return;
			UserProfile[] players = Social.Read();
			scores = players.Where(p => p.score != null).OrderByDescending(p => p.score)
				.Select(p => new Score { user = p }).ToArray();
			localUserScore = scores.FirstOrDefault(s => s.userID == players[0].id);
		}
	}

	/// <summary>The server's answers: each one runs on the frame after its request.</summary>
	class SocialServer : MonoBehaviour
	{
		internal System.Collections.IEnumerator Answer(Action answer)
		{
			yield return null;
			answer();
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		static LocalUser user;

		public static ILocalUser localUser { get { return user ?? (user = new LocalUser()); } }

		static SocialServer server;

		internal static void Later(Action answer)
		{
			if (!server)
			{
				server = new GameObject("SocialServer").AddComponent<SocialServer>();
				Object.DontDestroyOnLoad(server.gameObject);
			}
			server.StartCoroutine(server.Answer(answer));
		}

		static string path { get { return Path.Combine(Application.persistentDataPath, "GameCenter.txt"); } }

		/// <summary>The file's players, the local one first; null without the file.</summary>
		internal static UserProfile[] Read()
		{
			if (!File.Exists(path)) return null;
			return File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split('\t')).Select(f => new UserProfile {
				id = f[0].Trim(),
				userName = f.Length > 1 ? f[1].Trim() : f[0].Trim(),
				score = f.Length > 2 && f[2].Trim() != "" ? long.Parse(f[2]) : (long?)null
			}).ToArray();
		}

		public static ILeaderboard CreateLeaderboard() { return new Leaderboard(); }

		/// <summary>Keeps the local player's best score in the file.</summary>
		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Later(() => {
				if (localUser.authenticated)
				{
					UserProfile[] players = Read();
					if (players[0].score == null || players[0].score < score)
					{
						players[0].score = score;
						File.WriteAllLines(path, players.Select(p => p.id + "\t" + p.userName + "\t" + p.score));
					}
				}
				callback(localUser.authenticated);
			});
		}

		public static void ReportProgress(string id, double progress, Action<bool> callback)
		{
			Later(() => callback(localUser.authenticated));
		}

		public static void ShowLeaderboardUI()
		{
			if (!localUser.authenticated) return;
			var board = new Leaderboard();
			board.Load();
			Debug.Log("Leaderboard:");
			int rank = 0;
			foreach (Score s in board.scores) Debug.Log("#" + ++rank + " " + s.user.userName + " " + s.formattedValue);
		}

		public static void ShowAchievementsUI() { Debug.Log("Achievements: none to show"); }
	}
}
