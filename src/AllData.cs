using UnityEngine;

/// <summary>
/// Static state shared across scene loads; values live only for the app session.
/// </summary>
public class AllData
{	
	/// <summary>
	/// One flag per powerup index, 0 to 4.
	/// </summary>
	public static bool[] powerupPurchased = new bool[5];
	public static SongDataBundle songBundle;
	
	public static bool returnToSongs;
	public static bool returnToStore;
	
	//Next is used for setting only. may be something singly different for profile with recording in the future (i guess not even).
	public static int totalSongs; 
	
	public static int playerIndex; 
	public static int weaponIndex;
	public static bool withWeapon;
	public static bool withFire;	
	
	//Friend data (and me too) for player level selection
	public static Texture2D friendAvatar;
	/// <summary>
	/// Filled from the first matched leaderboard row in GameCenter, which may be the player's own.
	/// </summary>
	public static long friendScore;
	public static string friendName;
	
	public static bool moviePlayed;
	public static int powerupCost;
	
	//for easier maintenance
	public static float extraScore;
	public static int baseLife;
}
