/*
 * Puts this object's camera render texture onto the screen renderer's material at start.
 */
using UnityEngine;

public class Monitor : MonoBehaviour {

	public Renderer screen;

	void Start () {
		screen.material.mainTexture = camera.targetTexture;
	}
}
