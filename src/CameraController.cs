using UnityEngine;
using System.Collections;

/// <summary>
/// The camera's moves: each plays the camera's animation clip of that name.
/// </summary>
public class CameraController : MonoBehaviour {
	
	public IEnumerator StartCutscene() {
		animation.Play("StartCutscene");
		yield break;
	}
	
	public IEnumerator EndingCutscene() {
		animation.Play("EndingCutscene");
		yield break;
	}
	
	public void ComboCutscene(bool comboIn) {
		animation.Play(comboIn ? "ComboIn" : "ComboOut");
	}
}
