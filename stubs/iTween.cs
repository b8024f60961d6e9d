// Stand-in for the iTween animation library: colour tweens draw nothing, MoveTo moves at once.
using System.Collections;
using UnityEngine;

public class iTween {
	public enum LoopType { none, loop, pingPong }

	public static Hashtable Hash (params object[] pairs) {
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < pairs.Length; i += 2) table[pairs[i]] = pairs[i + 1];
		return table;
	}

	public static void ColorTo (GameObject target, Hashtable args) {
	}

	public static void Stop (GameObject target) {
	}

	public static void MoveTo (GameObject target, Vector3 position, float time) {
		target.transform.position = position;
	}
}
