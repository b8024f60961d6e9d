/*
 * UI references for one leaderboard row, filled in and highlighted by GameCenter.
 */
using UnityEngine;

public class FriendScore : MonoBehaviour {
	public UILabel rank;
	public UILabel name;
	public UILabel score;
	public UITexture avatar;
	
	public UITweener colorTween;
}
