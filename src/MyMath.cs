/*
 * Converts beats to seconds at a tempo: 4 beats at 120 bpm give 2.
 */
using UnityEngine;

public class MyMath {
	
	public static float BeatsToSeconds(float beats, float bpm) {
		return beats * 60f / bpm;
	}
}
