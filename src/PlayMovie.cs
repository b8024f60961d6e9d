/*
 * Plays the intro movie, then turns on the camera and loads the main menu asynchronously while a
 * slider shows load progress.
 */
using UnityEngine;
using System.Collections;

public class PlayMovie : MonoBehaviour
{
	public Camera cam;
	public UISlider progress;
	
	AsyncOperation async;
	private bool loading = false;
	
    IEnumerator Start()
    {
    	Handheld.PlayFullScreenMovie("CG.m4v", Color.black, FullScreenMovieControlMode.CancelOnInput);
		yield return new WaitForSeconds(0.4f);
		cam.enabled = true;
		
		async = Application.LoadLevelAsync("MainMenu");
		loading = true;
		yield return async;
	}
	
	void Update(){
		// The flag keeps Update from reading async before it is assigned.
		if (loading){
			progress.sliderValue = async.progress;
		}
	}
}
