/*
 * Holds one song row's labels and reports its index to Menu.CheckboxSelect when checked.
 */
using UnityEngine;

public class CheckboxSong : MonoBehaviour {
	public int index;
	public UILabel title;
	public UILabel artist;
	public UILabel duration;
	
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.CheckboxSelect(index);
		}
	}
}
