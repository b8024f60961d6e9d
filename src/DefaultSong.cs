/*
 * Passes its index to Menu.DefaultSongSelect when activated; deactivation is ignored.
 */
using UnityEngine;

public class DefaultSong : MonoBehaviour {
	public int index;
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.DefaultSongSelect(index);
		}
	}
}
