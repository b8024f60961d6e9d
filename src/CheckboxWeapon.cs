/*
 * Passes this checkbox's index to Menu.SelectWeapon when it turns on.
 */
using UnityEngine;

public class CheckboxWeapon : MonoBehaviour {
	public int index;
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.SelectWeapon(index);
		}
	}
}
