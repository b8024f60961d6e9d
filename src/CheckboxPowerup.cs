/*
 * Relays checkbox state to Menu: on selects the powerup at index, off unselects it.
 */
using UnityEngine;

public class CheckboxPowerup : MonoBehaviour {
	
	public int index;
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.SelectPowerup(index);
		}
		else
		{
			menu.UnselectPowerup(index);
		}
	}
}
