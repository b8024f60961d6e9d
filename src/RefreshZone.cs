using UnityEngine;

/// <summary>
/// Trigger zone at the top of the pull-to-refresh drag area.
/// </summary>
public class RefreshZone : MonoBehaviour {
	public GameCenter gc;
	public GameObject go; //we only accept refresh by the component attached
	
	void OnTriggerExit(Collider c)
	{
		// Leaving the zone, that is releasing past it, starts the reload; other colliders are
		// ignored.
		if(c.gameObject==go) gc.UpdateFriendScore();
	}
	
	void OnTriggerEnter(Collider c)
	{
		if(c.gameObject==go) gc.PrepareUpdateFriendScore();
	}
}
