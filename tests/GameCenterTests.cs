/*
 * Tests the leaderboard panel, fed by GameCenter.txt in the data folder, which holds one
 * tab-separated id, name and score per player, the local player first. Players writes that file
 * before a launch and Local reads back the local line. Board collects the friend rows of the last
 * show, and Active and Empty inspect live objects. The tests cover signing in, ranking, the new
 * marker, pull-to-refresh, reporting, and a round's score reaching the board in the next round.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameCenterTests : HostTest
{
	const string Row = "label GameCenter/scoresObj/gridParent/friendTransform/FriendScore/";

	void Players(params string[] lines)
	{
		Directory.CreateDirectory(data);
		// An empty score field leaves that player with no score: such a friend gets no row, and a
		// local player without one shows N/A.
		File.WriteAllLines(Path.Combine(data, "GameCenter.txt"), lines);
	}

	string Local() { return File.ReadAllLines(Path.Combine(data, "GameCenter.txt"))[0]; }

	/// <summary>The friend rows of the last `show` in o (Do's output is not echoed): rank, name and score of each.</summary>
	static string Board(string o)
	{
		// When no "> show" is found, LastIndexOf gives −1 and Math.Max keeps 0, so the whole text
		// is searched.
		return string.Join(" ", o.Substring(System.Math.Max(0, o.LastIndexOf("> show"))).Split('\n')
			.Where(l => l.StartsWith(Row)).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()));
	}

	static bool Active(string name) { return Engine.Live().First(g => g.name == name).active; }

	static int Empty() { return Engine.Live().Count(g => g.name == "EmptyScore"); }

	[Fact]
	public void Panel_LoginWithoutServer_RankedRowsWhenSignedIn()
	{
		string o = Start("wait 2", "send RefreshZone OnTriggerExit DragHandle", "wait 0.5", "show");
		Assert.Contains("label GameCenter/highscoreLabel: N/A", o);
		Assert.True(Active("loginObj"));
		Assert.False(Active("leaderboardObj") || Active("scoresObj"));
		Assert.Equal("", Board(o));

		Players("me\tAnna\t1200", "f1\tBob\t5000", "f2\tCid\t", "f3\tDee\t300");
		o = Start("wait 2", "show");
		Assert.False(Active("loginObj"));
		Assert.Contains("scoreLoadingLabel: DRAG DOWN TO REFRESH", o);
		// Rows are ranked by score, highest first, and Cid, who has no score, gets no row.
		Assert.Equal("#1 Bob 5,000 #2 You(Anna) 1,200 #3 Dee 300", Board(o));
		Assert.Equal(2, Empty());
		// Only the local player's row plays its color tween forward.
		Assert.Equal(new[] { "You(Anna)" }, Engine.Live().Select(g => g.GetComponent<FriendScore>())
			.Where(f => f && f.colorTween is TweenColor && f.colorTween.playedForward).Select(f => f.name.text));
		Assert.Contains("label GameCenter/myScore: 1,200", o);
		Assert.DoesNotContain("GameCenter/highscoreLabel", o);
		Assert.True(Active("newObj"));
		Do("send GameCenter ExitFriendsGUI");
		Assert.False(Active("newObj"));
	}

	[Fact]
	public void NewMarker_OnlyWhenRankOrTopFriendScoreChanged()
	{
		Players("me\tAnna\t", "f1\tBob\t");
		string o = Start("wait 2", "show");
		Assert.Contains("scoreLoadingLabel: NO SCORE FROM YOUR FRIENDS", o);
		Assert.Contains("highscoreLabel: N/A", o);
		Assert.Equal(0, Empty());
		Assert.False(Active("newObj"));

		Players("me\tAnna\t1200", "f1\tBob\t5000");
		// The first launch with scores marks the board new, and an identical second launch clears
		// the marker.
		Start("wait 2");
		Assert.True(Active("newObj"));
		Start("wait 2");
		Assert.False(Active("newObj"));
		// Bob rising to 6000 changes the top friend score.
		Players("me\tAnna\t1200", "f1\tBob\t6000");
		Start("wait 2");
		Assert.True(Active("newObj"));
		// Cid's 3000 falls between Bob's 6000 and Anna's 1200, moving Anna from rank 2 to rank 3.
		Players("me\tAnna\t1200", "f1\tBob\t6000", "f2\tCid\t3000");
		Start("wait 2");
		Assert.True(Active("newObj"));
	}

	[Fact]
	public void PullToRefresh_ReloadsOnRelease()
	{
		Players("me\tAnna\t10", "f1\tBob\t20");
		Start("wait 2");
		Players("me\tAnna\t10", "f1\tBob\t20", "f2\tCid\t30");
		// Entering and leaving with the refresh zone itself does not reload, so Cid is still
		// missing from the board.
		string o = Do("send RefreshZone OnTriggerEnter RefreshZone", "send RefreshZone OnTriggerExit RefreshZone", "wait 0.5", "show");
		Assert.Contains("scoreLoadingLabel: DRAG DOWN TO REFRESH", o);
		Assert.Equal("#1 Bob 20 #2 You(Anna) 10", Board(o));

		// Only the drag handle arms a refresh, and leaving the zone then starts the update that
		// brings Cid in.
		Assert.Contains("scoreLoadingLabel: RELEASE TO UPDATE", Do("send RefreshZone OnTriggerEnter DragHandle", "show"));
		Assert.Contains("scoreLoadingLabel: UPDATING...", Do("send RefreshZone OnTriggerExit DragHandle", "show"));
		o = Do("wait 0.5", "show");
		Assert.Equal("#1 Cid 30 #2 Bob 20 #3 You(Anna) 10", Board(o));
		Assert.Equal(2, Empty());
	}

	[Fact]
	public void Reports_OnlyWhenSignedIn()
	{
		Start("wait 2");
		GameCenter gc = Find<GameCenter>("GameCenter");
		gc.ReportScore("Leaderboard01", 900);
		gc.ReportProgress("a1", 100);
		// While not signed in, neither the reports nor the achievements call logs anything.
		string o = Do("wait 0.5", "send GameCenter ShowAchievements");
		Assert.DoesNotContain("Reported", o);
		Assert.DoesNotContain("Achievements", o);

		Players("me\tAnna\t1200", "f1\tBob\t5000");
		Start("wait 2");
		gc = Find<GameCenter>("GameCenter");
		gc.ReportScore("Leaderboard01", 900);
		gc.ReportProgress("a1", 100);
		o = Do("wait 0.5");
		Assert.Contains("HandleScoreReported: success = True", o);
		Assert.Contains("HandleProgressReported: success = True", o);
	}

	[Fact]
	public void Round_ReportsScore_TopRowShownInNextRound()
	{
		Players("me\tAnna\t", "f1\tBob\t");
		string o = Start("wait 2", "send Menu PlayGame", "wait 1", "set tutorialScroll UIScrollBar scrollValue 0.8", "send Menu TutorialToGame", "wait 14", "show");
		Assert.DoesNotContain("friendObj", o);
		PlayRound();
		o = Do("wait 12", "send Game TouchToContinue", "wait 0.5");
		// The round's score is written back as the third field of the local player's line.
		string score = Local().Split('\t')[2];
		Assert.True(int.Parse(score) > 0);
		Assert.Contains("Reporting score " + score, o);
		Assert.Contains("Reported score successfully", o);

		o = Start("wait 2", "show", "send Menu PlayGame", "wait 3", "show");
		Assert.Contains("label GameCenter/myScore: " + int.Parse(score).ToString("N0"), o);
		// The local score is the only one, so it is the top friend shown in the next round,
		// printed without grouping.
		Assert.Contains("friendScoreLabel: " + score + "\n", o.Replace("\r", ""));
		Assert.Contains("friendNameLabel: Anna", o);

		// Signed in elsewhere with a lower score: the stored best stays, the top friend leads.
		Players("me\tAnna\t5", "f1\tBob\t90000");
		o = Start("wait 2", "show");
		Assert.Contains("label GameCenter/highscoreLabel: " + int.Parse(score).ToString("N0"), o);
		Assert.DoesNotContain("GameCenter/myScore", o);
		Assert.Equal("#1 Bob 90,000 #2 You(Anna) 5", Board(o));
		o = Do("send Menu PlayGame", "wait 3", "show");
		// The top friend label now shows Bob's 90000.
		Assert.Contains("friendScoreLabel: 90000", o);
		Assert.Contains("friendNameLabel: Bob", o);
	}
}
