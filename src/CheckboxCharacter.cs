/*
 * Passes this checkbox's index to Menu.SelectCharacter when it turns on.
 */
using UnityEngine;

public class CheckboxCharacter : MonoBehaviour {
	public int index;
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.SelectCharacter(index);
		}
	}
}
