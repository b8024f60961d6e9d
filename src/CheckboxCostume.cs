/*
 * Passes this checkbox's index to Menu.SelectCostume when it turns on.
 */
using UnityEngine;

public class CheckboxCostume : MonoBehaviour {
	public int index;
	public Menu menu;
	
	public void OnActivate(bool active)
	{
		if(active)
		{
			menu.SelectCostume(index);
		}
	}
}
