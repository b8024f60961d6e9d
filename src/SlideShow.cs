/*
 * Keeps three page checkboxes in step with a sliding panel whose pages sit 1024 units apart, at x
 * = 0, -1024 and -2048. The OnActivate methods send the spring toward a page. When the spring is
 * idle and the menu is in, Update checks the matching checkbox once the panel rests within 10
 * units of a page.
 */
using UnityEngine;

public class SlideShow : MonoBehaviour {

	public UICheckbox checkbox1;
	public UICheckbox checkbox2;
	public UICheckbox checkbox3;
	
	private SpringPanel spring;
	
	public Transform panelTransform;
	
	private bool menuIn;
	
	void Awake () {
		spring = panelTransform.GetComponent<SpringPanel>();
	}
	
	// Use this for initialization
	void Start () {
		checkbox1.isChecked = true;	
	}
	
	public void MenuIn() {
		menuIn = true;
	}
	
	public void MenuOut() {
		menuIn = false;
	}
	
	public void Update(){
		
		if (spring.enabled){
			return;
		}
		if (!menuIn){
			return;
		}
		
		
		if (!checkbox1.isChecked){
			if (panelTransform.localPosition.x > -10 && panelTransform.localPosition.x < 10){
				Debug.Log(1);
				checkbox1.isChecked = true;
				// Only one checkbox changes per frame; the return skips the later checks.
				return;
			}
		}
		if (!checkbox2.isChecked){
			if (panelTransform.localPosition.x > -1024-10 && panelTransform.localPosition.x < -1024+10){
				Debug.Log(2);
				checkbox2.isChecked = true;
				return;
			}		
		}
		if (!checkbox3.isChecked){
			if (panelTransform.localPosition.x > -1024-1024-10 && panelTransform.localPosition.x < -1024-1024+10){
				Debug.Log(3);
				checkbox3.isChecked = true;
			}		
		}
		
		
	}
	
	public void OnActivate1(){
		spring.enabled = true;
		spring.target = Vector3.zero;
		
	}
	public void OnActivate2(){
		spring.enabled = true;
		spring.target = new Vector3(-1024,0,0);
		
	}
	public void OnActivate3(){
		spring.enabled = true;
		spring.target = new Vector3(-1024-1024,0,0);
		
	}
	
}
