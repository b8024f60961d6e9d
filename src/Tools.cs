/*
 * Formats seconds as minutes and two-digit seconds, dropping any fraction.
 */
using UnityEngine;

public class Tools {
	
	// "m:ss", e.g. 125.3 gives "2:05".
	public static string FormatTime(float seconds) {
		int total = Mathf.FloorToInt(seconds);
		return (total / 60) + ":" + (total % 60).ToString("00");
	}
}
